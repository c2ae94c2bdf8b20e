/*
 * Backs a device panel that shows a power meter's name, port, state and latest power, and plots
 * readings on a line chart. A one-second DispatcherTimer runs only while the panel is visible. On
 * each tick it refreshes the port and state text and, when continuous measurement is on, measures
 * through the PowerMeter device and adds the value to the chart. Measure-result events for the
 * same device id are plotted as well, marshalled onto the UI dispatcher. The commands toggle the
 * continuous flag or forward zeroing and wavelength correction to the device, and each does
 * nothing while the device is not activated.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using AuroraDeviceCommon.Views;
using AuroraUIComponent.Chart;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace AuroraPowerMeter.Gentec
{
    public class UCGentecEoPowerMeterDeviceViewModel : BaseDeviceViewModel
    {
        private string _CurrentPowerName;
        public string CurrentPowerName
        {
            get => _CurrentPowerName;
            set => SetProperty(ref _CurrentPowerName, value);
        }

        private string _CurrentPortNumber;
        public string CurrentPortNumber
        {
            get => _CurrentPortNumber;
            set => SetProperty(ref _CurrentPortNumber, value);
        }

        private string _CurrentState;
        public string CurrentState
        {
            get => _CurrentState;
            set => SetProperty(ref _CurrentState, value);
        }

        private double _CurrentPower;
        public double CurrentPower
        {
            get => _CurrentPower;
            set => SetProperty(ref _CurrentPower, value);
        }

        /// <summary>
        /// When true, each timer tick takes a reading. It is cleared whenever the panel is hidden.
        /// </summary>
        private bool _ContinuesMeasure;
        public bool ContinuesMeasure
        {
            get => _ContinuesMeasure;
            set => SetProperty(ref _ContinuesMeasure, value);
        }

        public UCLineChartViewModel PowerMeterChart { get; }

        public ICommand CMD_Connect { get; }
        public ICommand CMD_MeasureOneTime { get; }
        public ICommand CMD_StartMeasurement { get; }
        public ICommand CMD_StopMeasurement { get; }
        public ICommand CMD_SetZero { get; }
        public ICommand CMD_SetWaveLength { get; }
        public ICommand CMD_MeasurePower { get; }

        private readonly DispatcherTimer MonitorTimer;

        public UCGentecEoPowerMeterDeviceViewModel(IAuroraEnvironment aurora, Device powerMeter) : base(aurora, powerMeter)
        {
            this.CMD_Connect = new DelegateCommand(Connect);
            this.CMD_StartMeasurement = new DelegateCommand(StartMeasurement);
            this.CMD_StopMeasurement = new DelegateCommand(StopMeasurement);
            this.CMD_SetZero = new DelegateCommand(SetZero);
            this.CMD_SetWaveLength = new DelegateCommand(SetWaveLength);

            this.PowerMeterChart = new UCLineChartViewModel(aurora);
            this.PowerMeterChart.SetChart("POWER", "", 8);
            this.PowerMeterChart.SetChartLine("Power", 6);
            this.PowerMeterChart.SetChartLineRange(true, 1, 0, 10);
            this.PowerMeterChart.InitChart();

            // The backing fields are set directly, so no change notifications fire during
            // construction.
            this._CurrentState = string.Empty;
            this._CurrentPower = 0.0;
            this._CurrentPowerName = string.Empty;
            this._CurrentPortNumber = string.Empty;
            this._ContinuesMeasure = false;

            // Ticks run on the dispatcher of the thread that creates this view model, so the
            // serial read in OnMonitoring runs on that thread too.
            this.MonitorTimer = new DispatcherTimer();
            this.MonitorTimer.Tick += OnMonitoring;
            this.MonitorTimer.Interval = TimeSpan.FromMilliseconds(1000);

            this.CurrentPowerName = powerMeter.DeviceId;

            // Each event's Param is cast to a (deviceId, power) tuple, so a payload of another
            // type throws inside Select. Only events for this panel's device pass the Where
            // filter.
            aurora.EventObservable.AsObservable(PowerMeterEvent.EVENT_ID_MEASURE_RESULT)
                .Select(msg => ((string deviceId, double power))msg.Param)
                .Where(msg => msg.deviceId == powerMeter.DeviceId)
                .Subscribe((power) => OnPowerMeasured(power.power));
        }

        /// <summary>
        /// The event can arrive off the UI thread, so the chart update is queued on the application
        /// dispatcher.
        /// </summary>
        private void OnPowerMeasured(double _value)
        {
				    Application.Current.Dispatcher.InvokeAsync(() => PowerMeterChart.AddPoint(_value));
        }

        /// <summary>
        /// obj is cast to bool. Hiding the panel also clears ContinuesMeasure, so showing it again
        /// starts in the idle state.
        /// </summary>
        protected override void VisibleChanged(object obj)
        {
            var isVisible = (bool)obj;

            if (isVisible)
            {
                MonitorTimer.Start();
            }
            else
            {
                this.ContinuesMeasure = false;
                MonitorTimer.Stop();
            }
        }

        /// <summary>
        /// The state text reads "not connected", "measuring" or "idle" in Korean. The port number
        /// is read from the device manager's serial configuration on every tick.
        /// </summary>
        private void OnMonitoring(object sender, EventArgs e)
        {
            if (_Device.IsActivated == false)
            {
                CurrentState = "연결안됨";
                return;
            }

            var powerMeter = _Device as PowerMeter;
            var config = ApplicationExt.AuroraEnv(Application.Current).DeviceManager.GetDeviceConfig(_Device.DeviceId).ConnConfig as Aurora.Api.Devices.SerialConnConfig;
            this.CurrentPortNumber = $"{config.PortNum}";

            if (this.ContinuesMeasure)
            {
                CurrentState = "측정중";
                // Measure returns an ERROR_CODE value. On success the device's MeasureResult holds
                // the new reading; on failure the previous power stays displayed and nothing is
                // plotted.
                if (powerMeter.Measure(out _) == (int)ERROR_CODE.NONE)
                {
                    CurrentPower = powerMeter.MeasureResult;
                    this.PowerMeterChart.AddPoint(CurrentPower);
                }
            }
            else
            {
                CurrentState = "대기중";
            }
        }

        private void Connect(object obj)
        {
            if (_Device.IsActivated == false)
            {
                return;
            }
        }

        private void StartMeasurement(object obj)
        {
            if (_Device.IsActivated == false)
            {
                return;
            }

            this.ContinuesMeasure = true;
        }
        
        private void StopMeasurement(object obj)
        {
            if (_Device.IsActivated == false)
            {
                return;
            }

            this.ContinuesMeasure = false;
        }

        private void SetZero(object obj)
        {
            if (_Device.IsActivated == false)
            {
                return;
            }

            var powerMeter = _Device as PowerMeter;
            powerMeter.SetZero();
        }

        private void SetWaveLength(object obj)
        {
            if (_Device.IsActivated == false)
            {
                return;
            }

            var powerMeter = _Device as PowerMeter;

            // Always sends a wavelength of 355; obj is not used.
            powerMeter.WaveLengthCorrection(355);
        }
    }
}

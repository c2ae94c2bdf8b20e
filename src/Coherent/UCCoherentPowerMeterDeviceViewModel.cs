/*
 * A WPF view model for one power meter's panel. While the panel is visible, a one-second
 * dispatcher timer refreshes the device name, serial port and status text. When continuous
 * measurement is toggled on, each tick also polls the device and plots the reading. Measure-result
 * events for this device id are plotted too, marshalled onto the UI dispatcher. Hiding the panel
 * stops the timer and clears continuous measurement.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Aurora;
using Aurora.Api;
using Aurora.Api.Devices;
using Aurora.View;
using AuroraDeviceCommon.Views;
using AuroraPowerMeter;
using AuroraUIComponent.Chart;

namespace AuroraPowerMeter.Coherent
{
    public class UCCoherentPowerMeterDeviceViewModel : BaseDeviceViewModel
    {
        public ICommand CMD_MeasurePower { get; }
        /// <summary>
        /// Its ticks drive both the status refresh and the polling; only VisibleChanged starts and
        /// stops it.
        /// </summary>
        private readonly DispatcherTimer MonitorTimer;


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


        public UCLineChartViewModel PowerMeterChart { get; }


        private bool _ContinuesMeasure;
        /// <summary>
        /// Toggled by MeasurePW; while true, each tick polls once, so readings come at most once
        /// per second.
        /// </summary>
        public bool ContinuesMeasure
        {
            get => _ContinuesMeasure;
            set => SetProperty(ref _ContinuesMeasure, value);
        }

        public UCCoherentPowerMeterDeviceViewModel(IAuroraEnvironment aurora, Device powerMeter)
            : base(aurora, powerMeter)
        {
            CMD_MeasurePower = new DelegateCommand(MeasurePW);

            PowerMeterChart = new UCLineChartViewModel(aurora);
            PowerMeterChart.SetChart("POWER", "", 8, 0);
            PowerMeterChart.SetChartLine("Power", 6);
            PowerMeterChart.SetChartLineRange(true, 1, 0, 10);
            PowerMeterChart.InitChart();
            CurrentPowerName = "";
            CurrentPortNumber = "";
            _CurrentState = string.Empty;
            _CurrentPower = 0;
            _ContinuesMeasure = false;
            // Created without a dispatcher argument, so it ticks on the dispatcher of the thread
            // that constructs this view model.
            MonitorTimer = new DispatcherTimer();
            MonitorTimer.Tick += OnMonitoring;
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(1000);

            // Each event's Param is cast to a (device id, power) tuple, and only tuples whose id
            // matches this device reach the chart.
            aurora.EventObservable.AsObservable(PowerMeterEvent.EVENT_ID_MEASURE_RESULT)
                  .Select(msg => (ValueTuple<string, double>)msg.Param)
                  .Where(msg => msg.Item1 == powerMeter.DeviceId)
                  .Subscribe(power => OnPowerMeasured(power.Item2));
        }

        /// <summary>
        /// Clearing continuous measurement on hide means showing the panel again resumes the status
        /// refresh but not polling until the command is pressed.
        /// </summary>
        protected override void VisibleChanged(object obj)
        {
            bool isVisible = (bool)obj;

            if (isVisible) MonitorTimer.Start();
            else
            {
                ContinuesMeasure = false;
                MonitorTimer.Stop();
            }
        }

        /// <summary>
        /// The name and port are re-read from the device and its serial config on every tick.
        /// </summary>
        private void OnMonitoring(object sender, EventArgs e)
        {
            if (_Device.IsActivated)
            {
                var powerMeter = _Device as PowerMeter;
                CurrentPowerName = _Device.DeviceId;
                var config = Application.Current.AuroraEnv().DeviceManager.GetDeviceConfig(_Device.DeviceId) as PowerMeterConfig;
                CurrentPortNumber = string.Format("{0}", (config.ConnConfig as SerialConnConfig).PortNum);

                if (ContinuesMeasure)
                    CurrentState = "측정중";
                else
                    CurrentState = "대기중";


                if (ContinuesMeasure)
                    GetMeasurePower(null);
            }
            else
                CurrentState = "연결안됨";
        }

        /// <summary>
        /// Rx calls this on the publisher's thread, so the point is queued to the application
        /// dispatcher instead of touching the chart directly.
        /// </summary>
        private void OnPowerMeasured(double _value)
        {
            Application.Current.Dispatcher.InvokeAsync(() => PowerMeterChart.AddPoint(_value));
        }

        /// <summary>
        /// The inactive check comes before the toggle, so while the device is not activated a press
        /// can only switch measuring off.
        /// </summary>
        private void MeasurePW(object obj)
        {
            if (!_Device.IsActivated)
            {
                ContinuesMeasure = false;
                return;
            }

            if (ContinuesMeasure) ContinuesMeasure = false;
            else ContinuesMeasure = true;
        }

        /// <summary>
        /// Only a NONE result updates CurrentPower and adds a point, so a failed read keeps the
        /// last value. If the device deactivates mid-run, continuous measurement is cleared and
        /// later ticks stop polling.
        /// </summary>
        private void GetMeasurePower(object obj)
        {
            if (!_Device.IsActivated)
            {
                ContinuesMeasure = false;
                return;
            }

            var power = _Device as PowerMeter;
            var result = power.Measure(out double powerValue);
            if (result == (int)ERROR_CODE.NONE)
            {
                CurrentPower = powerValue;

                PowerMeterChart.AddPoint(powerValue);
            }
        }
    }
}

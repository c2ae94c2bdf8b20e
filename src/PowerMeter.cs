/*
 * Wraps one of two serial drivers behind IPowerMeter as a Device, choosing the driver from the
 * ePowerMeter value given to the constructor. Activation enables simulation when either the config
 * flag or the constructor flag is set, and it opens the serial port only when not simulating.
 * Measure, SetZero and WaveLengthCorrection each check activation, then simulation, then the
 * driver's connection, recording a lost connection in IsCommError before calling the driver.
 * Reconnect and ClearAlarms use that flag and the alarm list to reopen the port and clear read and
 * write alarms. In simulation, readings come from the static MeasuredPower, which
 * SimSetActualPowerWatt sets.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using AuroraPowerMeter.Coherent;
using AuroraPowerMeter.Gentec;
using System;
using System.IO.Ports;
using System.Threading;



namespace AuroraPowerMeter
{
    public class PowerMeter : Device
    {
        Logger Log = new Logger("PowerMeter");
        /// <summary>
        /// Stays null for any ePowerMeter value other than the two handled in the constructor's
        /// switch.
        /// </summary>
        private IPowerMeter _PowerMeter = null;
        private object _alarmObject = new object();
        private readonly object _alarmLockReconnectObj = new object();

        public double MeasureResult { get; private set; } = 0.0;
        /// <summary>
        /// Static, so every PowerMeter instance in the process shares this simulated reading.
        /// </summary>
        public static double MeasuredPower = 0.0;

        protected bool _isSimulBySetting;
        /// <summary>
        /// CreateAlarmCode turns code 7 into 35 * 1000 + 7 = 35007. ClearAlarms recovers it with
        /// 35007 % 100 = 7, which works only for codes below 100.
        /// </summary>
        private const int _alarmPrefix = 35;

        public PowerMeter(
            string deviceId,
            ePowerMeter powerMeter,
            bool isSimul)
        {
            this.DeviceId = deviceId;
            this.CommType = CommunicationType.SERIAL;
            this.Type = DeviceType.PowerMeter;

            this._isSimulBySetting = isSimul;

            switch (powerMeter)
            {
                case ePowerMeter.PowerMax:
                    this._PowerMeter = new PowerMeterPowerMax(deviceId, isSimul);
                    break;

                case ePowerMeter.Gentec:
                    this._PowerMeter = new PowerMeterGT(deviceId, isSimul);
                    break;
            }
        }

        /// <summary>
        /// Expects a PowerMeterConfig whose ConnConfig is a SerialConnConfig. IsSimul is fixed here
        /// for the whole activation.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            var _config = config as PowerMeterConfig;

            IsSimul = _config.IsSimul || _isSimulBySetting;

            var connConfig = _config.ConnConfig as SerialConnConfig;

            if (IsSimul == false)
            {
                return _PowerMeter.Connect(connConfig);
            }
            else
            {
                return (int)ERROR_CODE.NONE;
            }
        }

        protected override int DoDeactivate()
        {
            if (IsSimul == false)
            {
                return _PowerMeter.Disconnect();
            }
            else
            {
                return (int)ERROR_CODE.NONE;
            }
        }

        /// <summary>
        /// On any failure, MeasureResult keeps its previous value.
        /// </summary>
        public void Update()
        {
            if (IsActivated == false)
                return;

            double power;
            int result = this.Measure(out power);
            if (result != (int)ERROR_CODE.NONE)
            {
                return;
            }

            this.MeasureResult = power;
        }

        /// <summary>
        /// The checks run in a fixed order: not activated, then simulation, which returns
        /// MeasuredPower even without a port, then a lost connection, which sets IsCommError for
        /// Reconnect and reports DEVICE_NOT_ACTIVATED, and finally the driver read, whose failure
        /// reports DEVICE_SEND_ERROR.
        /// </summary>
        public int Measure(out double power)
        {
            power = 0.0;

            // Check device activate
            if (IsActivated == false)
                return (int)ERROR_CODE.DEVICE_NOT_ACTIVATED;

            // Check simulation mode
            if (IsSimul)
            {
                power = MeasuredPower;
                this.MeasureResult = power;
                return (int)ERROR_CODE.NONE;
            }

            // Check device connected
            IsCommError = !_PowerMeter.IsConnected();
            if (IsCommError == true)
            {
                return (int)ERROR_CODE.DEVICE_NOT_ACTIVATED;
            }

            if (_PowerMeter.Measure(out power) == false)
            {
                return (int)ERROR_CODE.DEVICE_SEND_ERROR;
            }

            this.MeasureResult = power;
            return (int)ERROR_CODE.NONE;
        }

        /// <summary>
        /// In simulation, zeroing resets the shared MeasuredPower to 0, which affects every
        /// simulated instance.
        /// </summary>
        public int SetZero()
        {
            // Check device activate
            if (IsActivated == false)
                return (int)ERROR_CODE.DEVICE_NOT_ACTIVATED;

            // Check simulation mode
            if (IsSimul)
            {
                MeasuredPower = 0.0;
                return (int)ERROR_CODE.NONE;
            }

            // Check device connected
            IsCommError = !_PowerMeter.IsConnected();
            if (IsCommError == true)
            {
                return (int)ERROR_CODE.DEVICE_NOT_ACTIVATED;
            }

            if (_PowerMeter.SetZero() == false)
            {
                return (int)ERROR_CODE.DEVICE_SEND_ERROR;
            }

            return (int)ERROR_CODE.NONE;
        }

        public bool WaveLengthCorrection(int length)
        {
            // Check device activate
            if (IsActivated == false)
                return false;

            // Check simulation mode
            if (IsSimul)
            {
                return true;
            }

            // Check device connected
            IsCommError = !_PowerMeter.IsConnected();
            if (IsCommError == true)
            {
                return false;
            }

            if (_PowerMeter.WaveLengthCorrection(length) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// TryEnter makes a concurrent caller return false at once instead of waiting. The port is
        /// reopened only while IsCommError is set, and the read and write alarms are cleared only
        /// on success. IsCommError is not reset here; the next Measure, SetZero or
        /// WaveLengthCorrection recomputes it.
        /// </summary>
        public bool Reconnect()
        {
            bool result = false;
            if (Monitor.TryEnter(_alarmLockReconnectObj))
            {
                try
                {
                    if (IsCommError)
                    {
                        if (_PowerMeter.Reconnect() == (int)ERROR_CODE.NONE)
                        {
                            this.ClearAlarm(CreateAlarmCode((int)ALARM_CODE.READ_ERROR));
                            this.ClearAlarm(CreateAlarmCode((int)ALARM_CODE.WRITE_ERROR));
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(_alarmLockReconnectObj);
                }
            }
            return result;
        }

        /// <summary>
        /// While activated, read and write alarms trigger a Reconnect instead of being cleared
        /// directly, and all other alarms are cleared. When not activated, the base class clears
        /// everything.
        /// </summary>
        public override void ClearAlarms()
        {
            if (IsActivated)
            {
                lock (_alarmObject)
                {
                    var list = this.GetAlarmList();
                    int[] alarmList = list.ToArray(); //copy error list due to modifying original array
                    foreach (var alarmCode in alarmList)
                    {
                        // Strips the prefix: 35007 % 100 gives 7.
                        int code = alarmCode % 100;

                        switch (code)
                        {
                            case (int)ALARM_CODE.WRITE_ERROR:
                            case (int)ALARM_CODE.READ_ERROR:
                                Reconnect();
                                continue;
                        }

                        ClearAlarm(alarmCode);
                    }
                }
            }
            else
            {
                base.ClearAlarms();
            }
        }

        private int CreateAlarmCode(int alarmCode) => _alarmPrefix * 1000 + alarmCode;
        /// <summary>
        /// Outside simulation the value is only logged as an error and discarded.
        /// </summary>
        public void SimSetActualPowerWatt(double laserPowerWatt)
        {
            if (IsSimul == false)
            {
                Log.E($"Error: Only simulation mode is available");
            }
            else
            {
                MeasuredPower = laserPowerWatt;
            }
        }
    }
}

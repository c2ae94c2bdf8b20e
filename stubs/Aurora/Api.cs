// Stands in for the host framework's Aurora.Api (see README): only what the module calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Aurora.Api
{
    /// <summary>
    /// Writes errors to standard error, each line led by the logger's name.
    /// </summary>
    public class Logger
    {
        private readonly string _name;

        public Logger(string name)
        {
            this._name = name;
        }

        public void E(string message)
        {
            Console.Error.WriteLine($"[{this._name}] {message}");
        }

        /// <summary>
        /// As E, with the calling method's name.
        /// </summary>
        public void FuncE(string message, [CallerMemberName] string function = "")
        {
            this.E($"{function}: {message}");
        }
    }

    public enum ERROR_CODE
    {
        NONE = 0,
        DEVICE_NOT_ACTIVATED = 1001,
        DEVICE_SEND_ERROR = 1002,
        DEVICE_OPEN_ERROR = 1003,
    }

    /// <summary>
    /// The low two digits of a device's alarm code.
    /// </summary>
    public enum ALARM_CODE
    {
        WRITE_ERROR = 11,
        READ_ERROR = 12,
    }

    public enum CommunicationType
    {
        SERIAL,
    }

    public enum DeviceType
    {
        PowerMeter,
    }

    public interface IConnConfig
    {
    }

    public interface IDeviceConfig
    {
        IConnConfig ConnConfig { get; }
    }

    /// <summary>
    /// A device as the host holds it: activation through the subclass, and the alarm codes the host
    /// raises against it.
    /// </summary>
    public abstract class Device
    {
        private readonly List<int> _alarmList = new List<int>();

        public string DeviceId { get; protected set; }
        public CommunicationType CommType { get; protected set; }
        public DeviceType Type { get; protected set; }
        public bool IsSimul { get; protected set; }
        public bool IsCommError { get; protected set; }
        public bool IsActivated { get; private set; }

        protected abstract int DoActivate(IDeviceConfig config);
        protected abstract int DoDeactivate();

        /// <summary>
        /// The device counts as activated only when DoActivate returns NONE.
        /// </summary>
        public int Activate(IDeviceConfig config)
        {
            int result = this.DoActivate(config);
            this.IsActivated = result == (int)ERROR_CODE.NONE;
            return result;
        }

        public int Deactivate()
        {
            this.IsActivated = false;
            return this.DoDeactivate();
        }

        /// <summary>
        /// The host raises an alarm code; one already raised is kept once.
        /// </summary>
        public void RaiseAlarm(int alarmCode)
        {
            if (this._alarmList.Contains(alarmCode) == false)
            {
                this._alarmList.Add(alarmCode);
            }
        }

        /// <summary>
        /// The device's own list, not a copy.
        /// </summary>
        public List<int> GetAlarmList()
        {
            return this._alarmList;
        }

        public void ClearAlarm(int alarmCode)
        {
            this._alarmList.Remove(alarmCode);
        }

        public virtual void ClearAlarms()
        {
            this._alarmList.Clear();
        }
    }
}

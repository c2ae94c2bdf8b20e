/*
 * Holds a power meter's settings: a serial connection configuration and a per-device simulation
 * flag. The constructor and GetDefaultConfig both produce 9600 baud, 8 data bits, one stop bit, no
 * parity, port 1, a "\n" line ending, a 5000 ms read timeout and a 1000 ms write timeout.
 * GetGentecIntegraConfig differs only in using 115200 baud. Each factory replaces the connection
 * object built by the constructor with a fresh one.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using System.ComponentModel;
using System.IO.Ports;


namespace AuroraPowerMeter
{
    public class PowerMeterConfig : IDeviceConfig
    {
        public IConnConfig ConnConfig { get; set; }

        /// <summary>
        /// Combined with the device's constructor flag in PowerMeter.DoActivate, where either one
        /// being true turns simulation on.
        /// </summary>
        [DisplayName("Simulation Mode (this device)")]
        public bool IsSimul { get; set; } = false;

        public PowerMeterConfig()
        {
            this.ConnConfig = new SerialConnConfig
            {
                BaudRate = 9600,
                DataBits = 8,
                StopBits = StopBits.One,
                Parity = Parity.None,
                PortNum = 1,
								NewLine = "\n",
                ReadTimeout = 5000,
                WriteTimeout = 1000,
            };
        }

        public static PowerMeterConfig GetDefaultConfig()
        {
            PowerMeterConfig config = new PowerMeterConfig();
            config.IsSimul = false;
            config.ConnConfig = new SerialConnConfig
            {
                BaudRate = 9600,
                DataBits = 8,
                StopBits = StopBits.One,
                Parity = Parity.None,
                PortNum = 1,
								NewLine = "\n",
                ReadTimeout = 5000,
                WriteTimeout = 1000,
            };
            return config;
        }

        /// <summary>
        /// A 115200 baud rate is the only difference from GetDefaultConfig.
        /// </summary>
        public static PowerMeterConfig GetGentecIntegraConfig()
        {
            PowerMeterConfig config = new PowerMeterConfig();
            config.IsSimul = false;
            config.ConnConfig = new SerialConnConfig
            {
                BaudRate = 115200,
                DataBits = 8,
                StopBits = StopBits.One,
                Parity = Parity.None,
                PortNum = 1,
								NewLine = "\n",
                ReadTimeout = 5000,
                WriteTimeout = 1000,
            };

            return config;
        }
    }
}

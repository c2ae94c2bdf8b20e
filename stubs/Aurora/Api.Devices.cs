// Stands in for the host framework's Aurora.Api.Devices (see README): the serial connection that
// the meter drivers build on, over System.IO.Ports.
using System;
using System.IO;
using System.IO.Ports;

namespace Aurora.Api.Devices
{
    public class SerialConnConfig : IConnConfig
    {
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public Parity Parity { get; set; }
        public int PortNum { get; set; }
        public string NewLine { get; set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
    }

    /// <summary>
    /// One serial port, COM&lt;PortNum&gt;; where AURORA_SERIAL_DIR is set, the port of that name in
    /// that folder. A failed write or read marks the connection broken until the port is opened
    /// again.
    /// </summary>
    public class SerialConn
    {
        protected Logger Log;
        private SerialPort _port;
        private bool _isFaulted;

        public SerialConn(string deviceId, bool isSimul)
        {
            this.Log = new Logger(deviceId);
        }

        public int Open(SerialConnConfig config)
        {
            string portName = $"COM{config.PortNum}";
            string folder = Environment.GetEnvironmentVariable("AURORA_SERIAL_DIR");
            if (String.IsNullOrEmpty(folder) == false)
            {
                portName = Path.Combine(folder, portName);
            }

            var port = new SerialPort(portName, config.BaudRate, config.Parity, config.DataBits, config.StopBits)
            {
                NewLine = config.NewLine,
                ReadTimeout = config.ReadTimeout,
                WriteTimeout = config.WriteTimeout,
            };
            try
            {
                port.Open();
            }
            catch (Exception ex)
            {
                this.Log.E($"{portName} does not open: {ex.Message}");
                return (int)ERROR_CODE.DEVICE_OPEN_ERROR;
            }

            this._port = port;
            this._isFaulted = false;
            return (int)ERROR_CODE.NONE;
        }

        public int Close()
        {
            if (this._port != null)
            {
                try
                {
                    this._port.Close();
                }
                catch (Exception ex)
                {
                    this.Log.E(ex.Message);
                }
                this._port = null;
            }
            return (int)ERROR_CODE.NONE;
        }

        public bool IsPortOpen()
        {
            return this._port != null && this._port.IsOpen;
        }

        public bool IsConnected()
        {
            return this.IsPortOpen() && this._isFaulted == false;
        }

        public bool Write(string text)
        {
            if (this.IsPortOpen() == false)
            {
                return false;
            }

            try
            {
                this._port.Write(text);
                return true;
            }
            catch (Exception ex)
            {
                this._isFaulted = true;
                this.Log.E($"Write failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// One line up to NewLine, or null on a time-out or failure; a time-out leaves the
        /// connection sound.
        /// </summary>
        public string ReadLine()
        {
            if (this.IsPortOpen() == false)
            {
                return null;
            }

            try
            {
                return this._port.ReadLine();
            }
            catch (TimeoutException)
            {
                return null;
            }
            catch (Exception ex)
            {
                this._isFaulted = true;
                this.Log.E($"Read failed: {ex.Message}");
                return null;
            }
        }

        public string WriteAndReadLine(string text)
        {
            if (this.Write(text) == false)
            {
                return null;
            }
            return this.ReadLine();
        }
    }
}

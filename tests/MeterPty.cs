using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Aurora.Api.Devices;

namespace AuroraPowerMeter.Tests
{
    /// <summary>
    /// A socat pty pair: the module's port COM&lt;PortNum&gt; at one end, and at the other a port
    /// through which the test plays the meter. Every pair lies in one temporary folder, which
    /// AURORA_SERIAL_DIR names for the whole test run. Needs the pty shim in LD_PRELOAD.
    /// </summary>
    public sealed class MeterPty : IDisposable
    {
        private static readonly string Folder = CreateFolder();
        private static int _lastPortNum;

        private Process _socat;
        private SerialPort _meter;

        public int PortNum { get; } = Interlocked.Increment(ref _lastPortNum);

        private string ModulePath => Path.Combine(Folder, $"COM{this.PortNum}");
        private string MeterPath => Path.Combine(Folder, $"meter{this.PortNum}");

        public MeterPty()
        {
            this.Start();
        }

        private static string CreateFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), $"aurora-pty-{Guid.NewGuid():N}");
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("AURORA_SERIAL_DIR", folder);
            return folder;
        }

        /// <summary>
        /// Points a config preset at this pair, with a short read time-out.
        /// </summary>
        public PowerMeterConfig Configure(PowerMeterConfig config)
        {
            var connConfig = (SerialConnConfig)config.ConnConfig;
            connConfig.PortNum = this.PortNum;
            connConfig.ReadTimeout = 500;
            return config;
        }

        /// <summary>
        /// Starts the pair, or starts it again under the same names after Stop.
        /// </summary>
        public void Start()
        {
            this._socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={this.ModulePath} pty,raw,echo=0,link={this.MeterPath}")
            {
                UseShellExecute = false,
            });

            var until = DateTime.Now.AddSeconds(10);
            while (File.Exists(this.ModulePath) == false || File.Exists(this.MeterPath) == false)
            {
                if (DateTime.Now > until)
                {
                    throw new TimeoutException("socat made no pty pair");
                }
                Thread.Sleep(20);
            }

            this._meter = new SerialPort(this.MeterPath) { ReadTimeout = 2000 };
            this._meter.Open();
        }

        /// <summary>
        /// The meter goes away: both ends and their names are gone.
        /// </summary>
        public void Stop()
        {
            this._meter.Close();
            this._socat.Kill();
            this._socat.WaitForExit();
            File.Delete(this.ModulePath);
            File.Delete(this.MeterPath);
        }

        /// <summary>
        /// Writes the meter's replies, as given, before the call that reads them.
        /// </summary>
        public void Reply(params string[] lines)
        {
            this._meter.Write(String.Concat(lines));
        }

        /// <summary>
        /// What the driver wrote, once it stops arriving.
        /// </summary>
        public string Received()
        {
            var text = new StringBuilder();
            var until = DateTime.Now.AddSeconds(2);
            do
            {
                Thread.Sleep(100);
                text.Append(this._meter.ReadExisting());
            }
            while (this._meter.BytesToRead > 0 || (text.Length == 0 && DateTime.Now < until));
            return text.ToString();
        }

        public void Dispose()
        {
            this.Stop();
        }
    }
}

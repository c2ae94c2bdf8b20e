// Stands in for a power meter on the serial line (see README): it talks on standard input and
// output, so that socat puts it at the far end of the module's port, and answers only what the
// example's jobs send, as the drivers expect.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Meter
{
    internal static class Program
    {
        /// <summary>
        /// The reading; zeroing makes it 0 from then on.
        /// </summary>
        private static double _power;

        private static TextWriter _output;

        /// <summary>
        /// Arguments: &lt;PowerMax|Gentec&gt; &lt;watts&gt;.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length != 2 || double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _power) == false)
            {
                Console.Error.WriteLine("usage: Meter.exe <PowerMax|Gentec> <watts>");
                return 2;
            }

            _output = new StreamWriter(Console.OpenStandardOutput(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            switch (args[0])
            {
                case "PowerMax":
                    RunPowerMax();
                    return 0;
                case "Gentec":
                    RunGentec();
                    return 0;
                default:
                    Console.Error.WriteLine($"unknown meter: {args[0]}");
                    return 2;
            }
        }

        /// <summary>
        /// Commands end in CR LF.
        /// </summary>
        private static void RunPowerMax()
        {
            string command;
            while ((command = Console.In.ReadLine()) != null)
            {
                if (command == "READ?")
                {
                    // The power, then a status field.
                    _output.WriteLine($"{_power.ToString(CultureInfo.InvariantCulture)},0");
                }
                else if (command == "CONFigure:ZERO")
                {
                    _power = 0.0;
                }
            }
        }

        /// <summary>
        /// Commands have no terminator, and each begins with '*'; what arrives is split there.
        /// </summary>
        private static void RunGentec()
        {
            var input = Console.OpenStandardInput();
            var buffer = new byte[256];
            int count;
            while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                string text = Encoding.ASCII.GetString(buffer, 0, count);
                foreach (string command in text.Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (command == "CVU")
                    {
                        _output.WriteLine("ACK");
                        _output.WriteLine(_power.ToString("0.000E+00", CultureInfo.InvariantCulture));
                    }
                    else if (command == "SOU")
                    {
                        _power = 0.0;
                        _output.WriteLine("ACK");
                    }
                    else if (Regex.IsMatch(command, @"^PWC\d{5}$") == false)
                    {
                        _output.WriteLine("NAK");
                    }
                }
            }
        }
    }
}

/*
 * Runs one power meter by hand from a console. It builds a PowerMeter from the command-line
 * arguments and activates it with a config preset. It then reads one command per line from
 * standard input, calls the matching PowerMeter method and prints the result. When input ends it
 * deactivates the meter, so Activate and Deactivate always bracket the commands.
 */
using System;
using System.Globalization;
using Aurora.Api;
using Aurora.Api.Devices;

namespace AuroraPowerMeter.Example
{
    /// <summary>
    /// Does the host's part for one meter: makes and activates a PowerMeter, then takes one command
    /// a line from standard input and prints what each call returned.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Arguments: &lt;PowerMax|Gentec&gt; &lt;port number&gt; [simul].
        /// </summary>
        private static int Main(string[] args)
        {
            // The first argument must name an ePowerMeter member, and the second must be an
            // integer port number. Otherwise the program writes the usage line and returns 2
            // without touching any port.
            if (args.Length < 2 || Enum.TryParse(args[0], out ePowerMeter kind) == false || int.TryParse(args[1], out int portNum) == false)
            {
                Console.Error.WriteLine("usage: Example.exe <PowerMax|Gentec> <port number> [simul]");
                return 2;
            }

            // PowerMax gets the default preset, and any other kind gets the Gentec Integra preset.
            var config = kind == ePowerMeter.PowerMax ? PowerMeterConfig.GetDefaultConfig() : PowerMeterConfig.GetGentecIntegraConfig();
            ((SerialConnConfig)config.ConnConfig).PortNum = portNum;
            // Simulation is on only when a third argument is present and is exactly "simul", in
            // the same case.
            config.IsSimul = args.Length > 2 && args[2] == "simul";

            var powerMeter = new PowerMeter($"PowerMeter{portNum}", kind, false);
            // The Activate result is cast to ERROR_CODE so that its name prints. The command loop
            // runs even when activation failed.
            Console.WriteLine($"activate: {(ERROR_CODE)powerMeter.Activate(config)}");

            string line;
            // ReadLine returns null only at the end of input, which is the only way out of the
            // loop.
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries makes repeated spaces harmless, and a blank line gives no
                // words and is skipped.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                switch (words[0])
                {
                    case "measure":
                        int result = powerMeter.Measure(out double power);
                        Console.WriteLine($"measure: {(ERROR_CODE)result} {power}");
                        break;
                    case "update":
                        powerMeter.Update();
                        // Update returns nothing, so its outcome is read back from MeasureResult.
                        Console.WriteLine($"update: {powerMeter.MeasureResult}");
                        break;
                    case "zero":
                        Console.WriteLine($"zero: {(ERROR_CODE)powerMeter.SetZero()}");
                        break;
                    case "wavelength":
                        Console.WriteLine($"wavelength: {powerMeter.WaveLengthCorrection(int.Parse(words[1]))}");
                        break;
                    case "simpower":
                        // InvariantCulture makes "0.5" parse with a dot whatever the machine's
                        // locale.
                        powerMeter.SimSetActualPowerWatt(double.Parse(words[1], CultureInfo.InvariantCulture));
                        // MeasuredPower is read from the class, not from this instance.
                        Console.WriteLine($"simpower: {PowerMeter.MeasuredPower}");
                        break;
                    case "alarm":
                        powerMeter.RaiseAlarm(int.Parse(words[1]));
                        Console.WriteLine($"alarm: {words[1]}");
                        break;
                    case "alarms":
                        Console.WriteLine($"alarms: {String.Join(" ", powerMeter.GetAlarmList())}");
                        break;
                    case "clearalarms":
                        powerMeter.ClearAlarms();
                        // The list is printed after clearing, so an empty line after the label
                        // means the clear worked.
                        Console.WriteLine($"clearalarms: {String.Join(" ", powerMeter.GetAlarmList())}");
                        break;
                    case "reconnect":
                        Console.WriteLine($"reconnect: {powerMeter.Reconnect()}");
                        break;
                    default:
                        Console.WriteLine($"unknown command: {words[0]}");
                        break;
                }
            }

            // This is reached once standard input closes, and the program then returns 0 whatever
            // Deactivate reports.
            Console.WriteLine($"deactivate: {(ERROR_CODE)powerMeter.Deactivate()}");
            return 0;
        }
    }
}

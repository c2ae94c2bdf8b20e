/*
 * Tests PowerMeter from the top down on a MeterPty pair, with the test playing the meter. Activate
 * builds a PowerMeter of the given kind and activates it with that kind's preset, pointed at the
 * pair. Each test queues the meter's reply before the call that reads it, then checks what was
 * written. The last test breaks the pair and brings it back to check how the device recovers.
 */
using Aurora.Api;
using Xunit;

namespace AuroraPowerMeter.Tests
{
    /// <summary>
    /// PowerMeter on a pty pair, with the test playing the meter.
    /// </summary>
    public class PowerMeterSerialTests
    {
        /// <summary>
        /// A PowerMeter activated on the pair with the kind's config preset.
        /// </summary>
        private static PowerMeter Activate(ePowerMeter kind, MeterPty pty)
        {
            // Activation must return NONE, so a test stops here if the pair cannot be opened.
            var powerMeter = new PowerMeter("PM1", kind, false);
            var config = kind == ePowerMeter.PowerMax ? PowerMeterConfig.GetDefaultConfig() : PowerMeterConfig.GetGentecIntegraConfig();
            Assert.Equal((int)ERROR_CODE.NONE, powerMeter.Activate(pty.Configure(config)));
            return powerMeter;
        }

        [Fact]
        public void PowerMaxMeasureReadsTheFirstField()
        {
            using (var pty = new MeterPty())
            {
                var powerMeter = Activate(ePowerMeter.PowerMax, pty);

                // Only the first comma-separated field becomes the power: "0.253,12" gives 0.253,
                // and the 12 is ignored.
                pty.Reply("0.253,12\r\n");
                Assert.Equal((int)ERROR_CODE.NONE, powerMeter.Measure(out double power));
                Assert.Equal("READ?\r\n", pty.Received());
                Assert.Equal(0.253, power);

                // A reply with no second field also parses, and Update stores 0.5 in MeasureResult
                // instead of returning it.
                pty.Reply("0.5\r\n");
                powerMeter.Update();
                Assert.Equal(0.5, powerMeter.MeasureResult);

                // A reply that is not a number makes Measure return DEVICE_SEND_ERROR. Update on
                // the same reply leaves MeasureResult at the earlier 0.5.
                pty.Reply("OVER\r\n");
                Assert.Equal((int)ERROR_CODE.DEVICE_SEND_ERROR, powerMeter.Measure(out _));
                pty.Reply("OVER\r\n");
                powerMeter.Update();
                Assert.Equal(0.5, powerMeter.MeasureResult);
            }
        }

        [Fact]
        public void GentecMeasureReadsTheValueAfterAck()
        {
            using (var pty = new MeterPty())
            {
                var powerMeter = Activate(ePowerMeter.Gentec, pty);

                // Gentec answers in two lines, ACK and then the value in exponent form, so
                // "1.234E-01" becomes 0.1234.
                pty.Reply("ACK\r\n", "1.234E-01\r\n");
                Assert.Equal((int)ERROR_CODE.NONE, powerMeter.Measure(out double power));
                Assert.Equal("*CVU", pty.Received());
                Assert.Equal(0.1234, power);

                // NAK fails the measurement even though a valid value line follows it.
                pty.Reply("NAK\r\n", "1.234E-01\r\n");
                Assert.Equal((int)ERROR_CODE.DEVICE_SEND_ERROR, powerMeter.Measure(out _));
            }
        }

        [Fact]
        public void PowerMaxZeroAndWaveLengthAreWriteOnly()
        {
            using (var pty = new MeterPty())
            {
                var powerMeter = Activate(ePowerMeter.PowerMax, pty);

                // PowerMax zeroing writes its command and returns NONE without waiting for a
                // reply.
                Assert.Equal((int)ERROR_CODE.NONE, powerMeter.SetZero());
                Assert.Equal("CONFigure:ZERO\r\n", pty.Received());
                Assert.True(powerMeter.WaveLengthCorrection(355));
                Assert.Equal("CONFigure:WAVElength 355\r\n", pty.Received());
            }
        }

        [Fact]
        public void GentecZeroNeedsAckAndWaveLengthIsWriteOnly()
        {
            using (var pty = new MeterPty())
            {
                var powerMeter = Activate(ePowerMeter.Gentec, pty);

                pty.Reply("ACK\r\n");
                Assert.Equal((int)ERROR_CODE.NONE, powerMeter.SetZero());
                Assert.Equal("*SOU", pty.Received());
                pty.Reply("NAK\r\n");
                Assert.Equal((int)ERROR_CODE.DEVICE_SEND_ERROR, powerMeter.SetZero());
                // This drains the "*SOU" left by the failed zero, so the next Received holds only
                // the wavelength command.
                pty.Received();

                Assert.True(powerMeter.WaveLengthCorrection(355));
                // The wavelength is zero-padded to five digits, so 355 is written as "*PWC00355".
                Assert.Equal("*PWC00355", pty.Received());
            }
        }

        [Fact]
        public void ReconnectAndClearAlarmsRecoverFromACommunicationError()
        {
            using (var pty = new MeterPty())
            {
                var powerMeter = Activate(ePowerMeter.PowerMax, pty);

                // With both ends gone, the first Measure returns DEVICE_SEND_ERROR. After that the
                // meter reports DEVICE_NOT_ACTIVATED and IsCommError, and Reconnect fails while
                // the port is missing.
                pty.Stop();
                Assert.Equal((int)ERROR_CODE.DEVICE_SEND_ERROR, powerMeter.Measure(out _));
                Assert.Equal((int)ERROR_CODE.DEVICE_NOT_ACTIVATED, powerMeter.Measure(out _));
                Assert.True(powerMeter.IsCommError);
                Assert.False(powerMeter.Reconnect());

                pty.Start();
                // Alarm codes are the device number times 1000 plus the low two digits, for
                // example 35 * 1000 + 12 = 35012 for READ_ERROR.
                int readAlarm = 35 * 1000 + (int)ALARM_CODE.READ_ERROR;
                powerMeter.RaiseAlarm(readAlarm);
                powerMeter.RaiseAlarm(35 * 1000 + 5);
                // ClearAlarms removes every code, including 35005, which is not a communication
                // alarm.
                powerMeter.ClearAlarms();
                Assert.Empty(powerMeter.GetAlarmList());

                // Measure succeeds here after Reconnect failed earlier, which shows that
                // ClearAlarms on the restarted pair brought the connection back. Reconnect
                // afterwards still returns false.
                pty.Reply("0.7\r\n");
                Assert.Equal((int)ERROR_CODE.NONE, powerMeter.Measure(out double power));
                Assert.Equal(0.7, power);
                Assert.False(powerMeter.Reconnect());
            }
        }
    }
}

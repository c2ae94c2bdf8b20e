/*
 * xUnit tests that drive PowerMeter with no serial port open: simulation reached through either
 * flag, refusal of calls before Activate, a failed open on a missing port, and alarm clearing. The
 * simulated power is shared, so zeroing one meter changes what another reads.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using Xunit;

namespace AuroraPowerMeter.Tests
{
    /// <summary>
    /// The jobs that need no port. Simulated power is shared by every PowerMeter, so these tests
    /// stay in one class and run one at a time.
    /// </summary>
    public class PowerMeterTests
    {
        /// <summary>
        /// Each row enables simulation by exactly one route, the constructor argument or config
        /// IsSimul, and both must leave IsSimul true.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void SimulationMeasuresTheSetPowerAndZeroResetsItForEveryInstance(bool isSimulBySetting, bool isSimulByConfig)
        {
            var powerMeter = new PowerMeter("PM1", ePowerMeter.PowerMax, isSimulBySetting);
            var config = PowerMeterConfig.GetDefaultConfig();
            config.IsSimul = isSimulByConfig;
            Assert.Equal((int)ERROR_CODE.NONE, powerMeter.Activate(config));
            Assert.True(powerMeter.IsSimul);

            powerMeter.SimSetActualPowerWatt(2.5);
            Assert.Equal((int)ERROR_CODE.NONE, powerMeter.Measure(out double power));
            Assert.Equal(2.5, power);
            powerMeter.Update();
            Assert.Equal(2.5, powerMeter.MeasureResult);
            Assert.True(powerMeter.WaveLengthCorrection(355));

            // A second meter, of another type, zeroes the power; the first meter then measures
            // 0.0, showing the value is not held per instance.
            var other = new PowerMeter("PM2", ePowerMeter.Gentec, true);
            other.Activate(PowerMeterConfig.GetGentecIntegraConfig());
            Assert.Equal((int)ERROR_CODE.NONE, other.SetZero());
            powerMeter.Measure(out power);
            Assert.Equal(0.0, power);
        }

        [Fact]
        public void CallsBeforeActivateFail()
        {
            var powerMeter = new PowerMeter("PM1", ePowerMeter.Gentec, true);

            // Before Activate, Measure and SetZero return DEVICE_NOT_ACTIVATED, while
            // WaveLengthCorrection signals failure by returning false.
            Assert.Equal((int)ERROR_CODE.DEVICE_NOT_ACTIVATED, powerMeter.Measure(out _));
            Assert.Equal((int)ERROR_CODE.DEVICE_NOT_ACTIVATED, powerMeter.SetZero());
            Assert.False(powerMeter.WaveLengthCorrection(355));
        }

        [Fact]
        public void ActivateOnAMissingPortFails()
        {
            var powerMeter = new PowerMeter("PM1", ePowerMeter.PowerMax, false);
            var config = PowerMeterConfig.GetDefaultConfig();
            ((SerialConnConfig)config.ConnConfig).PortNum = 99;

            // Simulation is off here, so the missing port must fail the open and leave the meter
            // inactive.
            Assert.Equal((int)ERROR_CODE.DEVICE_OPEN_ERROR, powerMeter.Activate(config));
            Assert.False(powerMeter.IsActivated);
        }

        [Fact]
        public void ClearAlarmsBeforeActivateClearsEveryAlarm()
        {
            var powerMeter = new PowerMeter("PM1", ePowerMeter.PowerMax, false);
            // Two distinct codes are raised so that the clear must remove more than one alarm.
            powerMeter.RaiseAlarm(35 * 1000 + (int)ALARM_CODE.READ_ERROR);
            powerMeter.RaiseAlarm(35 * 1000 + 5);

            powerMeter.ClearAlarms();

            Assert.Empty(powerMeter.GetAlarmList());
        }
    }
}

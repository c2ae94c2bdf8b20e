/*
 * Tests the PowerMax and Gentec drivers directly, below PowerMeter, with each test opening its own
 * MeterPty pair and playing the meter. Connect points a config preset at the pair and asserts that
 * the driver connects. A test queues the meter's reply with Reply before each call, because the
 * driver reads straight after it writes. Received then returns the exact text the driver wrote:
 * PowerMax commands end in CR LF, and Gentec commands carry no terminator.
 */
using System;
using System.Collections.Generic;
using Aurora.Api;
using Aurora.Api.Devices;
using AuroraPowerMeter.Coherent;
using AuroraPowerMeter.Gentec;
using Xunit;

namespace AuroraPowerMeter.Tests
{
    /// <summary>
    /// The drivers' own public calls on a pty pair, with the test playing the meter.
    /// </summary>
    public class DriverTests
    {
        /// <summary>
        /// The driver connected to the pair with a config preset.
        /// </summary>
        private static T Connect<T>(T driver, MeterPty pty, PowerMeterConfig preset) where T : IPowerMeter
        {
            // Configure sets the pair's port number and a 500 ms read time-out on the preset. Only
            // its serial part reaches the driver. Returning the driver lets each test connect and
            // assign in one statement.
            Assert.Equal((int)ERROR_CODE.NONE, driver.Connect((SerialConnConfig)pty.Configure(preset).ConnConfig));
            return driver;
        }

        [Fact]
        public void PowerMaxWriteOnlyCallsEndInCrLf()
        {
            using (var pty = new MeterPty())
            {
                var driver = Connect(new PowerMeterPowerMax("PM1"), pty, PowerMeterConfig.GetDefaultConfig());

                // These calls are write-only, so no reply is queued. Each Received checks one
                // command, including its CR LF, before the next call writes.
                Assert.True(driver.Reset());
                Assert.Equal("*RST\r\n", pty.Received());
                Assert.True(driver.RestoreFactorySetting());
                Assert.Equal("SYSTem:RESTore\r\n", pty.Received());
                Assert.True(driver.ClearError());
                Assert.Equal("SYSTem:ERRor:CLEar\r\n", pty.Received());
            }
        }

        [Fact]
        public void PowerMaxCheckSystemStatusReadsTheReply()
        {
            using (var pty = new MeterPty())
            {
                var driver = Connect(new PowerMeterPowerMax("PM1"), pty, PowerMeterConfig.GetDefaultConfig());

                // A reply of "T" gives isOk false, and "F" below gives true. In both cases the
                // call itself succeeds.
                pty.Reply("T\r\n");
                Assert.True(driver.CheckSystemStatus(out bool isOk));
                Assert.Equal("SYSTem:STATus?\r\n", pty.Received());
                Assert.False(isOk);

                pty.Reply("F\r\n");
                Assert.True(driver.CheckSystemStatus(out isOk));
                Assert.True(isOk);

                // With no reply queued, the read times out after 500 ms and the call returns
                // false.
                Assert.False(driver.CheckSystemStatus(out _));
            }
        }

        [Fact]
        public void PowerMaxCheckErrorCountParsesTheCount()
        {
            using (var pty = new MeterPty())
            {
                var driver = Connect(new PowerMeterPowerMax("PM1"), pty, PowerMeterConfig.GetDefaultConfig());

                pty.Reply("3\r\n");
                Assert.True(driver.CheckErrorCount(out int count));
                Assert.Equal("SYSTem:ERRor:COUNt?\r\n", pty.Received());
                Assert.Equal(3, count);

                // As with the status check, a missing reply makes the call fail and leaves the
                // count unchecked.
                Assert.False(driver.CheckErrorCount(out _));
            }
        }

        /// <summary>
        /// Each row pairs a driver call with the exact text it must write. The numeric forms differ
        /// by call: 0.5 is written as "5.00E-01" for the trigger level, 12.5 as "1.25E+1" for the
        /// multiplier, and 3 as "3.00E+00" for the offset.
        /// </summary>
        public static IEnumerable<object[]> GentecAckCalls()
        {
            yield return Call(driver => driver.AttenuatorOn(true), "*ATT");
            yield return Call(driver => driver.AttenuatorOn(false), "*ATF");
            yield return Call(driver => driver.AnticipationOn(true), "*ANT");
            yield return Call(driver => driver.AnticipationOn(false), "*ANF");
            yield return Call(driver => driver.PowerCorrectionOn(true), "*CFT");
            yield return Call(driver => driver.PowerCorrectionOn(false), "*CFF");
            yield return Call(driver => driver.EnergyModeOn(true), "*CMW");
            yield return Call(driver => driver.EnergyModeOn(false), "*CMX");
            yield return Call(driver => driver.SendDataPoint(), "*CAU");
            yield return Call(driver => driver.EndCAUMode(), "*CSU");
            yield return Call(driver => driver.PhysicalScaleDown(), "*SHI");
            yield return Call(driver => driver.PhysicalScaleUp(), "*SLO");
            yield return Call(driver => driver.AutoScaleModeOn(), "*FAS");
            yield return Call(driver => driver.ModifyTriggerLevel(0.5), "*TLC5.00E-01");
            yield return Call(driver => driver.ModifyMultiFactor(12.5), "*MUL1.25E+1");
            yield return Call(driver => driver.ModifyOffset(3), "*OFF3.00E+00");
        }

        /// <summary>
        /// MemberData needs each row as an object array, so the call and its command travel
        /// together as one.
        /// </summary>
        private static object[] Call(Func<PowerMeterGT, bool> call, string command)
        {
            return new object[] { call, command };
        }

        [Theory]
        [MemberData(nameof(GentecAckCalls))]
        public void GentecCallsWriteTheirCommandAndSucceedOnlyOnAck(Func<PowerMeterGT, bool> call, string command)
        {
            using (var pty = new MeterPty())
            {
                var driver = Connect(new PowerMeterGT("GT1", false), pty, PowerMeterConfig.GetGentecIntegraConfig());

                // An ACK line makes the call return true. The NAK on the second call makes the
                // same call return false, and what it wrote is not checked.
                pty.Reply("ACK\r\n");
                Assert.True(call(driver));
                Assert.Equal(command, pty.Received());

                pty.Reply("NAK\r\n");
                Assert.False(call(driver));
            }
        }

        [Fact]
        public void GentecResetDeviceWantsAnEmptyLine()
        {
            using (var pty = new MeterPty())
            {
                var driver = Connect(new PowerMeterGT("GT1", false), pty, PowerMeterConfig.GetGentecIntegraConfig());

                // ResetDevice succeeds only on an empty reply line, so the ACK that other Gentec
                // calls need makes it fail.
                pty.Reply("\r\n");
                Assert.True(driver.ResetDevice());
                Assert.Equal("*RST", pty.Received());

                pty.Reply("ACK\r\n");
                Assert.False(driver.ResetDevice());
            }
        }
    }
}

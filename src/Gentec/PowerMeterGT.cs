/*
 * Drives a serial power meter whose commands begin with '*' and are answered with an ACK line.
 * Most operations send one command through SendAndReply and succeed only when the trimmed reply
 * equals REPLY_ACK. Measure adds a second read for the value that follows the ACK.
 * WaveLengthCorrection writes without waiting for any reply. ResetDevice succeeds only on an empty
 * reply after trimming. Connect stores the configuration that Reconnect later reopens with, and
 * the format-string constants are filled in with String.Format before sending.
 */
using System;
using System.Globalization;
using Aurora.Api;
using Aurora.Api.Devices;

namespace AuroraPowerMeter.Gentec
{
    public class PowerMeterGT : SerialConn, IPowerMeter
    {
        SerialConnConfig _connConfig;

        public const string CMD_ATTENUATOR_ON = "*ATT";
        public const string CMD_ATTENUATOR_OFF = "*ATF";
        public const string CMD_ENDCAUMODE = "*CSU";
        public const string CMD_RETURNSINGLEMEASUREMENT = "*CVU";
        public const string CMD_ANTICIPATION_ON = "*ANT";
        public const string CMD_ANTICIPATION_OFF = "*ANF";
        public const string CMD_POWERCORRECTION_ON = "*CFT";
        public const string CMD_POWERCORRECTION_OFF = "*CFF";
        public const string CMD_ENERGYMODE_ON = "*CMW";
        public const string CMD_ENERGYMODE_OFF = "*CMX";
        public const string CMD_SENDDATAPOINT = "*CAU";
        public const string CMD_RESETDEVICE = "*RST";
        public const string CMD_SETZEROOFFSET = "*SOU";
        public const string CMD_PHYSICALSCALEDOWN = "*SHI";
        public const string CMD_PHYSICALSCALEUP = "*SLO";
        public const string CMD_AUTOSCALEMODEON = "*FAS";
        /// <summary>
        /// D5 pads to five digits: 355 becomes "*PWC00355".
        /// </summary>
        public const string CMD_WAVELENGTHCORRECTION = "*PWC{0:D5}";
        /// <summary>
        /// Scientific format with a two-digit exponent, using the current culture's decimal
        /// separator: 0.5 becomes "*TLC5.00E-01".
        /// </summary>
        public const string CMD_MODIFYTRIGGERLEVEL = "*TLC{0:0.00E+00}";
        /// <summary>
        /// The exponent here has at least one digit: 2.0 becomes "*MUL2.00E+0".
        /// </summary>
        public const string CMD_MODIFYMULTIFACTOR = "*MUL{0:0.00E+0}";
        /// <summary>
        /// Used with an int argument: an offset of 5 becomes "*OFF5.00E+00".
        /// </summary>
        public const string CMD_MODIFYOFFSET = "*OFF{0:0.00E+00}";


        /// <summary>
        /// Compared against the reply after CR, LF and spaces have been trimmed.
        /// </summary>
        public const string REPLY_ACK = "ACK";
        public PowerMeterGT(string deviceId, bool isSimul) : base(deviceId, isSimul)
        { 
        }

        /// <summary>
        /// An already open port returns success without reopening, but the stored configuration is
        /// still replaced for later use by Reconnect.
        /// </summary>
        public int Connect(SerialConnConfig config)
        {
            _connConfig = config;
            if (IsPortOpen())
            {
                return (int)ERROR_CODE.NONE;
            }
            else
            {
                return Open(config);
            }
        }

        public int Disconnect()
        {
            return Close();
        }

        /// <summary>
        /// The result of Disconnect is ignored. If the port still reports open, success is
        /// returned; otherwise it reopens with the configuration from the last Connect.
        /// </summary>
        public int Reconnect()
        {
            Disconnect();

            if (IsPortOpen())
            {
                return (int)ERROR_CODE.NONE;
            }
            else
            {
                return Open(_connConfig);
            }
        }

        /// <summary>
        /// This is a two-step exchange: *CVU must be answered by ACK, and then ReadLine fetches the
        /// value line. NumberStyles.Float accepts exponents, so "1.5E-03" gives 0.0015 in the
        /// current culture. A parse failure, including a value outside decimal's range, is logged
        /// and returns false with power 0.
        /// </summary>
        public bool Measure(out double power)
        {
            power = 0.0;
            string str = SendAndReply(CMD_RETURNSINGLEMEASUREMENT);
            if (str == null || str != REPLY_ACK)
                return false;

            str = ReadLine();

            if (String.IsNullOrEmpty(str))
            {
                return false;
            }

            try
            {
                decimal dec = decimal.Parse(str, System.Globalization.NumberStyles.Float);
                power = decimal.ToDouble(dec);
                return true;
            }
            catch (Exception ex)
            {
                this.Log.FuncE(ex.Message);
            }
            return false;
        }

        public bool SetZero()
        {
            string str = SendAndReply(CMD_SETZEROOFFSET);
            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        /// <summary>
        /// No line terminator is added here; the command goes to WriteAndReadLine unchanged. A null
        /// or empty reply becomes null; otherwise CR, LF and spaces are stripped from both ends.
        /// </summary>
        private string SendAndReply(string command)
        {
            string readStr = WriteAndReadLine(command);
            if (String.IsNullOrEmpty(readStr))
            {
                return null;
            }
            return readStr.Trim($"\r\n ".ToCharArray());
        }

        /// <summary>
        /// bOn picks the on or off command; success requires an ACK reply, like the other setters.
        /// </summary>
        public bool AttenuatorOn(bool bOn)
        {
            string sCmd = bOn ? CMD_ATTENUATOR_ON : CMD_ATTENUATOR_OFF;
            string str = SendAndReply(sCmd);

            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        public bool SendDataPoint()
        {
            string str = SendAndReply(CMD_SENDDATAPOINT);
            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        public bool EndCAUMode()
        {
            string str = SendAndReply(CMD_ENDCAUMODE);
            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        public bool AnticipationOn(bool bOn)
        {
            string sCmd = bOn ? CMD_ANTICIPATION_ON : CMD_ANTICIPATION_OFF;
            string str = SendAndReply(sCmd);

            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        public bool PowerCorrectionOn(bool bOn)
        {
            string sCmd = bOn ? CMD_POWERCORRECTION_ON : CMD_POWERCORRECTION_OFF;
            string str = SendAndReply(sCmd);

            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        /// <summary>
        /// SendAndReply returns null for an empty reply, so this returns true only when the reply
        /// held nothing but CR, LF or spaces, which trim to "".
        /// </summary>
        public bool ResetDevice()
        {
            string str = SendAndReply(CMD_RESETDEVICE);
            if (str == null || str != "")
                return false;

            return true;
        }

        /// <summary>
        /// Uses Write rather than SendAndReply, so no reply is read and true only means the write
        /// succeeded.
        /// </summary>
        public bool WaveLengthCorrection(int nLength)
        {
            string sCmd = String.Format(CMD_WAVELENGTHCORRECTION, nLength);
            if (Write(sCmd) == false)
            {
                return false;
            }

            return true;
        }

        public bool ModifyTriggerLevel(double fLevel)
        {
            string sCmd = String.Format(CMD_MODIFYTRIGGERLEVEL, fLevel);
            string str = SendAndReply(sCmd);

            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        public bool ModifyMultiFactor(double fFactor)
        {
            string sCmd = String.Format(CMD_MODIFYMULTIFACTOR, fFactor);
            string str = SendAndReply(sCmd);

            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        /// <summary>
        /// The int is formatted with the scientific pattern of CMD_MODIFYOFFSET, so 12 becomes
        /// "*OFF1.20E+01".
        /// </summary>
        public bool ModifyOffset(int nOffset)
        {
            string sCmd = String.Format(CMD_MODIFYOFFSET, nOffset);
            string str = SendAndReply(sCmd);

            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        public bool EnergyModeOn(bool bOn)
        {
            string sCmd = bOn ? CMD_ENERGYMODE_ON : CMD_ENERGYMODE_OFF;
            string str = SendAndReply(sCmd);

            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        public bool PhysicalScaleDown()
        {
            string str = SendAndReply(CMD_PHYSICALSCALEDOWN);
            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        public bool PhysicalScaleUp()
        {
            string str = SendAndReply(CMD_PHYSICALSCALEUP);
            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        public bool AutoScaleModeOn()
        {
            string str = SendAndReply(CMD_AUTOSCALEMODEON);
            if (str == null || str != REPLY_ACK)
                return false;

            return true;
        }

        bool IPowerMeter.IsConnected()
        {
            return this.IsConnected();
        }
    }
}

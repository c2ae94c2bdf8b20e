/*
 * Drives a serial power meter with text commands, each ending in carriage return and line feed, on
 * top of the SerialConn base class, which supplies Open, Close, Write, WriteAndReadLine and the
 * port state. Connect stores the configuration so that Reconnect can close the port and reopen it
 * with the same settings. Connect must therefore run before Reconnect. Queries go through
 * SendAndReply, which returns the trimmed reply, or null when nothing comes back. Setting commands
 * go through Send, whose true only means the write succeeded. Measure reads the power from the
 * first comma-separated field of the READ? reply.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using System;
using System.Text;

namespace AuroraPowerMeter.Coherent
{
    public class PowerMeterPowerMax : SerialConn, IPowerMeter
    {
        /// <summary>
        /// Set by Connect and reused by Reconnect; it is null until Connect has run.
        /// </summary>
        SerialConnConfig _connConfig = null;

        #region Common Commands

        public const string CMD_RESET = "*RST";	//리셋
        public const string CMD_IDENTIFICATION = "*IDN?";   //식별
        
        public enum ErrorCode
        {
            QueueOverflow = -350,
            SystemError = -310,
            NoError = 0,
            UnrecognizedCommandQuery = 100,
            InvalidParameter = 101,
            DataError = 102
        }

        #endregion


        #region System Status and Timing Commands

        public const string CMD_CHECK_SYS_STATUS = "SYSTem:STATus?"; //시스템상태
        public const string CMD_CHECK_SYS_TEMP = "SYSTem:INFormation:TEMPerature?"; //온도상태
        public const string CMD_RESET_SYS_SYNC = "SYSTem:SYNC"; //장치 시각 초기화
        public const string CMD_CHECK_SYS_SYNC = "SYSTem:SYNC?"; //장치 시각 조회
        public const string CMD_RESTORE_SYS_FACTORY_SETTING = "SYSTem:RESTore"; //SYSTem:RESTore

        #endregion


        #region Computer Interface Commands

        public const string CMD_SELECT_SYS_HANDSHAKING = "SYSTem:COMMunicate:HANDshaking";
        public const string CMD_CHECK_SYS_HANDSHAKING = "SYSTem:COMMunicate:HANDshaking?";

        #endregion


        #region System Error Commands

        public const string CMD_CHECK_NUM_ERROR = "SYSTem:ERRor:COUNt?";
        public const string CMD_CHECK_NEXT_ERROR = "SYSTem:ERRor:NEXT?";
        public const string CMD_CHECK_ALL_ERROR = "SYSTem:ERRor:ALL?";
        public const string CMD_CLEAR_ERROR = "SYSTem:ERRor:CLEar";

        #endregion


        #region Configuration Commands

        public const string CMD_SELECT_MEASUREMENT_MODE = "CONFigure:MEASure";
        public const string CMD_CHECK_MEASUREMENT_MODE = "CONFigure:MEASure?";
        public const string CMD_SET_SPEEDUP_STATE = "CONFigure:SPEedup";
        public const string CMD_CHECK_SPEEDUP_STATE = "CONFigure:SPEedup?";
        public const string CMD_SET_WAVELENGTH = "CONFigure:WAVElength";
        public const string CMD_CHECK_WAVELENGTH = "CONFigure:WAVElength?";
        public const string CMD_SET_GAIN_COMPENSATION = "CONFigure:GAIN:COMPensation";
        public const string CMD_CHECK_GAIN_COMPENSATION = "CONFigure:GAIN:COMPensation?";
        public const string CMD_SET_FACTOR = "CONFigure:GAIN:FACTor";
        public const string CMD_CHECK_FACTOR = "CONFigure:GAIN:FACTor?";
        public const string CMD_SET_ZERO = "CONFigure:ZERO";
        public const string CMD_SELECT_ACCURACY_MODE = "CONFigure:AMODe";
        public const string CMD_SELECT_PTJ_MODE = "TRIGger:PTJ:LEVel";
        public const string CMD_CHECK_PTJ_MODE = "TRIGger:PTJ:LEVel?";
        public const string CMD_SELECT_ITEM = "CONFigure:ITEMselect";

        #endregion


        #region DATA Commands

        public const string CMD_READ = "READ?";

        #endregion



        #region SYSTem Information Commands

        public const string CMD_CHECK_SERIAL_NUM = "SYSTem:INFormation:SNUMber?";
        public const string CMD_CHECK_PART_NUM = "SYSTem:INFormation:PNUMber?";
        public const string CMD_CHECK_MODEL = "SYSTem:INFormation:MODel?";
        public const string CMD_CHECK_CAL_DATE = "SYSTem:INFormation:CDATe?";
        public const string CMD_CHECK_MANUFACTURING_DATE = "SYSTem:INFormation:MDATe?";
        public const string CMD_CHECK_TYPE = "SYSTem:INFormation:TYPE?";
        public const string CMD_CHECK_DIAMETER = "SYSTem:INFormation:DIAMeter?";
        public const string CMD_CHECK_DEFAULT_WAVELENGTH = "SYSTem:INFormation:WAVElength?";

        #endregion

        #region USB Stream Commands

        public const string CMD_LIST_COMMAND = "h"; 
        public const string CMD_CHECK_HW_DESCRIPTION = "*ind"; 
        public const string CMD_CHECK_FW_VERSION = "v?"; 
        public const string CMD_CHECK_PROTOCOL_VERSION = "vp?"; 
        public const string CMD_CHECK_SENSOR_FAMILY = "df?"; 
        public const string CMD_CHECK_MIN_RANGE = "rmi"; 
        public const string CMD_CHECK_MAX_RANGE = "rmx"; 
        public const string CMD_CHECK_BEAM_POSITION = "pos"; 
        public const string CMD_CHECK_THERMISTOR_ADC_VAL = "tmp"; 
        public const string CMD_ENABLE_STREAMING = "INITiate"; 
        public const string CMD_DISABLE_STREAMING = "ABORt"; 

        #endregion

        public PowerMeterPowerMax(string deviceId, bool isSimul = false) : base(deviceId, isSimul)
        {
        }

        /// <summary>
        /// When the port is already open, this returns success without reopening it, but it still
        /// replaces the stored configuration. A later Reconnect then opens with the new settings,
        /// not the ones the current port was opened with.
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
        /// The result of Disconnect is ignored. If the port still reports open afterwards, success
        /// is returned without reopening. Otherwise the port is reopened with the configuration
        /// saved by the last Connect.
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
        /// For a reply of "1.234E-01,5", Split gives ["1.234E-01", "5"] and only the first field is
        /// parsed, giving 0.1234 under the current culture's number format. A null or empty reply,
        /// or a first field that does not parse, returns false with power 0.
        /// </summary>
        public bool Measure(out double power)
        {
            power = 0.0;

            string str = SendAndReply(CMD_READ);
            if (String.IsNullOrEmpty(str))
                return false;

            string[] strArr = str.Split(',');
            if (strArr == null || strArr.Length == 0)
                return false;

            return double.TryParse(strArr[0], out power);
        }

        /// <summary>
        /// No reply is read, so true only means the command line was written.
        /// </summary>
        public bool SetZero()
        {
            return Send(CMD_SET_ZERO);
        }

        /// <summary>
        /// Appends CR LF so that the device sees a complete command line.
        /// </summary>
        private bool Send(string command)
        {
            return Write($"{command}\r\n");
        }

        /// <summary>
        /// The ASCII round trip replaces any non-ASCII character with '?' before sending.
        /// WriteAndReadLine then waits for one reply line. A null or empty reply becomes null;
        /// otherwise CR, LF and spaces are stripped from both ends.
        /// </summary>
        private string SendAndReply(string command)
        {
            byte[] data = Encoding.ASCII.GetBytes(command + "\r\n");
            string sData = Encoding.ASCII.GetString(data);
            string readStr = WriteAndReadLine(sData);

            if (String.IsNullOrEmpty(readStr))
            {
                return null;
            }
            return readStr.Trim($"\r\n ".ToCharArray());
        }

        /// <summary>
        /// Send the reset command
        /// </summary>
        /// <returns>True if the command is written, False otherwise</returns>
        public bool Reset()
        {
            return Send(CMD_RESET);
        }

        /// <summary>
        /// Send the restore factory setting command
        /// </summary>
        /// <returns>True if the command is written, False otherwise</returns>
        public bool RestoreFactorySetting()
        {
            return Send(CMD_RESTORE_SYS_FACTORY_SETTING);
        }

        /// <summary>
        /// check system status
        /// </summary>
        /// <param name="isOk">true or false</param>
        /// <returns>result of system status</returns>
        public bool CheckSystemStatus(out bool isOk)
        {
            // isOk starts true and becomes false only when the trimmed reply is exactly "T"; any
            // other non-empty reply counts as healthy. The return value only reports whether a
            // reply arrived at all.
            isOk = true;
            string strResult = SendAndReply(CMD_CHECK_SYS_STATUS);
            if (String.IsNullOrEmpty(strResult))
            {
                return false;
            }

            if (strResult.Equals("T"))
            {
                isOk = false;
            }

            return true;
        }

        /// <summary>
        /// check ErrorCount
        /// </summary>
        /// <returns>result of errorCount</returns>
        public bool CheckErrorCount(out int count)
        {
            // A null reply makes int.TryParse fail, so the method returns false with count 0. A
            // reply of "3" gives count 3.
            count = 0;
            string strResult = SendAndReply(CMD_CHECK_NUM_ERROR);
            return int.TryParse(strResult, out count);
        }

        /// <summary>
        /// Clear Error Queue of Power Meter
        /// </summary>
        public bool ClearError()
        {
            return Send(CMD_CLEAR_ERROR);
        }

        /// <summary>
        /// Write only, as SetZero: true means the command was sent.
        /// </summary>
        public bool WaveLengthCorrection(int nLength)
        {
            // For nLength 1064, the line sent is "CONFigure:WAVElength 1064" followed by CR LF.
            return Send($"{CMD_SET_WAVELENGTH} {nLength}");
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the base class's IsConnected, so code
        /// holding an IPowerMeter sees the SerialConn connection state.
        /// </summary>
        bool IPowerMeter.IsConnected()
        {
            return this.IsConnected();
        }
    }
}

/*
 * Lists the supported meter kinds and a driver's operations: measuring, zeroing, serial connect,
 * disconnect, reconnect and wavelength correction.
 */
using Aurora.Api.Devices;

namespace AuroraPowerMeter
{
    public enum ePowerMeter
    {
        PowerMax,
        Gentec,
    }

    public interface IPowerMeter
    {
        bool Measure(out double power);
        bool SetZero();
        int Connect(SerialConnConfig config);
        int Disconnect();
        bool IsConnected();
        int Reconnect();

        bool WaveLengthCorrection(int nLength);
    }
}

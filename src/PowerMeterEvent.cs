using Aurora.Api;

namespace AuroraPowerMeter
{
    public class PowerMeterEvent
    {
        /// <summary>
        /// The Gentec view model subscribes with this literal text, so the two must stay equal.
        /// </summary>
        public const string EVENT_ID_MEASURE_RESULT = "EVENT_ID_MEASURE_RESULT";
    }
}

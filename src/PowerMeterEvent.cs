using Aurora.Api;

namespace AuroraPowerMeter
{
    public class PowerMeterEvent
    {
        /// <summary>
        /// Both panels subscribe to measure results for their device under this event id.
        /// </summary>
        public const string EVENT_ID_MEASURE_RESULT = "EVENT_ID_MEASURE_RESULT";
    }
}

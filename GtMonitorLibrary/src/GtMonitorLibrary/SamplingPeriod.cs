/*
 * Sampling period choices numbered 0 to 5, passed to and returned by the unit's sampling period
 * get and set calls.
 */
namespace GtMonitorLibrary
{
    public enum SamplingPeriod
    {
        SamplingPeriod_Hsp = 0,
        SamplingPeriod_x5 = 1,
        SamplingPeriod_x10 = 2,
        SamplingPeriod_x100 = 3,
        SamplingPeriod_x500 = 4,
        SamplingPeriod_x1000 = 5,
    }

}

/*
 * Defines four cache refresh levels; Disable, Daily, Hourly and QuarterHour are aliases for them,
 * so Disable equals Low.
 */
namespace City.Server
{
    public enum CacheUpdateFrequency
    {
        Normal,
        High,
        Low,
        SuperHigh,
        Disable = Low, Daily = Normal, Hourly = High, QuarterHour = SuperHigh
    }
}

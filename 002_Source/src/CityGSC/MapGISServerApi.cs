using MapGIS.LMGIS;
using MapGIS.GSPInternal;

namespace City.Server
{
    public enum CacheUpdateFrequency
    {
        Normal,
        High,
        Low,
        SuperHigh
    }
}

/*
 * Describes one map to cache, with its name, rendering flags and refresh frequency, as passed to
 * MapProcessor's cache methods.
 */
using System;

namespace City.Server
{
	public class MapCacheEntry : MarshalByRefObject
	{
		public string MapName;
		public bool Huanyuan;
		public bool HighQuality;
		public CacheUpdateFrequency Frequency;
		public DateTime LastUpdate;

		public MapCacheEntry(string mapName, bool huanyuan, bool highQuality, CacheUpdateFrequency frequency)
		{
			this.MapName = mapName;
			this.Huanyuan = huanyuan;
			this.HighQuality = highQuality;
			this.Frequency = frequency;
		}

		/// <summary>
		/// Returning null gives the remoting lease no expiry.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}

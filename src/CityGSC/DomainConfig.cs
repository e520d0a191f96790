/*
 * Holds one map's deployment settings as a remotable object. ServerConfig.Load fills these from
 * the deploy file and Save writes them back; DataSource, Database, UserName and Password hold
 * comma-separated lists matched by position.
 */
using System;

namespace City.Server
{
	public class DomainConfig : MarshalByRefObject
	{
		public String Name = String.Empty;
		public String MapPath = String.Empty;
		public String DataSource = String.Empty;
		public String Database = String.Empty;
		public String UserName = String.Empty;
		public String Password = String.Empty;
		public String Group = String.Empty;
		public bool EnableCache;
		public CacheUpdateFrequency CacheUpdateFrequency;
		public bool Disabled;
		public bool Huanyuan;
		public bool HighQuality;

		public DomainConfig()
		{

		}
		/// <summary>
		/// Gives the name alone, or the name, a tab and "(C)" when EnableCache is set, for example
		/// "Roads\t(C)".
		/// </summary>
		public override string ToString()
		{
			var cacheText = String.Empty;
			if (this.EnableCache)
			{
				cacheText += "(C)";
			}
			if (String.IsNullOrEmpty(cacheText))
			{
				return this.Name;
			}
			return this.Name + "\t" + cacheText;
		}
	}
}

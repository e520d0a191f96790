/*
 * Loads and saves the server settings and the per-map deployment list. Save serializes the whole
 * object to CityGSR.config, then writes each DomainConfig as a MapItem into Deploy-Map.xml in the
 * conf folder above the base directory. Load reads CityGSR.config if it exists and then, when the
 * deploy file exists, rebuilds DomainConfigs from it, keeping only the Disabled flags from the
 * config file, matched by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace City.Server
{
	public class ServerConfig : MarshalByRefObject
	{
		/// <summary>
		/// These defaults apply when no config file exists: port 9999, timeout 60, Concurrent 0, no
		/// groups and no maps.
		/// </summary>
		public int Port = 9999;
		public int Concurrent;
		public int Timeout = 60;
		public String Groups = String.Empty;
		public List<DomainConfig> DomainConfigs = new List<DomainConfig>();

		public ServerConfig()
		{
		}

		/// <summary>
		/// A null or empty path means CityGSR.config in the application base directory; an existing
		/// file is overwritten.
		/// </summary>
		public void Save(String xmlPath)
		{
			if (String.IsNullOrEmpty(xmlPath))
			{
				xmlPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "CityGSR.config");
			}
			using (var fs = new FileStream(xmlPath, FileMode.Create))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ServerConfig));
				using (var sw = new StreamWriter(fs))
				{
					serializer.Serialize(sw, this);
				}
			}

			// The deploy path is fixed relative to the base directory and does not follow xmlPath.
			var deployPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"..\conf\Deploy-Map.xml");
			var doc = new XmlDocument();
			var xmlRoot = doc.CreateElement("Deploy-Map");
			foreach (var domainConfig in this.DomainConfigs)
			{
				// Disabled is not part of a MapItem; Load restores it from CityGSR.config by map
				// name.
				var xmlMapNode = (XmlElement)xmlRoot.AppendChild(doc.CreateElement("MapItem"));
				((XmlElement)xmlMapNode.AppendChild(doc.CreateElement("mapType"))).InnerText = "DCXML";
				((XmlElement)xmlMapNode.AppendChild(doc.CreateElement("mapName"))).InnerText = domainConfig.Name;
				((XmlElement)xmlMapNode.AppendChild(doc.CreateElement("mapDesc"))).InnerText = domainConfig.Name;
				((XmlElement)xmlMapNode.AppendChild(doc.CreateElement("mapPath"))).InnerText = domainConfig.MapPath;
				((XmlElement)xmlMapNode.AppendChild(doc.CreateElement("useCache"))).InnerText = Convert.ToString(domainConfig.EnableCache);
				((XmlElement)xmlMapNode.AppendChild(doc.CreateElement("cacheUpdateFrequency"))).InnerText = Convert.ToString(domainConfig.CacheUpdateFrequency);
				((XmlElement)xmlMapNode.AppendChild(doc.CreateElement("useHuanyuan"))).InnerText = Convert.ToString(domainConfig.Huanyuan);
				((XmlElement)xmlMapNode.AppendChild(doc.CreateElement("useHighQuality"))).InnerText = Convert.ToString(domainConfig.HighQuality);
				((XmlElement)xmlMapNode.AppendChild(doc.CreateElement("useHighQuality"))).InnerText = Convert.ToString(domainConfig.HighQuality);
				((XmlElement)xmlMapNode.AppendChild(doc.CreateElement("belongGroup"))).InnerText = domainConfig.Group;

				// The four lists are matched by position, giving one DSN per data source, and a
				// shorter list reuses its first entry. For example DataSource "a,b", Database "d",
				// UserName "u" and Password "p" give "a,d,u,p;b,d,u,p".
				var dataSources = domainConfig.DataSource.Split(new char[] { ',' });
				var databases = domainConfig.Database.Split(new char[] { ',' });
				var userNames = domainConfig.UserName.Split(new char[] { ',' });
				var passwords = domainConfig.Password.Split(new char[] { ',' });
				var datas = new List<String>();
				for (int i = 0; i < dataSources.Length; i++)
				{
					datas.Add(String.Format("{0},{1},{2},{3}", dataSources[i],
						i >= databases.Length ? databases[0] : databases[i],
						i >= userNames.Length ? userNames[0] : userNames[i],
						i >= passwords.Length ? passwords[0] : passwords[i]));
				}
				((XmlElement)xmlMapNode.AppendChild(doc.CreateElement("dataDsn"))).InnerText = String.Join(";", datas.ToArray());
			}
			// The root is attached only after all items are built, and writing InnerXml produces
			// no XML declaration.
			doc.AppendChild(xmlRoot);
			using (var sw = new StreamWriter(deployPath, false))
			{
				sw.Write(doc.InnerXml);
			}
		}

		/// <summary>
		/// A missing config file yields defaults, and a missing deploy file returns the config
		/// file's map list unchanged.
		/// </summary>
		public static ServerConfig Load(String xmlPath)
		{
			if (String.IsNullOrEmpty(xmlPath))
			{
				xmlPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "CityGSR.config");
			}
			ServerConfig serverConfig;
			if (!File.Exists(xmlPath))
			{
				serverConfig = new ServerConfig();
			}
			else
			{
				using (var fs = new FileStream(xmlPath, FileMode.Open, FileAccess.Read))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(ServerConfig));
					serverConfig = (ServerConfig)serializer.Deserialize(fs);
				}
			}

			var deployPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"..\conf\Deploy-Map.xml");
			if (!File.Exists(deployPath))
			{
				return serverConfig;
			}
			// Disabled names are captured before the list is cleared, because the deploy file
			// carries no Disabled flag; a map that is in the deploy file but not in the config
			// file comes back enabled.
			var disabledNames = serverConfig.DomainConfigs.FindAll(c => c.Disabled).ConvertAll(c => c.Name);
			serverConfig.DomainConfigs.Clear();
			try
			{
				var doc = new XmlDocument();
				doc.Load(deployPath);
				foreach (XmlElement nMap in doc.SelectNodes("/Deploy-Map/MapItem"))
				{
					// A missing mapName, mapPath or dataDsn element throws inside this item's try,
					// and the item is skipped without a log entry.
					try
					{
						var xmlType = nMap.SelectSingleNode("mapType");
						var xmlName = nMap.SelectSingleNode("mapName");
						var xmlShowName = nMap.SelectSingleNode("mapDesc");
						var xmlMapPath = nMap.SelectSingleNode("mapPath");
						var xmlDatas = nMap.SelectSingleNode("dataDsn");
						var xmlCache = nMap.SelectSingleNode("useCache");
						var xmlCacheUpdateFrequency = nMap.SelectSingleNode("cacheUpdateFrequency");
						var xmlHuanyuan = nMap.SelectSingleNode("useHuanyuan");
						var xmlHighQuality = nMap.SelectSingleNode("useHighQuality");
						var xmlGroup = nMap.SelectSingleNode("belongGroup");

						var domainConfig = new DomainConfig();
						domainConfig.MapPath = xmlMapPath.InnerText;
						domainConfig.Name = xmlName.InnerText;
						domainConfig.Disabled = disabledNames.Contains(domainConfig.Name);

						// Optional flags default to false, and text that does not parse as a
						// boolean also gives false.
						var useCache = false;
						if (xmlCache != null)
						{
							Boolean.TryParse(xmlCache.InnerText, out useCache);
						}
						domainConfig.EnableCache = useCache;

						// An absent or unrecognized frequency falls back to Normal; names are
						// matched case-insensitively.
						var cacheUpdateFrequency = CacheUpdateFrequency.Normal;
						try
						{
							if (xmlCacheUpdateFrequency != null)
							{
								cacheUpdateFrequency = (CacheUpdateFrequency)Enum.Parse(typeof(CacheUpdateFrequency), xmlCacheUpdateFrequency.InnerText, true);
							}
						}
						catch { }
						domainConfig.CacheUpdateFrequency = cacheUpdateFrequency;

						var useHuanyuan = false;
						if (xmlHuanyuan != null)
						{
							Boolean.TryParse(xmlHuanyuan.InnerText, out useHuanyuan);
						}
						domainConfig.Huanyuan = useHuanyuan;

						var useHighQuality = false;
						if (xmlHighQuality != null)
						{
							Boolean.TryParse(xmlHighQuality.InnerText, out useHighQuality);
						}
						domainConfig.HighQuality = useHighQuality;

						if (xmlGroup != null)
						{
							domainConfig.Group = xmlGroup.InnerText;
						}

						var dataSources = new List<string>();
						var databases = new List<string>();
						var userNames = new List<string>();
						var passwords = new List<string>();
						// Each semicolon-separated DSN needs at least four comma fields: shorter
						// ones are dropped and extra fields are ignored. For example "a,d,u,p;b,d"
						// keeps only the first, giving DataSource "a".
						foreach (var dataset in xmlDatas.InnerText.Split(new char[] { ';' }))
						{
							var datas = dataset.Split(new char[] { ',' });
							if (datas.Length > 3)
							{
								dataSources.Add(datas[0]);
								databases.Add(datas[1]);
								userNames.Add(datas[2]);
								passwords.Add(datas[3]);
							}
						}
						domainConfig.DataSource = String.Join(",", dataSources.ToArray());
						domainConfig.Database = String.Join(",", databases.ToArray());
						domainConfig.UserName = String.Join(",", userNames.ToArray());
						domainConfig.Password = String.Join(",", passwords.ToArray());
						
						serverConfig.DomainConfigs.Add(domainConfig);
					}
					catch { }
				}
			}
			catch
			{
				throw;
			}
			return serverConfig;
		}
	}
}

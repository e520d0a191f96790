/*
 * Serializes and deserializes objects as XML text, reusing one XmlSerializer per type. The cache
 * is shared process-wide and guarded by a lock, and the output omits namespace declarations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace City.Server
{
	public static class XmlSerializerHelper
	{
		private static Dictionary<Type, XmlSerializer> _cache = null;
		private static XmlSerializerNamespaces _defaultNamespace = null;

		static XmlSerializerHelper()
		{
			_defaultNamespace = new XmlSerializerNamespaces();
			_defaultNamespace.Add(String.Empty, String.Empty);

			_cache = new Dictionary<Type, XmlSerializer>();
		}

		/// <summary>
		/// Creates the serializer on first use of a type and stores it. Any creation error is
		/// replaced by an exception naming the type, without the original as its inner exception.
		/// </summary>
		private static XmlSerializer GetSerializer<T>()
		{
			Type type = typeof(T);
			lock (typeof(XmlSerializerHelper))
			{
				XmlSerializer serializer;
				if (_cache.TryGetValue(type, out serializer))
				{
					return serializer;
				}
				try
				{
					serializer = XmlSerializer.FromTypes(new Type[] { type })[0];
					_cache.Add(type, serializer);
					return serializer;
				}
				catch
				{
					throw new Exception("XML 序列化类型异常: " + type.ToString());
				}
			}
		}

		public static String Serialize<T>(T obj)
		{
			using (var sw = new StringWriter())
			{
				var serializer = GetSerializer<T>();
				serializer.Serialize(sw, obj, _defaultNamespace);
				return sw.ToString();
			}
		}

		public static T Deserialize<T>(String text)
		{
			using (StringReader sr = new StringReader(text))
			{
				var obj = GetSerializer<T>().Deserialize(sr);
				// A null result becomes default(T), so a value type yields its zero value instead
				// of failing the cast.
				return obj == null ? default(T) : (T)obj;
			}
		}
	}
}

/*
 * Runs map requests for one session on a dedicated worker loop and answers a few request codes
 * directly. Initialize binds the session, tracer and host, then loads plugins, data and topology
 * through MapProcessorK9, and it must run before Run or RunCache. ProcessRequest hands a request
 * to the Run loop through the shared fields requestText, responseBytes and lastException. It
 * signals kickIdle and blocks on processDone, while codes in the hook table are answered on the
 * caller's thread. RunCache instead builds caches for the given maps, registers their request
 * codes with the host and then only idles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Imaging;

namespace City.Server
{
	public class MapProcessor : MarshalByRefObject
	{
		internal IMapServerHost serverHost;
		internal IMapSession session;
		internal ISessionTracer tracer;

		internal MapProcessorK9 processorK9;

		internal MapCacheEntry[] mapCacheEntries;

		internal int sessionId;
		/// <summary>
		/// Hand-off slots between ProcessRequest and the Run loop: the caller writes requestText
		/// and clears lastException before signalling, and the loop fills responseBytes or
		/// lastException before setting processDone.
		/// </summary>
		internal string requestText;
		internal byte[] responseBytes;
		internal Exception lastException;
		/// <summary>
		/// kickIdle wakes the worker loop and processDone wakes the waiting caller; both reset
		/// automatically after releasing one waiter.
		/// </summary>
		internal AutoResetEvent kickIdle = new AutoResetEvent(false);
		internal AutoResetEvent processDone = new AutoResetEvent(false);

		/// <summary>
		/// Both tables are keyed by request code alone: _cacheEntries holds codes answered from
		/// cached maps, _hookEntries holds codes answered without the worker loop. Lookups lock on
		/// the dictionary itself.
		/// </summary>
		internal Dictionary<string, ProcessRequestCallback> _cacheEntries = new Dictionary<string, ProcessRequestCallback>();
		internal Dictionary<string, ProcessRequestCallback> _hookEntries = new Dictionary<string, ProcessRequestCallback>();

		public MapProcessor()
		{
			this.InitializeCacheEntries();
			this.InitializeHookEntries();
		}

		~MapProcessor()
		{
		}

		/// <summary>
		/// Returning null gives the remoting lease no expiry.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Passes through the result of the native import declared at the end of the class.
		/// </summary>
		public int GetDogCardNo()
		{
			return GetDogCardNoK9();
		}

		public IMapSession Session
		{
			get
			{
				return this.session;
			}
		}

		public int ProcessID
		{
			get
			{
				return Process.GetCurrentProcess().Id;
			}
		}

		/// <summary>
		/// Plugin and data load problems only log and continue. Any exception, including one from
		/// topology caching, is logged as fatal and yields false, and the session fields assigned
		/// before it stay assigned.
		/// </summary>
		public bool Initialize(IMapSession session)
		{
			try
			{
				this.session = session;
				this.serverHost = session.ServerHost;
				this.sessionId = session.ID;
				this.tracer = session.Tracer;

				this.session.Processor = this;
				this.session.ProcessID = this.ProcessID;

				this.processorK9 = new MapProcessorK9();
				this.processorK9.Trace += new TraceHandlerK9(this.processorK9_Trace);

				this.session.Status = "正在加载插件...";
				if (!this.processorK9.LoadFuncPlugs())
				{
					this.tracer.Debug("部分插件加载失败, 继续启动...");
				}

				this.session.Status = "正在加载数据...";
				// All maps of the session's group are loaded in one call as a comma-joined list,
				// so maps A and B become "A,B".
				if (!this.processorK9.LoadData(String.Join(",", session.Group.MapNames)))
				{
					this.tracer.Debug("部分数据可能配置不正确, 继续启动...");
				}

				this.session.Status = "正在缓存拓扑...";
				this.processorK9.BuildTraceAnalyCache();

				return true;
			}
			catch (Exception e)
			{
				this.tracer.Fatal(String.Format("加载数据异常, 错误: {0}", e.Message));
				this.tracer.Debug(e.StackTrace);
				return false;
			}
		}

		/// <summary>
		/// Forwards engine trace messages to the session tracer; the cast maps by numeric value, so
		/// TraceTypeK9 and TraceType must keep matching numbering.
		/// </summary>
		void processorK9_Trace(string text, TraceTypeK9 type)
		{
			this.tracer.Trace((TraceType)type, text);
		}

		/// <summary>
		/// Worker loop for ProcessRequest. It must run on its own thread, since ProcessRequest
		/// blocks until this loop sets processDone.
		/// </summary>
		public void Run()
		{
			try
			{
				// Any state other than Starting returns at once and leaves the state untouched.
				if (this.session.State != MapSessionState.Starting)
				{
					return;
				}
				this.tracer.Info(String.Format("线程 (PID {0}) 启动成功", Process.GetCurrentProcess().Id));

				this.session.State = MapSessionState.Running;
				while (true)
				{
					// When 5000 ms pass with no signal, a keep-alive is sent and the wait starts
					// again, so an idle worker reports itself about every five seconds.
					if (!this.kickIdle.WaitOne(5000, false))
					{
						this.session.KeepAlive();
						continue;
					}
					// Every wake-up checks ContinueRunning first; when it is false the loop ends
					// without processing requestText.
					if (!this.session.ContinueRunning)
					{
						this.session.State = MapSessionState.Stoping;
						break;
					}
					try
					{
						// The parsed request is disposed right after processing. A failure in
						// either step is stored for ProcessRequest to rethrow instead of ending
						// the loop.
						using (RequestK9 request = this.processorK9.ParseRequest(this.requestText))
						{
							this.responseBytes = this.processorK9.ProcessRequest(request);
						}
					}
					catch (Exception exp)
					{
						this.lastException = exp;
					}
					// Set after both success and failure, so the caller is released for every
					// processed request.
					this.processDone.Set();
				}
				this.session.Status = "正在关闭数据...";
				this.tracer.Info(String.Format("线程 (PID {0}) 正在关闭...", Process.GetCurrentProcess().Id));
				
				// Engine resources are released on this thread once the loop has ended.
				this.processorK9.Dispose();

				this.session.State = MapSessionState.Stoped;
				this.session.Status = "";
			}
			catch (Exception e)
			{
				// An exception outside request handling, such as from KeepAlive, ends the loop and
				// marks the session Stoped.
				this.tracer.Error(String.Format("线程运行时发生异常: {0}", e.Message));
				this.tracer.Debug(e.StackTrace);
				this.session.State = MapSessionState.Stoped;
			}
		}

		/// <summary>
		/// Wakes the worker loop, which then either processes requestText or, if ContinueRunning is
		/// false, shuts down.
		/// </summary>
		public void KickIdle()
		{
			this.kickIdle.Set();
		}

		public void TestAlive()
		{
			
		}

		/// <summary>
		/// Hooked codes are answered on the calling thread. Otherwise the request is stored,
		/// kickIdle is signalled and processDone awaited in one atomic call, and then the worker's
		/// exception is rethrown or its bytes are returned. The shared fields hold one request at a
		/// time.
		/// </summary>
		public byte[] ProcessRequest(string mapName, string requestCode, string requestText)
		{
			if (this.IsRequestHooked(mapName, requestCode))
			{
				return this.ProcessRequestByHook(mapName, requestCode, requestText);
			}

			this.requestText = requestText;
			// Cleared first so that an exception from an earlier request is not rethrown.
			this.lastException = null;
			WaitHandle.SignalAndWait(this.kickIdle, this.processDone);
			if (this.lastException != null)
			{
				throw this.lastException;
			}
			return this.responseBytes;
		}

		/// <summary>
		/// Response layout: the XML of a MapResponse with flag 1, then "\r\n#", then the first
		/// section, and when given another "\r\n#" and the raw second section. A string first
		/// section is written as text in the system default encoding and any other object as its
		/// own XML. The first separator is written even when the first section is null.
		/// </summary>
		public static byte[] ResponseSucceed(object responseSection1, byte[] responseSection2)
		{
			XmlSerializerNamespaces defaultNamespace = new XmlSerializerNamespaces();
			// Mapping the empty prefix to the empty namespace keeps xmlns attributes out of the
			// serialized root.
			defaultNamespace.Add(String.Empty, String.Empty);
			
			MapResponse section = new MapResponse();
			section.SucceedFlag = 1;
			byte[] sectionSeparatorChars = Encoding.Default.GetBytes("\r\n#");
			using (var ms = new MemoryStream())
			{
				var settings = new System.Xml.XmlWriterSettings();
				settings.Indent = false;
				XmlSerializer serializer = new XmlSerializer(typeof(MapResponse));
				serializer.Serialize(ms, section, defaultNamespace);
				ms.Write(sectionSeparatorChars, 0, sectionSeparatorChars.Length);
				if (responseSection1 != null)
				{
					if (responseSection1.GetType() == typeof(String))
					{
						byte[] dataBytes = Encoding.Default.GetBytes(responseSection1.ToString());
						ms.Write(dataBytes, 0, dataBytes.Length);
					}
					else
					{
						XmlSerializer serializer1 = new XmlSerializer(responseSection1.GetType());
						serializer1.Serialize(ms, responseSection1, defaultNamespace);
					}
				}
				if (responseSection2 != null)
				{
					ms.Write(sectionSeparatorChars, 0, sectionSeparatorChars.Length);
					ms.Write(responseSection2, 0, responseSection2.Length);
				}
				return ms.ToArray();
			}
		}
		/// <summary>
		/// Produces only the XML header with flag 0, the NOT_FOUND_ERROR code for every failure,
		/// and the message; no separator or payload follows.
		/// </summary>
		public static byte[] ResponseFailed(String message)
		{
			XmlSerializerNamespaces defaultNamespace = new XmlSerializerNamespaces();
			defaultNamespace.Add(String.Empty, String.Empty);

			MapResponse section = new MapResponse();
			section.SucceedFlag = 0;
			section.ErrorCode = ErrorCodeK9.NOT_FOUND_ERROR.ToString();
			section.ErrorMessage = message;
			using (var ms = new MemoryStream())
			{
				XmlSerializer serializer = new XmlSerializer(typeof(MapResponse));
				serializer.Serialize(ms, section, defaultNamespace);
				return ms.ToArray();
			}
		}

		internal void InitializeCacheEntries()
		{
			// RunCache publishes this code prefixed with each cached map's name.
			this._cacheEntries.Add("GVP_MapServer.GetMap", this.DrawMapByCache);
		}

		/// <summary>
		/// Caches each map in order and, for each success, registers one code per cache table
		/// entry, so map "Roads" yields "Roads.GVP_MapServer.GetMap"; a failed map is logged and
		/// skipped. Caching runs before the try block, so an OutOfMemoryException rethrown by
		/// CacheMap escapes this method. The loop afterwards only keeps the session alive until a
		/// wake-up finds ContinueRunning false.
		/// </summary>
		public void RunCache(MapCacheEntry[] mapCacheEntries)
		{
			this.mapCacheEntries = mapCacheEntries;
			List<string> mapNames = new List<string>();
			foreach (var cacheMap in mapCacheEntries)
			{
				mapNames.Add(cacheMap.MapName);
			}
			this.tracer.Info(String.Format("开始缓存数据: {0}", String.Join(", ", mapNames.ToArray())));
			foreach (var cacheMap in mapCacheEntries)
			{
				this.session.Status = String.Format("正在缓存数据: {0}", cacheMap.MapName);
				if (this.CacheMap(cacheMap))
				{
					List<string> cacheRequestCodes = new List<string>();
					foreach (string requestCode in this._cacheEntries.Keys)
					{
						cacheRequestCodes.Add(String.Format("{0}.{1}", cacheMap.MapName, requestCode));
					}
					this.serverHost.RegisterCacheRequestCode(cacheRequestCodes.ToArray());
				}
			}

			this.tracer.Info(String.Format("缓存线程 (PID {0}) 启动成功", Process.GetCurrentProcess().Id));
			this.session.State = MapSessionState.Running;
			try
			{
				while (true)
				{
					if (!this.kickIdle.WaitOne(5000, false))
					{
						this.session.KeepAlive();
						continue;
					}
					if (!this.session.ContinueRunning)
					{
						break;
					}
				}
				this.session.State = MapSessionState.Stoping;
				this.session.Status = "正在关闭数据...";
				this.tracer.Info(String.Format("缓存线程 (PID {0}) 正在关闭...", Process.GetCurrentProcess().Id));

				this.processorK9.Dispose();

				this.session.State = MapSessionState.Stoped;
				this.session.Status = "";
			}
			catch (Exception e)
			{
				this.tracer.Error(String.Format("缓存线程运行时发生异常: {0}", e.Message));
				this.tracer.Debug(e.StackTrace);
				this.session.State = MapSessionState.Stoped;
			}
		}
		/// <summary>
		/// Builds the cache for one map and logs the elapsed milliseconds. Out-of-memory is
		/// rethrown to the caller; any other failure is logged as a warning and returns false.
		/// </summary>
		public bool CacheMap(MapCacheEntry cacheMap)
		{
			try
			{
				this.tracer.Info(String.Format("正在缓存: {0}...", cacheMap.MapName));
				Stopwatch watch = Stopwatch.StartNew();
				this.processorK9.CacheMap(cacheMap.MapName, cacheMap.Huanyuan, cacheMap.HighQuality);
				this.tracer.Debug(String.Format("缓存完毕: {0}, 耗时: {1} ms", cacheMap.MapName, watch.Elapsed.TotalMilliseconds));
			}
			catch (OutOfMemoryException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				this.tracer.Warn(String.Format("缓存 {0} 异常: {1}", cacheMap.MapName, e.Message));
				this.tracer.Debug(e.StackTrace);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Makes the same engine call as CacheMap, logged as a refresh, with the same error
		/// handling.
		/// </summary>
		public bool UpdateCache(MapCacheEntry cacheMap)
		{
			try
			{
				this.tracer.Info(String.Format("正在刷新缓存: {0}...", cacheMap.MapName));
				Stopwatch watch = Stopwatch.StartNew();
				this.processorK9.CacheMap(cacheMap.MapName, cacheMap.Huanyuan, cacheMap.HighQuality);
				this.tracer.Debug(String.Format("缓存刷新完毕: {0}, 耗时: {1} ms", cacheMap.MapName, watch.Elapsed.TotalMilliseconds));
			}
			catch (OutOfMemoryException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				this.tracer.Warn(String.Format("刷新缓存 {0} 异常: {1}", cacheMap.MapName, e.Message));
				this.tracer.Debug(e.StackTrace);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Releases one map's cache; every failure, out-of-memory included, returns false after a
		/// warning.
		/// </summary>
		public bool FreeCachedMap(MapCacheEntry cacheMap)
		{
			try
			{
				this.tracer.Info(String.Format("正在清除缓存: {0}...", cacheMap.MapName));
				Stopwatch watch = Stopwatch.StartNew();
				this.processorK9.FreeCacheMap(cacheMap.MapName);
				this.tracer.Debug(String.Format("缓存清除完毕: {0}, 耗时: {1} ms", cacheMap.MapName, watch.Elapsed.TotalMilliseconds));
			}
			catch (Exception e)
			{
				this.tracer.Warn(String.Format("清除缓存 {0} 发生异常: {1}", cacheMap.MapName, e.Message));
				this.tracer.Debug(e.StackTrace);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Renders the requested box through the engine as a PNG and answers with a DrawMapResponse
		/// followed by the image bytes. Deserialization and layer parsing run outside the try, so
		/// their errors propagate, while drawing errors become ResponseFailed.
		/// </summary>
		public byte[] DrawMapByCache(string requestText)
		{
			var request = XmlSerializerHelper.Deserialize<DrawMapRequest>(requestText);
			// Each comma-separated layer state that fails to parse becomes 0, so "1,x,0" gives 1,
			// 0, 0.
			string[] layerStateTexts = request.LayerStates.Split(new char[] { ',' });
			int[] layerStates = new int[layerStateTexts.Length];
			for (int i = 0; i < layerStates.Length; i++)
			{
				Int32.TryParse(layerStateTexts[i], out layerStates[i]);
			}

			try
			{
				var section = new DrawMapResponse();
				section.PictureName = "PendingStream";
				// X0 and Y0 repeat the minimum corner, and Rate is map units per pixel column: a
				// box from 0 to 1000 drawn 500 pixels wide gives 2.
				section.XMin = section.X0 = request.Box.xmin;
				section.XMax = request.Box.xmax;
				section.YMin = section.Y0 = request.Box.ymin;
				section.YMax = request.Box.ymax;
				section.Rate = (request.Box.xmax - request.Box.xmin) / request.Width;

				using (Bitmap bitmap = processorK9.DrawMap(request.MapName, request.Box.xmin, request.Box.xmax, request.Box.ymin, request.Box.ymax,
					request.Width, request.Height, request.Dpi, layerStates, null))
				{
					this.processorK9.MakeTransparent(bitmap);
					using (MemoryStream pictureStream = new MemoryStream())
					{
						bitmap.Save(pictureStream, ImageFormat.Png);
						section.StreamLength = pictureStream.Length;
						return ResponseSucceed(section, pictureStream.GetBuffer());
					}
				}
			}
			catch (Exception e)
			{
				return ResponseFailed(e.Message);
			}
		}

		/// <summary>
		/// Looks up the handler by request code alone, and mapName is not used. An unknown code
		/// throws instead of producing a failure response.
		/// </summary>
		public byte[] ProcessRequestByCache(string mapName, string requestCode, string requestText)
		{
			ProcessRequestCallback callback = null;
			lock (this._cacheEntries)
			{
				this._cacheEntries.TryGetValue(requestCode, out callback);
			}
			if (callback == null)
			{
				throw new Exception("缓存不识别请求: " + requestCode);
			}
			return callback(requestText);
		}

		internal void InitializeHookEntries()
		{
			this._hookEntries.Add("GVP_WebGisPlus.GetStartInfo", this.GetStartInfo);
			this._hookEntries.Add("GVP_WebGisPlus.GetMapNameList", this.GetMapNameList);
		}

		/// <summary>
		/// Matching uses the request code alone, so a hooked code is intercepted for every map.
		/// </summary>
		internal bool IsRequestHooked(string mapName, string requestCode)
		{
			bool hooked;
			lock (this._hookEntries)
			{
				hooked = this._hookEntries.ContainsKey(requestCode);
			}
			return hooked;
		}

		internal byte[] ProcessRequestByHook(string mapName, string requestCode, string requestText)
		{
			ProcessRequestCallback callback = null;
			lock (this._hookEntries)
			{
				this._hookEntries.TryGetValue(requestCode, out callback);
			}
			if (callback == null)
			{
				throw new Exception("劫持了不识别的请求: " + requestCode);
			}

			return callback(requestText);
		}

		/// <summary>
		/// Reports this process's start time as text formatted by the current culture.
		/// </summary>
		public byte[] GetStartInfo(string requestText)
		{
			var section = new GetStartInfoResponse();
			section.StartTime = Process.GetCurrentProcess().StartTime.ToString();
			return ResponseSucceed(section, null);
		}

		/// <summary>
		/// Answers with the host's map names joined by commas as a raw text section.
		/// </summary>
		public byte[] GetMapNameList(string requestText)
		{
			return ResponseSucceed(String.Join(",", this.serverHost.GetMapNames()), null);
		}

		/// <summary>
		/// Handler signature shared by both tables: request XML text in, framed response bytes out.
		/// </summary>
		internal delegate byte[] ProcessRequestCallback(string requestText);

		/// <summary>
		/// Native entry imported by ordinal rather than by name.
		/// </summary>
		[DllImport("Cln_Bas70.dll", EntryPoint = "#100")]
		private static extern int GetDogCardNoK9();
	}
}

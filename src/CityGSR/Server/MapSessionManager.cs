/*
 * Keeps the process-wide lists of session groups and map sessions, creates and starts the sessions
 * from configuration, and lends idle sessions to callers. Start fills both collections and numbers
 * sessions from 1. Lock and Free form a pair: Lock marks a matching running session busy and
 * switches its timing from idle to busy, and Free undoes that. The state properties read snapshots
 * made with ToArray.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace City.Server
{
	public static class MapSessionManager
	{
		public static MapSessionGroup[] Groups
		{
			get
			{
				return _groups.ToArray();
			}
		}

		public static MapSession[] AllSessions
		{
			get
			{
				return _sessions.ToArray();
			}
		}

		public static MapSession[] RunningSessions
		{
			get
			{
				System.Collections.Generic.List<MapSession> lst = new System.Collections.Generic.List<MapSession>();
				foreach (MapSession s in _sessions.ToArray())
				{
					if (s.State == MapSessionState.Running)
					{
						lst.Add(s);
					}
				}
				return lst.ToArray();
			}
		}

		public static MapSession[] DeadSessions
		{
			get
			{
				System.Collections.Generic.List<MapSession> lst = new System.Collections.Generic.List<MapSession>();
				foreach (MapSession s in _sessions.ToArray())
				{
					if (s.State == MapSessionState.Stoped)
					{
						lst.Add(s);
					}
				}
				return lst.ToArray();
			}
		}

		public static void Start()
		{
			ServerConfig config = MapServerHost.Instance.GetConfig();

			MapSessionGroup[] gps = MapServerHost.Instance.LoadMapSessionGroups();
			foreach (MapSessionGroup g in gps)
			{
				_groups.Add(g);
			}
			
			int i;
           
            // Fewer than two groups are handled as one ungrouped set, and the first group's name
            // is used to look up cache entries.
            if (_groups.Count < 2)
            {
                // 不分组
                bool hasCache = MapServerHost.Instance.GetCacheEntries(_groups[0].Name).Length > 0;

                int serviceCount = config.Concurrent;
                if (serviceCount < 1)
                {
                    // Without a configured count, this uses half the cores plus one, clamped to
                    // 1..32. For example, 8 cores gives 8 / 2 + 1 = 5, and 64 cores gives 33,
                    // which is cut to 32.
                    serviceCount = Environment.ProcessorCount / 2 + 1;
                    serviceCount = Math.Max(serviceCount, 1);
                    serviceCount = Math.Min(serviceCount, 32);

                    MapServerHost.Tracer.Notice(string.Format("系统 CPU 核心数量: {0}, 自动分配服务数量为: {1}", Environment.ProcessorCount, serviceCount));
                }


                if (hasCache)
                {
                    MapServerHost.Tracer.Notice(string.Format("将启动 {0} 个 GIS 服务和 1 个缓存服务", serviceCount));
                }
                else
                {
                    MapServerHost.Tracer.Notice(string.Format("将启动 {0} 个 GIS 服务", serviceCount));
                }


                // Normal sessions take ids 1..serviceCount, and the cache session, if there is
                // one, takes the next id.
                int id = 1;
                for (i = 0; i < serviceCount; i++)
                {
                    MapSession s = new MapSession();
                    s._id = id++;
                    _sessions.Add(s);
                }

                if (hasCache)
                {
                    MapSession s = new MapSession();
                    s._id = id++;
                    s._type = MapSessionType.Cache;

                    _sessions.Add(s);
                }

                // Sessions start one at a time. Each Wait with -1 blocks without limit until that
                // session reports Running, so a session that never gets there holds up the ones
                // after it.
                foreach (MapSession s in _sessions)
                {
                    s.Start();
                    s.Wait(MapSessionState.Running, -1);
                }

                MapServerHost.Tracer.Notice("所有服务已启动完毕");
            }
            else
            {
                // 帐户分组处理
                int serviceCount = config.Concurrent;
                if (serviceCount < 1) // 未设置服务数量, 自动创建
                {
                    // Cores are divided among the groups and clamped to 1..32. For example, 8
                    // cores and 3 groups give 2 per group; 2 cores and 3 groups give 0, which is
                    // raised to 1.
                    serviceCount = System.Environment.ProcessorCount / _groups.Count;
                    serviceCount = Math.Max(serviceCount, 1);
                    serviceCount = Math.Min(serviceCount, 32);
                }


                int hasCacheGroupCount = 0;
                foreach (MapSessionGroup g in _groups)
                {
                    if (MapServerHost.Instance.GetCacheEntries(g.Name).Length > 0)
                    {
                        hasCacheGroupCount++;
                    }
                }


                if (hasCacheGroupCount > 0)
                {
                    MapServerHost.Tracer.Notice(string.Format("将启动 {0} 组服务, 每组服务数量为 {1} 个, 缓存服务数量为: {2} 个, 共计 {3} 个",
                        _groups.Count, serviceCount, hasCacheGroupCount, _groups.Count * serviceCount + hasCacheGroupCount));
                }
                else
                {
                    MapServerHost.Tracer.Notice(string.Format("将启动 {0} 组服务, 每组服务数量为 {1} 个, 共计 {2} 个",
                       _groups.Count, serviceCount, _groups.Count * serviceCount));
                }


                // 创建会话
                int id = 1;
                // All normal sessions are numbered before any cache session. For example, two
                // groups with two sessions each get ids 1 to 4, and a cache session for the second
                // group alone gets 5.
                foreach (MapSessionGroup g in _groups)
                {
                    for (i = 0; i < serviceCount; i++)
                    {
                        MapSession s = new MapSession();
                        s._id = id++;
                        s._groupId = g.ID;

                        _sessions.Add(s);
                    }
                }

                foreach (MapSessionGroup g in _groups)
                {
                    if (MapServerHost.Instance.GetCacheEntries(g.Name).Length >= 1)
                    {
                        MapSession s = new MapSession();
                        s._id = id++;
                        s._groupId = g.ID;
                        s._type = MapSessionType.Cache;

                        _sessions.Add(s);
                    }
                }

                foreach (MapSessionGroup g in _groups)
                {
                    string name = g.Name;
                    if (string.IsNullOrWhiteSpace(name))
                        name = "未分组";

                    MapServerHost.Tracer.Notice(string.Format("正在启动第 {0} 组服务: '{1}'", g.ID + 1, name));

                    // Only Normal sessions are started here. Cache sessions start after every
                    // group's normal sessions are Running.
                    foreach (MapSession session in g.Sessions.Where(delegate (IMapSession s)
                    {
                        return s.Type == MapSessionType.Normal;
                    }))
                    {
                        session.Start();
                        session.Wait(MapSessionState.Running, -1);
                    }

                    MapServerHost.Tracer.Notice(string.Format("第 {0} 组服务启动完毕", g.ID + 1));
                }

                foreach (MapSession session in _sessions.Where(delegate (MapSession s)
                {
                    return s._type == MapSessionType.Cache;
                }))
                {
                    MapServerHost.Tracer.Notice(string.Format("正在启动第 {0} 组的缓存服务", session.Group.ID + 1, session.Group.Name));

                    session.Start();
                    session.Wait(MapSessionState.Running, -1);

                    MapServerHost.Tracer.Notice(string.Format("第 {0} 组的缓存服务启动完毕", session.Group.ID + 1));
                }

                MapServerHost.Tracer.Notice("所有服务已启动完毕");
            }
		}

        private static Timer _timerForDelay;

        /// <summary>
        /// Runs Start once on a thread-pool thread after the delay. The period Timeout.Infinite
        /// prevents repeats, and the static field keeps the timer referenced so it is not collected
        /// before it fires. Calling this again replaces the stored timer.
        /// </summary>
        public static void DelayStart(int millisecondsDelay)
        {
            _timerForDelay = new Timer(
                (state) =>
                {
                    Start();
                });

            _timerForDelay.Change(millisecondsDelay, Timeout.Infinite);
        }

		public static void Stop()
		{
			MapSession[] ss = _sessions.ToArray();
			// All is used only to visit every session; the delegate returns true so the walk never
			// stops early.
			ss.All(delegate(MapSession s) { s.Stop(); return true; });
		}

		public static void Kill()
		{
			MapSession[] ss = _sessions.ToArray();
			ss.All(delegate(MapSession s) { s.Kill(); return true; });
		}

		/// <summary>
		/// Polls every 10 ms and returns true once every session is Stoped. It returns false once
		/// more than millisecondsTimeout ms have elapsed with a session still active, so a negative
		/// timeout gives up after the first check.
		/// </summary>
		public static bool WaitForExit(int millisecondsTimeout)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (true)
			{
				// 遍历会话列表, 只要存在未停止的线程, 就继续等待
				bool anyRunning = false;
				foreach (MapSession s in _sessions.ToArray())
				{
					if (s._state != MapSessionState.Stoped)
					{
						anyRunning = true;
						break;
					}
				}

				if (anyRunning == false)
					return true;

				if (watch.ElapsedMilliseconds > millisecondsTimeout)
					return false;

				System.Threading.Thread.Sleep(10);
			}
		}

		// 探测工作线程的连接是否丢失
		public static void TestAlive()
		{
			foreach (MapSession s in _sessions.ToArray())
			{
				// Only Running sessions are probed. A failure is logged with the session id, and
				// the loop goes on to the next session.
				if (s._state == MapSessionState.Running)
				{
					try
					{
						s.TestAlive();
					}
					catch (Exception ex)
					{
						MapServerHost.Tracer.Warn(string.Format("线程 {0} 连接丢失, 错误信息: {1}", s._id, ex.Message));
					}
				}
			}
		}

		public static MapSessionGroup GetMapGroup(int groupId)
		{
			MapSessionGroup group = _groups.ToArray().FirstOrDefault(
				delegate(MapSessionGroup g)
				{
					return g.ID == groupId;
				});

			return group;
		}

		public static MapSessionGroup FindGroupByMapName(string mapName)
		{
			// A blank or null name returns null without scanning; otherwise the first group that
			// contains the name wins.
			if (string.IsNullOrWhiteSpace(mapName))
				return null;

			return _groups.FirstOrDefault(delegate(MapSessionGroup g)
			{
				return g.ContainsMapName(mapName);
			});
		}

		/// <summary>
		/// Returns null when no group holds the map or when that group has no cache session.
		/// </summary>
		public static MapSession FindCacheSessionByMapName(string mapName)
		{
			MapSessionGroup group = FindGroupByMapName(mapName);
			if (group == null)
				return null;

			MapSession session = _sessions.FirstOrDefault(delegate(MapSession s)
			{
				return s._type == MapSessionType.Cache &&
					s._groupId == group.ID;
			});

			return session;
		}

		public static MapSession Get(int sessionId)
		{
			lock (_sessions.SyncRoot)
			{
				return _sessions.FirstOrDefault(delegate(MapSession s)
				{
					return s._id == sessionId;
				});
			}
		}

		/// <summary>
		/// Claims an idle running session of the given group and type. A timeout of 0 makes one
		/// pass and returns null if nothing is free. Any negative value becomes -1 and waits
		/// without limit. A positive value keeps spinning until the time has passed and the next
		/// spin would yield. Every non-null result must be returned through Free, or that session
		/// stays busy.
		/// </summary>
		public static MapSession Lock(int millisecondsTimeout, int groupId, MapSessionType type)
		{
			if (millisecondsTimeout < 0)
				millisecondsTimeout = -1;

			Stopwatch watch = null;
			if (millisecondsTimeout > 0)
				watch = Stopwatch.StartNew();

			SpinWait spinWait = new SpinWait();
			do
			{
				MapSession session = null;
				MapSession[] sessions = _sessions.ToArray();
				// Picking and marking the session happen inside the same lock, so two concurrent
				// Lock calls cannot claim the same session.
				lock (_sessions.SyncRoot)
				foreach (MapSession s in sessions)
				{
					if (s._groupId == groupId &&
                        s._type == type && // 一定不能在帐户分组下, 调用未指定类型的渲染服务
						s._state == MapSessionState.Running &&
						s._isBusy == false)
					{
						session = s;
						session._isBusy = true;

						break;
					}
				}

				if (session != null)
				{
					// Stops the idle timer and restarts the busy timer from zero, so _busyWatch
					// measures only the current use.
					lock (session._freeWatch)
					{
						session._freeWatch.Stop();
					}

					lock (session._busyWatch)
					{
						session._busyWatch.Reset();
						session._busyWatch.Start();
					}

					return session;
				}

				if (millisecondsTimeout == 0)
					return null;

				spinWait.SpinOnce();
			}
			while (
				millisecondsTimeout == -1 ||
				!(spinWait.NextSpinWillYield && millisecondsTimeout <= watch.ElapsedMilliseconds));

			return null;
		}

		/// <summary>
		/// Reverses Lock: it freezes the busy time and restarts idle timing from zero. _isBusy is
		/// cleared last, so a Lock that picks this session up again finds the timers already
		/// updated.
		/// </summary>
		public static void Free(MapSession session)
		{
			lock (session._busyWatch)
			{
				session._busyWatch.Stop();
			}

			lock (session._freeWatch)
			{
				session._freeWatch.Reset();
				session._freeWatch.Start();
			}

			session._isBusy = false;
		}

		static SynchronizedCollection<MapSession> _sessions = new SynchronizedCollection<MapSession>();
		static SynchronizedCollection<MapSessionGroup> _groups = new SynchronizedCollection<MapSessionGroup>();
	}
}

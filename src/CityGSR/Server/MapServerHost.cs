/*
 * Runs the map service's lifecycle and answers remote queries about its configuration, sessions
 * and watchers. Start arms a one-shot timer that, after 30 seconds or at once, runs the startup
 * chain asynchronously: dispatcher, TCP listener on the configured port, session manager, cache
 * updater, then the self-rearming alive-probe and auto-restart timers. Stop and StopImmediately
 * set the pending-exit flag first, then tear these down, so running timer callbacks stop
 * rescheduling themselves. Configuration reads lock the shared ServerConfig object, and session,
 * group and watcher calls forward to MapSessionManager and TraceWatcherManager.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Collections.Concurrent;

namespace City.Server
{
    /// <summary>
    /// 地图服务设备
    /// </summary>
    public class MapServerHost : MarshalByRefObject, IMapServerHost
    {
        /// <summary>
        /// Loaded once per host; this same object is the lock taken by every configuration read
        /// below.
        /// </summary>
        private ServerConfig _config = ServerConfig.Load(null);

        /// <summary>
        /// Publishes the newest host as the static Instance, which the startup delegate uses to
        /// reach the configuration.
        /// </summary>
        public MapServerHost()
        {
            Instance = this;
        }

        ~MapServerHost()
        {
            Instance = null;
        }

        public static MapServerHost Instance;

        #region IServerHost 成员
        public void Start(bool noDelay)
        {
            // Each call replaces the delayed-start timer; _isStarted makes a second firing return
            // early until Stop, StopImmediately or ReportFatal clears it.
            _timerDelayStart = new Timer(state =>
            {
                if (_isStarted)
                    return;

                _isStarted = true;

                // Cleared here so the probe and restart timers started below keep rearming
                // themselves.
                _pendingExit = false;

                Action action = () =>
                    {
                        var config = Instance.GetConfig();

                        // 启动分态线程
                        MapDispatcher.Start();

                        // 启动服务
                        MapTcp.Start(config.Port);

                        // 启动服务会话
                        MapSessionManager.Start();

                        // 启动缓存更新器
                        CacheSessionUpdater.Start();

                        // 启动探测存活计时器
                        StartTestAlive();

                        // 启动自动重启计时器
                        StartAutoRestart();
                    };

                // BeginInvoke runs the startup chain asynchronously, so the timer callback returns
                // at once; no completion callback is passed, so exceptions from the chain are not
                // seen here.
                action.BeginInvoke(null, null);
            });

            // The period is Infinite, so the timer fires once: at 0 ms with noDelay, otherwise
            // after 30 * 1000 = 30000 ms.
            if (noDelay)
                _timerDelayStart.Change(0, Timeout.Infinite);
            else
                _timerDelayStart.Change(30 * 1000, Timeout.Infinite);
        }

        /// <summary>
        /// Brings a pending delayed start forward; Start must run first, because _timerDelayStart
        /// is created there.
        /// </summary>
        public void StartImmediately()
        {
            _timerDelayStart.Change(0, Timeout.Infinite);
        }

        public void Stop()
        {
            // Set before the timers are stopped, so a callback already running does not rearm its
            // timer.
            _pendingExit = true;

            StopTestAlive();

            StopAutoRestart();

            CacheSessionUpdater.Stop();

            // Asks sessions to end gracefully; WaitForExit can then wait for them.
            MapSessionManager.Stop();

            // Clearing this lets a later delayed start run the startup chain again.
            _isStarted = false;
        }

        public bool WaitForExit(int millisecondsTimeout)
        {
            return MapSessionManager.WaitForExit(millisecondsTimeout);
        }

        /// <summary>
        /// Same order as Stop, but sessions are ended with Kill instead of a graceful stop.
        /// </summary>
        public void StopImmediately()
        {
            _pendingExit = true;

            StopTestAlive();

            StopAutoRestart();

            CacheSessionUpdater.Stop();

            MapSessionManager.Kill();

            _isStarted = false;
        }

        /// <summary>
        /// True when any domain has an empty DataSource or one containing "MapGISLocal" in any
        /// letter case; returns false only when every domain names another source.
        /// </summary>
        public bool HasMapGISLocal
        {
            get
            {
                lock (_config)
                {
                    foreach (DomainConfig config in this._config.DomainConfigs)
                    {
                        if (string.IsNullOrEmpty(config.DataSource) ||
                            config.DataSource.IndexOf("MapGISLocal", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Number of requests still waiting in the dispatcher queue.
        /// </summary>
        public int BlockingRequestCount
        {
            get
            {
                return MapDispatcher.QueueLength;
            }
        }

        public static SessionTracer Tracer
        {
            get
            {
                return _tracer;
            }
        }

        public static bool WriteLog
        {
            get
            {
                return TraceManager.Enabled;
            }
            set
            {
                TraceManager.Enabled = value;
            }
        }

        public bool IsLogDelivering
        {
            get
            {
                return LogManager.IsDelivering;
            }
        }

        public string LastRequestText
        {
            get
            {
                return MapDispatcher.LastRequestText;
            }
        }

        /// <summary>
        /// Performs no work and returns at once.
        /// </summary>
        public void TestAlive()
        {
        }
        #endregion

        #region 进程存活探测

        private Timer _timerTestAlive;
        private Timer _timerRestart;
        private Timer _timerDelayStart;
        private Timer _timerReportFatal;
        /// <summary>
        /// Date of the last 6:30 restart of all sessions, so that restart happens at most once per
        /// day.
        /// </summary>
        private DateTime _restartAllDate;
        /// <summary>
        /// When true, timer callbacks stop rescheduling and ReportFatal does nothing.
        /// </summary>
        private bool _pendingExit;
        private bool _isStarted;

        /// <summary>
        /// Creates the probe timer only once. It is one-shot and is rearmed 5 seconds after each
        /// probe finishes, so probes never overlap.
        /// </summary>
        public void StartTestAlive()
        {
            if (_timerTestAlive != null)
                return;

            _timerTestAlive = new Timer(state =>
            {
                // 探测会话存活
                MapSessionManager.TestAlive();

                // 探测监视进程存活
                TraceWatcherManager.TestAlive();

                // Taking the lock also held by StopTestAlive keeps this from touching a timer that
                // was just disposed and nulled there.
                lock (this)
                    if (!_pendingExit && _timerTestAlive != null)
                        _timerTestAlive.Change(5000, Timeout.Infinite);
            });

            _timerTestAlive.Change(5000, Timeout.Infinite);
        }

        /// <summary>
        /// Nulling the field lets a later StartTestAlive create a new timer.
        /// </summary>
        public void StopTestAlive()
        {
            lock (this)
                if (_timerTestAlive != null)
                {
                    _timerTestAlive.Change(Timeout.Infinite, Timeout.Infinite);
                    _timerTestAlive.Dispose();
                    _timerTestAlive = null;
                }
        }

        #endregion

        #region 自动重启计时器
        /// <summary>
        /// 自动重启计时器
        /// </summary>
        /// <remarks>
        /// 用于检测到进程异常时自动重启进程
        /// 每天早 6：30 开始重启所有地图服务进程
        /// 其它时间如遇进程忙超过 30 分钟或经常抛出异常，重启有问题的地图服务进程
        /// 已经死掉的进程也自动重启
        /// </remarks>
        public void StartAutoRestart()
        {
            // A second call while the timer exists does nothing.
            if (_timerRestart != null)
                return;

            _timerRestart = new Timer(state =>
            {
                DateTime now = DateTime.Now;

                List<MapSession> sessions = new List<MapSession>();

                // Only a tick within 6:30 local time restarts all sessions, and only the first
                // such tick of the day, because _restartAllDate records that day.
                if (now.Hour == 6 && now.Minute == 30 && _restartAllDate != now.Date)
                {
                    _restartAllDate = now.Date;
                    // 重启所有进程
                    sessions.AddRange(MapSessionManager.AllSessions);
                }
                else
                {
                    // 验证运行中的进程
                    foreach (MapSession session in MapSessionManager.RunningSessions)
                    {
                        bool restart = false;

                        // A session busy for more than 1,800,000 ms (30 minutes) is marked; the
                        // stopwatch is read under its own lock.
                        if (session._isBusy)
                            lock (session._busyWatch)
                                if (session._busyWatch.IsRunning &&
                                    session._busyWatch.ElapsedMilliseconds > 1800000)
                                    restart = true;

                        // More than 3 exceptions in a row or more than 10 in total also mark it;
                        // e.g. 4 consecutive exceptions are enough even though the total is only
                        // 4.
                        if (!restart && session._unceasingExceptionCount > 3)
                            restart = true;

                        if (!restart && session._totalExceptionTimes > 10)
                            restart = true;

                        if (restart)
                            sessions.Add(session);
                    }
                }

                // 重新启动死掉的进程
                sessions.AddRange(MapSessionManager.DeadSessions);

                // With nothing to restart the next check comes after 10 seconds; after a restart
                // it comes after 30 seconds.
                if (sessions.Count < 1)
                {
                    lock (this)
                        if (!_pendingExit && _timerRestart != null)
                            _timerRestart.Change(10 * 1000, Timeout.Infinite);   // 稍后重试
                    return;
                }

                // 重启会话
                RestartSessions(sessions.ToArray(), millisecondsWaitForExit: 30 * 1000, millisecondsWaitForStart: -1);

                // The restart above waited up to 30 seconds for sessions to exit and, with -1,
                // without a limit for them to start, so the next tick is scheduled only after it
                // returns.
                lock (this)
                    if (!_pendingExit && _timerRestart != null)
                        _timerRestart.Change(30 * 1000, Timeout.Infinite);
            });

            // The first check comes 30 seconds after the timer is created.
            if (!_pendingExit && _timerRestart != null)
                _timerRestart.Change(30 * 1000, Timeout.Infinite);
        }

        public void StopAutoRestart()
        {
            lock (this)
                if (_timerRestart != null)
                {
                    _timerRestart.Change(Timeout.Infinite, Timeout.Infinite);
                    _timerRestart.Dispose();
                    _timerRestart = null;
                }
        }
        #endregion

        /// <summary>
        /// Cast makes each element a MapSession; any other IMapSession implementation throws
        /// InvalidCastException.
        /// </summary>
        public void RestartSessions(IMapSession[] sessions, int millisecondsWaitForExit, int millisecondsWaitForStart)
        {
            MapSession.Restart(
                sessions.Cast<MapSession>().ToArray(),
                millisecondsWaitForExit,
                millisecondsWaitForStart);
        }

        /// <summary>
        /// Returns the shared configuration object that the methods here lock on.
        /// </summary>
        public ServerConfig GetConfig()
        {
            return _config;
        }

        /// <summary>
        /// Returns the first domain whose name matches ignoring case; an unknown name throws
        /// IndexOutOfRangeException.
        /// </summary>
        public DomainConfig GetServiceConfig(string name)
        {
            lock (_config)
                foreach (DomainConfig c in _config.DomainConfigs)
                    if (string.Compare(name,c.Name, true)==0)
                        return c;

            throw new IndexOutOfRangeException(string.Format("地图服务“{0}”不存在", name));
        }

        /// <summary>
        /// With Groups set, IDs count up from 0 in order: ungrouped domains first under the name
        /// "", then each comma-separated name that has domains, matched ignoring case. E.g. Groups
        /// "A,B" with d1 ungrouped, d2 in "A", d3 in "b" gives 0 "" [d1], 1 "A" [d2], 2 "B" [d3].
        /// Without Groups, all domains form group 0 with a null name.
        /// </summary>
        public MapSessionGroup[] LoadMapSessionGroups()
        {
            var list = new List<MapSessionGroup>();
            int groupID;

            lock (_config)
            {
                if (!string.IsNullOrWhiteSpace(_config.Groups))
                { 
                    // 根据分组配置加载

                    groupID = 0;

                    var names = _config.DomainConfigs
                        .Where(c => string.IsNullOrWhiteSpace(c.Group))
                        .Select(c => c.Name)
                        .ToArray();

                    if (names.Length > 0)
                    {
                        list.Add(new MapSessionGroup(groupID++, "", names));
                    }

                    foreach (var groupName in _config.Groups.Split(
                        new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        names = _config.DomainConfigs
                            .Where(c => string.Compare(c.Group, groupName, true) == 0)
                            .Select(c => c.Name)
                            .ToArray();

                        if (names.Length < 1)
                            continue;

                        list.Add(new MapSessionGroup(groupID++, groupName, names));
                    }
                }
                else
                {
                    // 只有一个分组时的情况
                    var group = new MapSessionGroup
                        (
                            0,
                            null,
                            _config.DomainConfigs.Select(c => c.Name).ToArray()
                        );

                    list.Add(group);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// A null groupName takes domains of every group; only domains that are enabled and have
        /// caching on produce entries.
        /// </summary>
        public MapCacheEntry[] GetCacheEntries(string groupName)
        {
            var list = new List<MapCacheEntry>();

            lock (_config)
                foreach (var c in _config.DomainConfigs)
                {
                    if (groupName == null || string.Compare(c.Group, groupName, true) == 0)
                    {
                        if (!c.Disabled && c.EnableCache)
                            list.Add(new MapCacheEntry(
                                c.Name,
                                c.Huanyuan,
                                c.HighQuality,
                                c.CacheUpdateFrequency));
                    }
                }

            return list.ToArray();
        }


        public void RegisterCacheRequestCode(string[] requestCodes)
        {
            MapDispatcher.RegisterCacheRequestCode(requestCodes);
        }

        /// <summary>
        /// An unknown ID throws; a found session is linked back to this host before it is returned.
        /// </summary>
        public IMapSession AllocSession(int sessionId)
        {
            var session = MapSessionManager.Get(sessionId);
            if (session == null)
                throw new Exception("没有找到指定 ID 的线程");

            session._serverHost = this;

            return session;
        }

        public IMapSession[] GetAllSessions()
        {
            return MapSessionManager.AllSessions;
        }

        public IMapSessionGroup[] GetGroups()
        {
            return MapSessionManager.Groups;
        }

        /// <summary>
        /// Concatenates the map names of all groups in group order.
        /// </summary>
        public string[] GetMapNames()
        {
            var list = new List<string>();

            foreach (var group in MapSessionManager.Groups)
                list.AddRange(group.MapNames);

            return list.ToArray();
        }

        /// <summary>
        /// Gives the new watcher the next ID and a link to this host; it receives trace output only
        /// after AddWatcher.
        /// </summary>
        public ITraceWatcher AllocWatcher()
        {
            var watcher = TraceWatcherManager.Alloc();
            watcher.serverHost = this;
            return watcher;
        }

        /// <summary>
        /// Accepts only TraceWatcher instances; another ITraceWatcher implementation throws
        /// InvalidCastException.
        /// </summary>
        public void AddWatcher(ITraceWatcher watcher)
        {
            TraceWatcherManager.Add((TraceWatcher)watcher);
        }

        public void RemoveWatcher(ITraceWatcher watcher)
        {
            TraceWatcherManager.Remove((TraceWatcher)watcher);
        }

        /// <summary>
        /// Ignored during an exit. Kills the sessions, then starts again after 60 seconds with no
        /// delay; the one-argument Timer constructor passes the timer itself as state, so the
        /// callback disposes it first.
        /// </summary>
        public void ReportFatal()
        {
            if (_pendingExit)
                return;

            _tracer.Warn("服务启动失败, 1 分钟后尝试再次启动");
            StopImmediately();

            _timerReportFatal = new Timer(state => { ((Timer)state).Dispose(); Start(true); });
            _timerReportFatal.Change(60 * 1000, Timeout.Infinite);
        }

        /// <summary>
        /// A null lease keeps the remoted host alive for as long as the process runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;    // 端连接在线
        }

        public static SessionTracer _tracer = new SessionTracer(0);
    }
}

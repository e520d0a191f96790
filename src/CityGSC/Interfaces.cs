/*
 * Declares the contracts that the server host and its worker processes share. A worker asks the
 * host for a session by ID and reports its state and status through it. Its tracer logs at one
 * level per message, and its diagnostics come back as a copied snapshot. The host also groups
 * sessions by map names and hands out cache entries per group name. Watchers receive trace items
 * and liveness tests through the events of the render assigned to them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace City.Server
{
    /// <summary>
    /// Session lifecycle; the worker sets Starting before loading and Stoped when the host refuses
    /// it or startup is cancelled.
    /// </summary>
    public enum MapSessionState
    {
        Starting,
        Running,
        Stoping,
        Stoped
    }

    /// <summary>
    /// A Cache session runs the cache loop over its group's cache entries instead of the normal
    /// request loop.
    /// </summary>
    public enum MapSessionType
    {
        Normal,
        Cache,
        Risk
    }

    /// <summary>
    /// Serializable, so a snapshot can be copied by value through serialization rather than
    /// referenced.
    /// </summary>
    [Serializable]
    public struct MapSessionDiag
    {
        public int ID;
        public int PID;
        public string Group;

        public MapSessionType Type;
        public MapSessionState State;

        public bool IsBusy;

        public string Description;

        public TimeSpan BusyTime;
        public TimeSpan FreeTime;
        public TimeSpan CpuTime;

        public int RequestTimes;
        public int ExceptionTimes;

        public long Workingset;
    }

    /// <summary>
    /// Each level occupies its own bit, so levels combine into a mask, e.g. Error | Warn = 0x0C;
    /// Undefined is zero and carries no bit.
    /// </summary>
    [Flags]
    public enum TraceType : byte
    {
        /// <summary>
        /// 未定义
        /// </summary>
        Undefined = 0x00,
        /// <summary>
        /// 关闭
        /// </summary>
        Off = 0x01,
        /// <summary>
        /// 致命错误
        /// </summary>
        Fatal = 0x02,
        /// <summary>
        /// 错误
        /// </summary>
        Error = 0x04,
        /// <summary>
        /// 警告
        /// </summary>
        Warn = 0x08,
        /// <summary>
        /// 注意
        /// </summary>
        Notice = 0x10,
        /// <summary>
        /// 通知
        /// </summary>
        Info = 0x20,
        /// <summary>
        /// 调试
        /// </summary>
        Debug = 0x40,
        /// <summary>
        /// 异常(详细)
        /// </summary>
        Verbose = 0x80
    }

    public interface ISessionTracer
    {
        void Debug(string msg);

        void Error(string msg);

        void Fatal(string msg);

        void Info(string msg);

        /// <summary>
        /// The overload with a DateTime carries an explicit timestamp; the shorter overload takes
        /// only level and text.
        /// </summary>
        void Trace(TraceType level, DateTime time, string msg);

        void Trace(TraceType level, string msg);

        void Verbose(string msg);

        void Warn(string msg);

        void Notice(string msg);
    }


    /// <summary>
    /// The worker writes ProcessID right after allocation and reads ContinueRunning at each startup
    /// checkpoint to detect cancellation.
    /// </summary>
    public interface IMapSession
    {
        int ID { get; }

        IMapSessionGroup Group { get; }
        IMapServerHost ServerHost { get;}

        ISessionTracer Tracer { get; }

        MapSessionState State { get; set; }
        MapSessionType Type { get; }


        MapSessionDiag Diag { get;}

        bool ContinueRunning { get; }

        string Status { get; set; }

        /// <summary>
        /// ProcessID and Processor are set-only, so they can be written through this contract but
        /// never read back from it.
        /// </summary>
        int ProcessID { set; }
        MapProcessor Processor { set; }

        void Start();

        void Stop();

        void Kill();

        bool Wait(MapSessionState newState, int millisecondsTimeout);

        /// <summary>
        /// The worker's watchdogs call this as Restart(0, 0, 60000) when startup takes too long.
        /// </summary>
        bool Restart(int millisecondsWaitForExit, int millisecondsWaitForStart, int millisecondsDelay);

        /// <summary>
        /// The worker's watchdogs call this about once per second while the dongle check or data
        /// loading is still in progress.
        /// </summary>
        void KeepAlive();
    }

    public interface IMapSessionGroup
    {
        int ID { get; }
        string Name { get; }

        string[] MapNames { get; }

        IMapSession[] Sessions { get; }

        int QueueLength { get; }

        bool ContainsMapName(string mapName);

    }

    /// <summary>
    /// The worker calls TestAlive right after obtaining a proxy, allocates its session with the
    /// command-line session ID, and fetches cache entries by group name.
    /// </summary>
    public interface IMapServerHost
    {
        void Start(bool noDelay); //启动服务器
        void StartImmediately(); //立即启动服务器

        void Stop(); //关闭服务器
        void StopImmediately(); //立即关闭服务器

        bool WaitForExit(int millisecondsTimeout);
                                 

        IMapSession AllocSession(int sessionId);
        IMapSession[] GetAllSessions();

        void RestartSessions(IMapSession[] sessions, int millisecondsWaitForExit, int millisecondsWaitForStart);

        IMapSessionGroup[] GetGroups();

        /// <summary>
        /// Keyed by group name; a cache worker passes its own session's group name.
        /// </summary>
        MapCacheEntry[] GetCacheEntries(string groupName);

        void RegisterCacheRequestCode(string[] requestCodes);

        string[] GetMapNames();


        int BlockingRequestCount { get; }

        string LastRequestText { get; }

        bool HasMapGISLocal { get; }

        ITraceWatcher AllocWatcher();

        void AddWatcher(ITraceWatcher watcher);

        void RemoveWatcher(ITraceWatcher watcher);

        void TestAlive();

        void ReportFatal();

        bool IsLogDelivering { get; }

        ServerConfig GetConfig();

        DomainConfig GetServiceConfig(string name);
    }

    /// <summary>
    /// Subscribers receive TraceItem objects as they are produced, plus liveness test
    /// notifications.
    /// </summary>
    public interface ITraceRender
    {
        event Action<object> TestAliveHandler;

        event Action<TraceItem> TraceHandler;
    }

    /// <summary>
    /// A watcher receives its render through the setter and is bound to a process ID the same way.
    /// </summary>
    public interface ITraceWatcher
    {
        IMapServerHost ServerHost { get; }
        ITraceRender Render { set; }

        int ID { get; }

        int ProcessID { set; }
    }
}

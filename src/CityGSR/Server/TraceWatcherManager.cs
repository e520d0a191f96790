/*
 * Passes trace output to remote watchers. The static constructor subscribes Trace to
 * TraceManager's handler, so each trace item goes to every registered watcher's render, and errors
 * from a watcher are ignored. Alloc only numbers a new watcher, and Add registers it. TestAlive,
 * which the host calls every 5 seconds, drops any watcher whose render throws and logs a warning.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace City.Server
{
    public static class TraceWatcherManager
    {
        static TraceWatcherManager()
        {
            TraceManager.TraceHandler += traceItem => TraceWatcherManager.Trace(traceItem);
        }

        private static ConcurrentDictionary<TraceWatcher, TraceWatcher> _watchers
            = new ConcurrentDictionary<TraceWatcher, TraceWatcher>();

        /// <summary>
        /// Incremented atomically, so watcher IDs start at 1 and are unique.
        /// </summary>
        private static int _watcherID = 0;

        public static TraceWatcher[] Watchers
        {
            get
            {
                // A snapshot, so loops over it stay valid while watchers are added or removed.
                return _watchers.Values.ToArray();
            }
        }

        public static TraceWatcher Alloc()
        {
            return new TraceWatcher
            {
                id = Interlocked.Increment(ref _watcherID)
            };
        }

        public static bool Add(TraceWatcher watcher)
        {
            return _watchers.TryAdd(watcher, watcher);
        }

        public static bool Remove(TraceWatcher watcher)
        {
            // Returns false if the watcher was not registered.
            return _watchers.TryRemove(watcher, out watcher);
        }

        public static void Trace(TraceItem traceItem)
        {
            foreach (var watcher in Watchers)
                try
                {
                    watcher.render.Trace(traceItem);
                }
                catch { }    // 监视客户端可以断开，也可异常
        }

        public static void TestAlive()
        {
            foreach (var watcher in Watchers)
                try
                {
                    watcher.render.TestAlive();
                }
                catch (Exception ex)
                {
                    TraceWatcherManager.Remove(watcher);
                    MapServerHost.Tracer.Warn(string.Format("监视进程连接丢失, 错误信息: {0}", ex.Message));
                }
        }
    }
}

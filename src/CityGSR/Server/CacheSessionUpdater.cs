/*
 * Runs a self-rescheduling timer that decides, at each tick, which map cache entries are due by
 * comparing the current time of day with each entry's frequency, then asks the cache session for
 * that map to refresh them. Start arms the first tick 60 seconds out. Each tick re-arms the timer
 * itself: after 10 seconds when nothing was due, after 60 seconds once a refresh pass has run.
 * Stop only raises a flag that stops the re-arming, so the loop ends at the next tick rather than
 * at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace City.Server
{
    public static class CacheSessionUpdater
    {
        /// <summary>
        /// Created with infinite due time and period, so it stays idle until Start; every change is
        /// one-shot, and only UpdateCache re-arms it afterwards.
        /// </summary>
        private static Timer _timerUpdateCache = new Timer(new TimerCallback(UpdateCache), null, Timeout.Infinite, Timeout.Infinite);
        /// <summary>
        /// Stop does not cancel a pending tick; that tick still runs and then skips re-arming
        /// because of this flag.
        /// </summary>
        private static bool _pendingStop = false;

        public static void Start()
        {
            _pendingStop = false;
            _timerUpdateCache.Change(60000, Timeout.Infinite);
        }

        public static void Stop()
        {
            _pendingStop = true;
        }

        private static void UpdateCache(object state)
        {
            // Captured once so every frequency check and every LastUpdate written in this tick use
            // the same instant.
            DateTime now = DateTime.Now;
            TimeSpan timeOfDay = now.TimeOfDay;

            var entriestobeUpdate = new List<MapCacheEntry>();

            foreach (var group in MapSessionManager.Groups)
                foreach (var entry in MapServerHost.Instance.GetCacheEntries(group.Name))
                {
                    // A `continue` inside a case moves on to the next entry of the inner loop and
                    // skips adding it. For example, at 14:00 an Hourly entry is added, while at
                    // 14:05 it is skipped.
                    switch (entry.Frequency)
                    {
                        case CacheUpdateFrequency.Disable:
                            break;
                        case CacheUpdateFrequency.Daily:
                            // 在中午12:30刷新
                            if (timeOfDay.Hours == 12 && timeOfDay.Minutes == 30) entriestobeUpdate.Add(entry);
                            // 在下午18:30刷新
                            if (timeOfDay.Hours == 18 && timeOfDay.Minutes == 30) entriestobeUpdate.Add(entry);
                            break;

                        case CacheUpdateFrequency.Hourly:
                            // 每天6点开始 - 在小时点刷新
                            if (timeOfDay.Hours < 6) continue;
                            if (timeOfDay.Minutes != 0) continue;

                            entriestobeUpdate.Add(entry);
                            break;

                        case CacheUpdateFrequency.QuarterHour:
                            // 每天6点开始 - 在小时0、15、30、45分刷新
                            if (timeOfDay.TotalHours < 6) continue;
                            if (timeOfDay.Minutes == 0) entriestobeUpdate.Add(entry);
                            if (timeOfDay.Minutes == 15) entriestobeUpdate.Add(entry);
                            if (timeOfDay.Minutes == 30) entriestobeUpdate.Add(entry);
                            if (timeOfDay.Minutes == 45) entriestobeUpdate.Add(entry);
                            break;
                    }
                }

            // When nothing is due, polling every 10 seconds keeps a due minute such as 12:30 from
            // being stepped over.
            if (entriestobeUpdate.Count < 1)
            {
                // 判断是否终止
                if (_pendingStop) return;

                // 重复定时器
                _timerUpdateCache.Change(10000, Timeout.Infinite);
                return;
            }

            // The finally re-arms after 60 seconds, so the next check falls after the minute just
            // matched, and that slot is not refreshed twice.
            try
            {
                foreach (var entry in entriestobeUpdate)
                {
                    // If no session is found, the call below throws inside the inner try. That one
                    // entry is logged and the remaining entries still run.
                    var session = MapSessionManager.FindCacheSessionByMapName(entry.MapName);

                    try
                    {
                        // LastUpdate is set only when the processor reports success, and it is
                        // given the tick's start time rather than the finish time.
                        if (session._processor.UpdateCache(entry))
                            entry.LastUpdate = now;
                    }
                    catch (Exception ex)
                    {
                        MapServerHost.Tracer.Error(string.Format("刷新缓存时发生异常: {0}", ex.Message));
                        MapServerHost.Tracer.Debug(ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                MapServerHost.Tracer.Error(string.Format("刷新缓存时发生异常: {0}", ex.Message));
                MapServerHost.Tracer.Debug(ex.StackTrace);
            }
            finally
            {
                // 判断是否需要重复定时器
                if (!_pendingStop) _timerUpdateCache.Change(60000, Timeout.Infinite);
            }
        }
    }
}

/*
 * Collects trace items from any thread into one blocking queue and drains it on a single
 * background consumer. The consumer writes each item to a daily log file, the TraceHandler event
 * and the console, and each output has its own level threshold. Start launches the consumer. Stop
 * closes the queue and waits for it to drain, after which the consumer disposes the queue and
 * EnqueueTrace silently drops items.
 */
using System.Collections.Concurrent;
using System.IO;

namespace City.Server
{
    public static class TraceManager
    {
        /// <summary>
        /// Puts the log folder under the application base directory and sets the default
        /// thresholds. A failure to create the folder is ignored here, and later file writes then
        /// fail and are swallowed.
        /// </summary>
        static TraceManager()
        {
            logFolder = System.AppDomain.CurrentDomain.BaseDirectory;
            logFolder = Path.Combine(logFolder, "CityGSR_Log");

            EventLevelFlag = TraceType.Debug;
            FileLevelFlag = TraceType.Verbose;
            ConsoleLevelFlag = TraceType.Undefined;

            try
            {
                // 创建所有层级的目录
                Directory.CreateDirectory(logFolder);
            }
            catch
            {

            }
        }

        public static void Start()
        {
            System.Action<object> dequeueAction = new System.Action<object>(ProcessQueue);
            // BeginInvoke runs ProcessQueue on a thread-pool thread. The result handle is kept so
            // that Stop can wait on it.
            dequeueAsyncResult = dequeueAction.BeginInvoke(null, null, null);
        }

        public static void Stop()
        {
            // CompleteAdding lets the consumer finish the items already queued and then leave its
            // loop. Waiting on the handle means Stop returns only after that.
            traceQueue.CompleteAdding();
            dequeueAsyncResult.AsyncWaitHandle.WaitOne();
        }

        public static event System.Action<TraceItem> TraceHandler;

        public static string LogFolder
        {
            get
            {
                return logFolder;
            }
        }

        public static string GetLevelName(TraceType level)
        {
            switch (level)
            {
                case TraceType.Fatal:
                    return "失败";
                case TraceType.Error:
                    return "错误";
                case TraceType.Warn:
                    return "警告";
                case TraceType.Notice:
                    return "注意";
                case TraceType.Info:
                    return "信息";
                case TraceType.Debug:
                    return "调试";
                case TraceType.Verbose:
                    return "细节";
            }

            return "未知";
        }

        public static string GetSessionName(int sessionId)
        {
            if (sessionId < 1)
                return "调度";

            // Pads the id to two digits: 7 becomes "07", and 123 stays "123". Ids below 1 get a
            // fixed label instead.
            return string.Format("{0:D2}", sessionId);
        }

        public static void EnqueueTrace(TraceItem item)
        {
            if (!Enabled)
                return;

            // The field is read once into a local because the consumer sets it to null after
            // disposing the queue.
            BlockingCollection<TraceItem> qu = traceQueue;
            if (qu == null)
                return;

            try
            {
                if (qu.IsAddingCompleted)
                    return;

                // Add throws InvalidOperationException if Stop completes adding between the check
                // above and this call. That exception is swallowed, so the late item is simply
                // dropped.
                qu.Add(item);
            }
            catch (System.InvalidOperationException)
            {
                // Stop 已在另一线程中结束 (或释放) 队列
            }
        }

        public static void WriteLogFile(TraceItem item)
        {
            try
            {
                lock (fileLock)
                {
                    // Uses one file per calendar day, named yyyy-MM-dd.log. When the date changes,
                    // the old writer is flushed and closed, and the new file is opened for
                    // appending.
                    string fileName = Path.Combine(logFolder, System.DateTime.Now.ToString("yyyy-MM-dd") + ".log");

                    if (logFileWriter == null || fileName != logFileName)
                    {
                        if (logFileWriter != null)
                        {
                            logFileWriter.Flush();
                            logFileWriter.Close();
                            logFileWriter.Dispose();
                        }

                        logFileWriter = new StreamWriter(fileName, true);
                        logFileWriter.AutoFlush = true;

                        // A file that already has content gets blank lines before the new entries,
                        // which separates runs that share one day's file.
                        if (logFileWriter.BaseStream.Position > 0)
                        {
                            logFileWriter.WriteLine(logFileWriter.NewLine + logFileWriter.NewLine);
                        }

                        logFileName = fileName;
                    }

                    System.DateTime time = item.Time;
                    // Items with an id below 1 are written without a session tag; other items get
                    // one after the level, for example [07].
                    if (item.SessionId < 1)
                    {
                        logFileWriter.WriteLine("{0} [{1}]: {2}", time.ToString("MM-dd HH:mm:ss"), GetLevelName(item.Level), item.Message);
                    }
                    else
                    {
                        logFileWriter.WriteLine("{0} [{1}][{2}]: {3}", time.ToString("MM-dd HH:mm:ss"), GetLevelName(item.Level), GetSessionName(item.SessionId), item.Message);
                    }
                }
            }
            catch
            {
            }
        }

        public static void WriteConsole(TraceItem item)
        {
            // The lock keeps one item's colour change, text and ResetColor together when several
            // threads write to the console.
            lock (consoleLock)
            {
                switch (item.Level)
                {
                    case TraceType.Fatal:
                        System.Console.ForegroundColor = System.ConsoleColor.Red;
                        System.Console.BackgroundColor = System.ConsoleColor.Yellow;
                        break;
                    case TraceType.Error:
                        System.Console.ForegroundColor = System.ConsoleColor.Red;
                        break;
                    case TraceType.Warn:
                        System.Console.ForegroundColor = System.ConsoleColor.Yellow;
                        break;
                    case TraceType.Notice:
                        System.Console.ForegroundColor = System.ConsoleColor.Blue;
                        break;
                    case TraceType.Info:
                        System.Console.ForegroundColor = System.ConsoleColor.Green;
                        break;
                    case TraceType.Debug:
                        System.Console.ForegroundColor = System.ConsoleColor.Gray;
                        break;
                    case TraceType.Verbose:
                        System.Console.ForegroundColor = System.ConsoleColor.DarkGray;
                        break;
                }

                System.DateTime time = item.Time;
                if (item.SessionId < 1)
                {
                    System.Console.WriteLine("{0} [{1}]: {2}", time.ToString("MM-dd HH:mm:ss"), GetLevelName(item.Level), item.Message);
                }
                else
                {
                    System.Console.WriteLine("{0} [{1}][{2}]: {3}", time.ToString("MM-dd HH:mm:ss"), GetLevelName(item.Level), GetSessionName(item.SessionId), item.Message);
                }

                System.Console.ResetColor();
            }
        }

        public static void RaiseLogEvent(TraceItem item)
        {
            if (TraceHandler == null)
                return;

            try
            {
                TraceHandler(item);
            }
            catch
            {

            }
        }

        private static void ProcessQueue(object state)
        {
            foreach (TraceItem item in traceQueue.GetConsumingEnumerable())
            {
                try
                {
                    // Each output is chosen by comparing the item's level with that output's own
                    // flag, so the three thresholds act independently. An exception skips the
                    // remaining outputs for that item only.
                    if (item.Level <= FileLevelFlag)
                    {
                        WriteLogFile(item);
                    }

                    if (item.Level <= EventLevelFlag)
                    {
                        RaiseLogEvent(item);
                    }

                    if (item.Level <= ConsoleLevelFlag)
                    {
                        WriteConsole(item);
                    }
                }
                catch
                {

                }
            }

            // Reached only after adding has been completed and the queue is empty. The queue is
            // then disposed and the field set to null.
            if (traceQueue != null)
            {
                traceQueue.Dispose();
                traceQueue = null;
            }
        }

        public static TraceType EventLevelFlag;
        public static TraceType FileLevelFlag;
        public static TraceType ConsoleLevelFlag;
        public static bool Enabled = true;

        private static string logFolder;
        private static object fileLock = new object();
        private static object consoleLock = new object();
        private static string logFileName;
        private static StreamWriter logFileWriter;
        private static BlockingCollection<TraceItem> traceQueue = new BlockingCollection<TraceItem>();
        private static System.IAsyncResult dequeueAsyncResult;
    }
}

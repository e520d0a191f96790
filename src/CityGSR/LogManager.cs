/*
 * Keeps a request log in the SQLite file Log.db inside a CityGSR_Log folder under the application
 * base directory, filled through an in-memory queue. Append, callable from any thread, turns
 * request data into LoggerRow items and queues them. Start creates the table and then one
 * background consumer, which opens the database, runs Deliver once, then inserts each queued row
 * and runs Deliver again whenever a LoggerCommand asks. A timer checked every 30 seconds queues
 * that command at midnight, and Deliver moves rows older than six days into monthly His_yyyyMM.db
 * files. Stop follows Start: it halts the timer, closes the queue and waits for the consumer to
 * drain it.
 */
using System;
using System.IO;
using System.Threading;
using System.Data.SQLite;
using System.Collections.Concurrent;

namespace City.Server
{
    /// <summary>
    /// Provide log management.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Main database path, set by the static constructor.
        /// </summary>
        static string _dbPath = null;
        /// <summary>
        /// False until Start initialises the database, and again after Stop; while false, Append
        /// and the timer add nothing to the queue.
        /// </summary>
        static bool _avalible = false;
        /// <summary>
        /// Queue shared by the Append callers and the single consumer started by Run; Append itself
        /// caps it near 4096 rows.
        /// </summary>
        static BlockingCollection<LoggerRow> _loggerQueue = new BlockingCollection<LoggerRow>();
        /// <summary>
        /// Handle of the consumer started by Run; Stop waits on it.
        /// </summary>
        static IAsyncResult _dequeueAsyncResult = null;
        static Timer _timerDelivery = null;
        /// <summary>
        /// True only while Deliver runs, for callers reading IsDelivering.
        /// </summary>
        static bool _isDelivering = false;

        /// <summary>
        /// One queued request row; its fields map onto the MAIN table columns written by Run.
        /// </summary>
        private class LoggerRow
        {
            public DateTime Time;
            public string HostName;
            public string RequestCode;
            public string Data;
            public int SessionId;
            public string ProcessResult;
            public int ResponseLength;
            public double RecieveCost;
            public double WaitCost;
            public double ProcessCost;
            public double SendCost;
            public double TotalCost;
            public string RequestText;
            public string ErrorMessage;
        }

        /// <summary>
        /// Control item in the same queue, so the consumer handles it in order with the rows queued
        /// before it.
        /// </summary>
        private class LoggerCommand : LoggerRow
        {
            public string Command;
        }

        /// <summary>
        /// 获取日志文件夹。
        /// </summary>
        public static string LogFolder
        {
            get { return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "CityGSR_Log"); }
        }

        /// <summary>
        /// 获取主数据库的文件路径。
        /// </summary>
        public static string MainDbPath
        {
            get { return _dbPath; }
        }

        /// <summary>
        /// 获取可用性。
        /// </summary>
        public static bool IsAvalible
        {
            get { return _avalible; }
        }

        /// <summary>
        /// 获取是否正在交割。
        /// </summary>
        public static bool IsDelivering
        {
            get { return _isDelivering; }
        }

        /// <summary>
        /// 获取交割分割时间。
        /// </summary>
        public static DateTime SeparationTime
        {
            // Midnight today minus six days; rows stamped before it belong in history files. For
            // example, at any time on a month's 10th it gives midnight starting the 4th.
            get { return DateTime.Now.Date - TimeSpan.FromDays(6); }
        }

        /// <summary>
        /// 静态构造函数。
        /// </summary>
        static LogManager()
        {
            // Creates the folder if missing, with no error if it exists, before any database path
            // inside it is used.
            Directory.CreateDirectory(LogFolder);
            _dbPath = Path.Combine(LogFolder, "Log.db");
        }

        /// <summary>
        /// 启动日志管理器。
        /// </summary>
        public static void Start()
        {
            try
            {
                // InitializeDb creates the file and MAIN table when missing and returns false
                // after logging if that fails.
                _avalible = InitializeDb(_dbPath);
            }
            catch (Exception ex)
            {
                TraceManager.WriteLogFile(new TraceItem()
                    {
                        Level = TraceType.Error,
                        Message = "初始化日志数据库失败: " + ex.Message,
                        SessionId = 0,
                        Time = DateTime.Now
                    });
                return;
            }

            if (_avalible)
            {
                // Run starts the consumer, which delivers once on opening; StartDelivery then
                // schedules the midnight deliveries.
                Run();
                StartDelivery();
            }
        }

        /// <summary>
        /// 停止日志管理器。
        /// </summary>
        public static void Stop()
        {
            if (!_avalible)
            {
                return;
            }
            // Cleared first so Append and the timer callback stop queuing and the timer stops
            // re-arming itself.
            _avalible = false;
            _timerDelivery.Change(Timeout.Infinite, Timeout.Infinite);
            // After CompleteAdding the consumer's loop ends once the remaining rows are written,
            // which lets the wait below return.
            _loggerQueue.CompleteAdding();
            _dequeueAsyncResult.AsyncWaitHandle.WaitOne();
        }

        /// <summary>
        /// 在日志中追加一行。
        /// </summary>
        /// <param name="requestState">请求状态。</param>
        public static void Append(MapRequestState requestState)
        {
            if (!_avalible)
            {
                return;
            }
            // Rows are dropped rather than queued once more than 4096 are waiting, so a stalled
            // database does not make the queue grow without limit.
            if (_loggerQueue.Count > 4096)
            {
                return;
            }

            // ProcessResult is 成功 on success, 异常 when an exception was recorded and 失败 otherwise;
            // ErrorMessage is empty on success, otherwise the exception message plus stack trace,
            // or the plain error message.
            _loggerQueue.Add(new LoggerRow()
            {
                Time = requestState.RequestTime,
                HostName = requestState.HostName,
                RequestCode = requestState.RequestCode,
                Data = requestState.MapName,
                SessionId = (requestState.MapSession != null) ? requestState.MapSession._id : 0,
                ProcessResult = requestState.Succeed ? "成功" : (requestState.HasException ? "异常" : "失败"),
                ResponseLength = (requestState.ResponseBytes != null) ? requestState.ResponseBytes.Length : 0,
                RecieveCost = requestState.RecieveWatch.Elapsed.TotalMilliseconds,
                WaitCost = requestState.WaitWatch.Elapsed.TotalMilliseconds,
                ProcessCost = requestState.ProcessWatch.Elapsed.TotalMilliseconds,
                SendCost = requestState.ResponseWatch.Elapsed.TotalMilliseconds,
                TotalCost = requestState.TotalWatch.Elapsed.TotalMilliseconds,
                RequestText = requestState.RequestText,
                ErrorMessage = (requestState.Succeed) ? "" : (requestState.HasException ? requestState.ExceptionMessage + requestState.ExceptionStackTrace : requestState.ErrorMessage),
            });
        }

        /// <summary>
        /// 在日志中追加一行。
        /// </summary>
        /// <param name="time">请求时间。</param>
        /// <param name="hostName">主机名称。</param>
        /// <param name="requestCode">请求指令。</param>
        /// <param name="data">请求数据。</param>
        /// <param name="sessionId">会话ID。</param>
        /// <param name="responseLength">返回字节。</param>
        /// <param name="processResult">返回结果。</param>
        /// <param name="recieveCost">接收耗时。</param>
        /// <param name="waitCost">等待耗时。</param>
        /// <param name="processCost">处理耗时。</param>
        /// <param name="sendCost">回传耗时。</param>
        /// <param name="totalCost">返回耗时。</param>
        /// <param name="requestText">请求文本。</param>
        /// <param name="errorMessage">异常信息。</param>
        public static void Append(DateTime time, string hostName, string requestCode, string data, int sessionId, int responseLength, string processResult,
                                  double recieveCost, double waitCost, double processCost, double sendCost, double totalCost, string requestText, string errorMessage)
        {
            if (!_avalible)
            {
                return;
            }
            // Same drop-over-4096 rule as the other overload.
            if (_loggerQueue.Count > 4096)
            {
                return;
            }

            _loggerQueue.Add(new LoggerRow()
            {
                Time = time,
                HostName = hostName,
                RequestCode = requestCode,
                Data = data,
                SessionId = sessionId,
                ResponseLength = responseLength,
                ProcessResult = processResult,
                RecieveCost = recieveCost,
                WaitCost = waitCost,
                ProcessCost = processCost,
                SendCost = sendCost,
                TotalCost = totalCost,
                RequestText = requestText,
                ErrorMessage = errorMessage,
            });
        }

        /// <summary>
        /// 开启定时交割。
        /// </summary>
        private static void StartDelivery()
        {
            // One-shot timer: the callback re-arms itself for 30 seconds later, so runs never
            // overlap, and it stops re-arming once _avalible is false.
            _timerDelivery = new Timer((state) =>
                {
                    // With checks 30 seconds apart, minute 00:00 is normally hit once or twice, so
                    // a Deliver command may be queued twice; a second run finds little or nothing
                    // left to move.
                    DateTime now = DateTime.Now;
                    // 认为0点0分可以交割
                    if (_avalible && now.Hour == 0 && now.Minute == 0)
                    {
                        _loggerQueue.Add(new LoggerCommand()
                        {
                            Command = "Deliver",
                        });
                    }
                    if (_avalible)
                    {
                        _timerDelivery.Change(30000, Timeout.Infinite);
                    }
                });
            if (_avalible)
            {
                // First firing 30 seconds after start; the Timer constructor above leaves it idle
                // until this Change.
                _timerDelivery.Change(30000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// 将主日志数据库中的内容交割到其他日志数据库中去。
        /// </summary>
        /// <param name="mainConnection">主日志数据库的连接。</param>
        public static void Deliver(SQLiteConnection mainConnection)
        {
            // Called on the consumer thread with its open main connection.
            _isDelivering = true;
            try
            {
                try
                {
                    DateTime separationTime = SeparationTime;
                    // deliverTime walks backwards a month at a time from the separation time; each
                    // round moves rows in [monthBegin, deliverTime) and then sets deliverTime to
                    // monthBegin.
                    DateTime deliverTime = separationTime;

                    while (true)
                    {
                        using (SQLiteCommand cmdQuery = mainConnection.CreateCommand())
                        {
                            cmdQuery.CommandText = string.Format(
                                "SELECT COUNT(ID) FROM MAIN WHERE MAIN.请求时间 < {0}", deliverTime.Ticks);
                            int count = Convert.ToInt32(cmdQuery.ExecuteScalar());
                            // Stops once nothing older than deliverTime remains, then deletes
                            // whatever is left before the separation time and runs VACUUM to
                            // shrink the main file.
                            if (count < 1)
                            {
                                cmdQuery.CommandText = string.Format(
                                    "DELETE FROM MAIN WHERE MAIN.请求时间 < {0}", separationTime.Ticks);
                                cmdQuery.ExecuteNonQuery();

                                cmdQuery.CommandText = "VACUUM";
                                cmdQuery.ExecuteNonQuery();
                                break;
                            }
                        }

                        // Stepping back one day picks the month that ends at deliverTime: when
                        // deliverTime is midnight on the 1st, yesterday falls in the previous
                        // month, so the range is never empty. Example: separation at midnight on
                        // the 4th gives month begin the 1st and moves rows from the 1st to the
                        // 3rd; the next round starts at the 1st and moves the whole previous
                        // month.
                        DateTime yesterday = deliverTime.Subtract(TimeSpan.FromDays(1));
                        DateTime monthBegin = new DateTime(yesterday.Year, yesterday.Month, 1);

                        // One history file per month, named by that month.
                        string historyDbPath = GetHistoryDbPath(monthBegin);
                        if (!InitializeDb(historyDbPath))
                        {
                            throw new Exception("无法初始化历史日志数据库: " + historyDbPath);
                        }

                        // A month's rows go in one transaction, so a failure before Commit leaves
                        // nothing in the history file and the main rows remain for a later run.
                        using (SQLiteConnection connHistory = OpenDbConnection(historyDbPath))
                        {
                            using (SQLiteTransaction trans = connHistory.BeginTransaction())
                            {
                                // 插入数据
                                using (SQLiteCommand cmdSelect = mainConnection.CreateCommand())
                                {
                                    cmdSelect.CommandText = string.Format(
                                        "SELECT 请求时间, 主机名称, 请求指令, 请求数据, 处理线程, 返回结果, 返回字节, 接收耗时, 等待耗时, 处理耗时, 回传耗时, 返回耗时, 请求文本, 异常信息 FROM MAIN WHERE MAIN.请求时间 < {0} AND MAIN.请求时间 >= {1} ORDER BY MAIN.请求时间 ASC",
                                        deliverTime.Ticks, monthBegin.Ticks);
                                    using (SQLiteDataReader reader = cmdSelect.ExecuteReader())
                                    {
                                        while (reader.Read())
                                        {
                                            using (SQLiteCommand cmdInsert = connHistory.CreateCommand())
                                            {
                                                cmdInsert.CommandText = "INSERT INTO MAIN (请求时间, 主机名称, 请求指令, 请求数据, 处理线程, 返回结果, 返回字节, 接收耗时, 等待耗时, 处理耗时, 回传耗时, 返回耗时, 请求文本, 异常信息)VALUES (@请求时间, @主机名称, @请求指令, @请求数据, @处理线程, @返回结果, @返回字节, @接收耗时, @等待耗时, @处理耗时, @回传耗时, @返回耗时, @请求文本, @异常信息)";
                                                // Request time is stored as DateTime ticks in an
                                                // INT64 column, so comparing with Ticks in SQL
                                                // selects time ranges.
                                                cmdInsert.Parameters.AddWithValue("@请求时间", reader.GetInt64(0));
                                                cmdInsert.Parameters.AddWithValue("@主机名称", reader[1]);
                                                cmdInsert.Parameters.AddWithValue("@请求指令", reader[2]);
                                                cmdInsert.Parameters.AddWithValue("@请求数据", reader[3]);
                                                cmdInsert.Parameters.AddWithValue("@处理线程", reader[4]);
                                                cmdInsert.Parameters.AddWithValue("@返回结果", reader[5]);
                                                cmdInsert.Parameters.AddWithValue("@返回字节", reader[6]);
                                                cmdInsert.Parameters.AddWithValue("@接收耗时", reader[7]);
                                                cmdInsert.Parameters.AddWithValue("@等待耗时", reader[8]);
                                                cmdInsert.Parameters.AddWithValue("@处理耗时", reader[9]);
                                                cmdInsert.Parameters.AddWithValue("@回传耗时", reader[10]);
                                                cmdInsert.Parameters.AddWithValue("@返回耗时", reader[11]);
                                                cmdInsert.Parameters.AddWithValue("@请求文本", reader[12]);
                                                cmdInsert.Parameters.AddWithValue("@异常信息", reader[13]);

                                                cmdInsert.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                }
                                trans.Commit();
                            }
                        }

                        // 已交割的行从主日志数据库中删除, 以免后续交割失败后再次交割
                        using (SQLiteCommand cmdDelete = mainConnection.CreateCommand())
                        {
                            // Deletes exactly the range just copied, only after the history
                            // commit.
                            cmdDelete.CommandText = string.Format(
                                "DELETE FROM MAIN WHERE MAIN.请求时间 < {0} AND MAIN.请求时间 >= {1}", deliverTime.Ticks, monthBegin.Ticks);
                            cmdDelete.ExecuteNonQuery();
                        }

                        deliverTime = monthBegin;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged and ends this delivery; months already moved stay
                    // moved and the rest wait for the next run.
                    TraceManager.WriteLogFile(new TraceItem()
                    {
                        Level = TraceType.Error,
                        Message = "日志数据库交割时发生异常: " + ex.Message,
                        SessionId = 0,
                        Time = DateTime.Now
                    });
                }

            }
            finally
            {
                // Reset even if logging the error above throws.
                _isDelivering = false;
            }
        }

        /// <summary>
        /// 创建数据库连接。
        /// </summary>
        /// <param name="dbPath">数据库文件路径。</param>
        /// <returns>新数据库连接。</returns>
        public static SQLiteConnection CreateDbConnection(string dbPath = null)
        {
            // A null path means the main Log.db.
            if (dbPath == null)
            {
                dbPath = _dbPath;
            }
            return new SQLiteConnection(string.Format(@"Data Source={0}", dbPath));
        }

        /// <summary>
        /// 打开数据库连接。
        /// </summary>
        /// <param name="dbPath">数据库文件路径。</param>
        /// <returns>新数据库连接。</returns>
        public static SQLiteConnection OpenDbConnection(string dbPath = null)
        {
            SQLiteConnection conn = CreateDbConnection(dbPath);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 获取历史数据库文件路径。
        /// </summary>
        private static string GetHistoryDbPath(DateTime date)
        {
            // The yyyyMM format maps every date in one month to the same file.
            return Path.Combine(LogFolder, string.Format("His_{0:yyyyMM}.db", date));
        }

        /// <summary>
        /// 打开历史日志的数据库连接。
        /// </summary>
        /// <param name="date">日期。</param>
        /// <returns>打开的数据库连接。</returns>
        public static SQLiteConnection OpenHistoryConnection(DateTime date)
        {
            // Dates after the separation time are still in the main database; older ones read that
            // month's history file, falling back to the main database when the file does not
            // exist.
            if (date > SeparationTime)
            {
                return OpenDbConnection();
            }
            string path = GetHistoryDbPath(date);
            if (!File.Exists(path))
            {
                return OpenDbConnection();
            }
            return OpenDbConnection(path);
        }

        /// <summary>
        /// 初始化日志数据库。
        /// </summary>
        private static bool InitializeDb(string dbPath)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(string.Format(@"Data Source={0}", dbPath)))
                {
                    // Opening creates the database file when it is missing.
                    conn.Open();

                    // 判断是否存在数据表
                    bool exist = false;
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT NAME FROM sqlite_master WHERE type='table' AND NAME = 'MAIN'";
                        // ExecuteScalar returns null when no row matches, meaning MAIN is absent.
                        exist = cmd.ExecuteScalar() != null;
                    }
                    if (!exist)
                    {
                        // 创建数据表
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "CREATE TABLE 'MAIN' ('ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,'请求时间'  INT64,'主机名称'  TEXT,'请求指令'  TEXT,'请求数据'  TEXT,'处理线程'  INTEGER,'返回结果'  TEXT,'返回字节'  INTEGER,'接收耗时'  REAL,'等待耗时'  REAL,'处理耗时'  REAL,'回传耗时'  REAL,'返回耗时'  REAL,'请求文本'  TEXT,'异常信息'  TEXT)";
                            cmd.ExecuteNonQuery();
                        }
                        // 创建索引
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            // Descending index on request time serves the time-range queries used
                            // by Deliver.
                            cmd.CommandText = "CREATE INDEX 'IDX_REQUEST_TIME' ON 'MAIN' ('请求时间' DESC)";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                TraceManager.WriteLogFile(new TraceItem()
                {
                    Level = TraceType.Error,
                    Message = "初始化日志数据库失败: " + ex.Message,
                    SessionId = 0,
                    Time = DateTime.Now
                });
                // Failure is logged and returned as false; Start then leaves the manager
                // unavailable, and Deliver throws for a history file.
                return false;
            }
        }

        /// <summary>
        /// 启动线程接收请求。
        /// </summary>
        private static void Run()
        {
            // 显式使用匿名委托而非简化委托，
            // 防止直接赋值简化委托时，隐式 new Action() 后编译器
            // 无法确定异步调用该方法返回的 IAsyncResult 和将要调用的异步方法的返回值相同。
            Action action = () =>
            {
                try
                {
                    using (SQLiteConnection connection = CreateDbConnection())
                    {
                        connection.Open();
                        // Old rows still pending are delivered once at start, before any new row
                        // is inserted.
                        Deliver(connection);

                        // Blocks waiting for items and ends only after Stop calls CompleteAdding
                        // and the queue is empty.
                        foreach (LoggerRow row in _loggerQueue.GetConsumingEnumerable())
                        {
                            // Commands run in queue order, so a delivery sees every row queued
                            // before it already inserted.
                            if (row is LoggerCommand)
                            {
                                switch ((row as LoggerCommand).Command)
                                {
                                    case "Deliver":
                                        Deliver(connection);
                                        break;
                                }
                            }
                            else
                            {
                                try
                                {
                                    using (SQLiteCommand cmdInsert = connection.CreateCommand())
                                    {
                                        cmdInsert.CommandText = "INSERT INTO MAIN (请求时间, 主机名称, 请求指令, 请求数据, 处理线程, 返回结果, 返回字节, 接收耗时, 等待耗时, 处理耗时, 回传耗时, 返回耗时, 请求文本, 异常信息)VALUES (@请求时间, @主机名称, @请求指令, @请求数据, @处理线程, @返回结果, @返回字节, @接收耗时, @等待耗时, @处理耗时, @回传耗时, @返回耗时, @请求文本, @异常信息)";
                                        // Null texts are stored as empty strings; the host name is
                                        // passed as is.
                                        cmdInsert.Parameters.AddWithValue("@请求时间", row.Time.Ticks);
                                        cmdInsert.Parameters.AddWithValue("@主机名称", row.HostName);
                                        cmdInsert.Parameters.AddWithValue("@请求指令", row.RequestCode != null ? row.RequestCode : "");
                                        cmdInsert.Parameters.AddWithValue("@请求数据", row.Data != null ? row.Data : "");
                                        // Session id is written as a 16-bit value.
                                        cmdInsert.Parameters.AddWithValue("@处理线程", (Int16)row.SessionId);
                                        cmdInsert.Parameters.AddWithValue("@返回结果", row.ProcessResult != null ? row.ProcessResult : "");
                                        cmdInsert.Parameters.AddWithValue("@返回字节", row.ResponseLength);
                                        cmdInsert.Parameters.AddWithValue("@接收耗时", row.RecieveCost);
                                        cmdInsert.Parameters.AddWithValue("@等待耗时", row.WaitCost);
                                        cmdInsert.Parameters.AddWithValue("@处理耗时", row.ProcessCost);
                                        cmdInsert.Parameters.AddWithValue("@回传耗时", row.SendCost);
                                        cmdInsert.Parameters.AddWithValue("@返回耗时", row.TotalCost);
                                        cmdInsert.Parameters.AddWithValue("@请求文本", row.RequestText != null ? row.RequestText : "");
                                        cmdInsert.Parameters.AddWithValue("@异常信息", row.ErrorMessage != null ? row.ErrorMessage : "");
                                        cmdInsert.ExecuteNonQuery();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed insert loses only that row; the loop goes on.
                                    TraceManager.WriteLogFile(new TraceItem()
                                    {
                                        Level = TraceType.Error,
                                        Message = "在日志数据库 " + _dbPath + " 中插入日志时发生异常: " + ex.Message,
                                        SessionId = 0,
                                        Time = DateTime.Now
                                    });
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure to open the database or during Deliver at start ends the consumer;
                    // rows queued later are then no longer written.
                    TraceManager.WriteLogFile(new TraceItem()
                    {
                        Level = TraceType.Error,
                        Message = "连接日志数据库 " + _dbPath + " 时发生异常: " + ex.Message,
                        SessionId = 0,
                        Time = DateTime.Now
                    });
                }
                return;
            };
            // Delegate BeginInvoke runs the consumer on a thread-pool thread; the returned
            // IAsyncResult is what Stop waits on.
            _dequeueAsyncResult = action.BeginInvoke(null, null);
        }
    }
}

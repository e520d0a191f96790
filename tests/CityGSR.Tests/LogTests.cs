using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using City.Server;
using Xunit;

namespace CityGSR.Tests
{
    /// <summary>The request log: LogManager's delivery to the history databases, and FormStatistics over Log.db.</summary>
    [Collection("Program")]
    public class LogTests
    {
        readonly ProgramFixture program;

        public LogTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// Only time, map, code, session, result and total cost vary. The other arguments are
        /// fixed.
        /// </summary>
        static void Append(DateTime time, string mapName, string code, int sessionId, string result, double totalCost)
        {
            LogManager.Append(time, "test", code, mapName, sessionId, 10, result, 1, 2, 3, 4, totalCost, "<PwRequest/>", "");
        }

        /// <summary>
        /// A null path counts rows in the main Log.db.
        /// </summary>
        static int Count(string dbPath, string code)
        {
            using (SQLiteConnection connection = LogManager.OpenDbConnection(dbPath))
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(ID) FROM MAIN WHERE 请求指令 = @code";
                command.Parameters.AddWithValue("@code", code);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        [Fact]
        public void Deliver_MovesRowsOlderThanSeparationTimeToHistory()
        {
            // Two days before SeparationTime puts the row clearly on the history side, while the
            // row stamped now stays in Log.db.
            DateTime old = LogManager.SeparationTime - TimeSpan.FromDays(2);
            Append(old, "交割", "Deliver.Old", 1, "成功", 1);
            Append(DateTime.Now, "交割", "Deliver.New", 1, "成功", 1);
            // Append reaches Log.db later, so the test polls before delivering.
            ProgramFixture.WaitUntil(() => Count(null, "Deliver.Old") == 1 && Count(null, "Deliver.New") == 1, "the rows in Log.db");

            using (SQLiteConnection connection = LogManager.OpenDbConnection())
                LogManager.Deliver(connection);

            Assert.Equal(0, Count(null, "Deliver.Old"));
            Assert.Equal(1, Count(null, "Deliver.New"));
            // Delivered rows go to the history database of the row's own month, His_yyyyMM.db.
            Assert.Equal(1, Count(Path.Combine(LogManager.LogFolder, "His_" + old.ToString("yyyyMM") + ".db"), "Deliver.Old"));

            // 较早月份的历史库无法写入: 已交割的月份不留在主库, 再次交割时不重复
            DateTime older = old.AddMonths(-3);
            string olderDbPath = Path.Combine(LogManager.LogFolder, "His_" + older.ToString("yyyyMM") + ".db");
            Append(old, "交割", "Deliver.Again", 1, "成功", 1);
            Append(older, "交割", "Deliver.Older", 1, "成功", 1);
            ProgramFixture.WaitUntil(() => Count(null, "Deliver.Again") == 1 && Count(null, "Deliver.Older") == 1, "the rows in Log.db");
            // A directory with the database's name makes that month's history unwritable. Deliver
            // must still move the other month and keep Deliver.Older in Log.db.
            Directory.CreateDirectory(olderDbPath);
            using (SQLiteConnection connection = LogManager.OpenDbConnection())
                LogManager.Deliver(connection);
            Assert.Equal(0, Count(null, "Deliver.Again"));
            Assert.Equal(1, Count(null, "Deliver.Older"));

            Directory.Delete(olderDbPath);
            using (SQLiteConnection connection = LogManager.OpenDbConnection())
                LogManager.Deliver(connection);
            // A second Deliver moves the older row, and the earlier month still holds exactly one
            // copy of Deliver.Again.
            Assert.Equal(1, Count(Path.Combine(LogManager.LogFolder, "His_" + old.ToString("yyyyMM") + ".db"), "Deliver.Again"));
            Assert.Equal(1, Count(olderDbPath, "Deliver.Older"));
        }

        [Fact]
        public void LogViewer_OpensHistoryRowInSimulator()
        {
            DateTime old = LogManager.SeparationTime - TimeSpan.FromDays(2) + TimeSpan.FromHours(12);
            LogManager.Append(old, "test", "Viewer.Old", "查看", 1, 10, "成功", 1, 2, 3, 4, 5, "<PwRequest>history</PwRequest>", "");
            ProgramFixture.WaitUntil(() => Count(null, "Viewer.Old") == 1, "the row in Log.db");
            using (SQLiteConnection connection = LogManager.OpenDbConnection())
                LogManager.Deliver(connection);

            FormLog form = program.Ui(() =>
            {
                var log = new FormLog(program.FormMain);
                log.Show();
                return log;
            });
            ListView list = program.Ui(() => ProgramFixture.Find<ListView>(form, "listViewLog"));
            // list.Tag is set once a log has loaded. Its change after picking the date marks the
            // history log as shown, so refresh is pressed until then.
            ProgramFixture.WaitUntil(() => program.Ui(() => list.Tag) != null, "today's log");
            object today = program.Ui(() => list.Tag);
            program.Ui(() => ProgramFixture.Find<DateTimePicker>(form, "dateTimePicker").Value = old);
            ProgramFixture.WaitUntil(() => program.Ui(() =>
            {
                if (list.Tag != today)
                    return true;
                ProgramFixture.Find<Button>(form, "iRefresh").PerformClick();
                return false;
            }), "the history log");

            // 双击历史日志的一行: 模拟器显示这一行的请求文本
            program.Ui(() =>
            {
                // The list is virtual, so rows are reached by index. SubItems[2] holds the request
                // code.
                int index = Enumerable.Range(0, list.VirtualListSize).First(i => list.Items[i].SubItems[2].Text == "Viewer.Old");
                list.SelectedIndices.Add(index);
                // OnDoubleClick is protected. It is invoked by reflection to raise DoubleClick
                // without a mouse.
                typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
                Assert.Equal("<PwRequest>history</PwRequest>", program.FormMain.FormSimulate.RequestText);
                program.FormMain.FormSimulate.Dispose();
                form.Dispose();
            });
        }

        [Fact]
        public void Statistics_ChartAndTablesHoldWhatRowsGive()
        {
            DateTime today = DateTime.Now, yesterday = DateTime.Now.AddDays(-1);
            Append(today, "统计", "Stat.A", 1, "成功", 10);
            Append(today, "统计", "Stat.A", 1, "失败", 20);
            Append(today, "统计", "Stat.B", 2, "异常", 30);
            Append(yesterday, "统计", "Stat.A", 2, "成功", 40);
            ProgramFixture.WaitUntil(() => Count(null, "Stat.A") == 3 && Count(null, "Stat.B") == 1, "the rows in Log.db");

            program.Ui(() =>
            {
                using (var form = new FormStatistics())
                {
                    form.Show();
                    // Selecting the map "统计" limits the statistics to this test's rows.
                    ProgramFixture.Find<ComboBox>(form, "comboBoxData").SelectedItem = "统计";

                    var chart = ProgramFixture.Find<Chart>(form, "chartPressure");
                    var pressure = (DataTable)chart.DataSource;
                    Assert.Equal(new[] { "线程 1", "线程 2" }, chart.Series.Select(s => s.YValueMembers));
                    Assert.All(chart.Series, s => Assert.Equal("Date", s.XValueMember));
                    // The pressure table holds seven daily rows ending today: index 6 is today and
                    // index 5 is yesterday. Yesterday only session 2 sent a request, so session
                    // 1's cell is DBNull, not 0.
                    DataRow todayRow = pressure.Rows[6], yesterdayRow = pressure.Rows[5];
                    Assert.Equal(today.Date, todayRow["Date"]);
                    Assert.Equal(new object[] { 2, 1 }, new[] { todayRow["线程 1"], todayRow["线程 2"] });
                    Assert.Equal(new object[] { DBNull.Value, 1 }, new[] { yesterdayRow["线程 1"], yesterdayRow["线程 2"] });

                    var performance = ProgramFixture.Find<DataGridView>(form, "dataGridPerformance");
                    // Stat.A counts requests from both days: costs 10, 20 and 40 average 23.333.
                    // Stat.B has one request at 30.
                    Assert.Equal(new[] { "Stat.A|3|23.333", "Stat.B|1|30" }, ((DataSet)performance.DataSource).Tables[performance.DataMember].Rows.Cast<DataRow>()
                        .Select(row => string.Join("|", row["请求码"], row["请求次数"], row["耗时(ms)"])));

                    var exceptions = ProgramFixture.Find<DataGridView>(form, "dataGridViewExceptionRequestCodes");
                    // Both "失败" and "异常" count as exceptions and "成功" does not. That gives one
                    // exception for Stat.A's three requests and one for Stat.B.
                    Assert.Equal(new[] { "Stat.A|3|1", "Stat.B|1|1" }, ((DataSet)exceptions.DataSource).Tables[exceptions.DataMember].Rows.Cast<DataRow>()
                        .Select(row => string.Join("|", row["请求码"], row["请求次数"], row["异常次数"])));
                }
            });
        }
    }
}

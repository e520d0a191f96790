using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using City.Server;
using Xunit;

namespace CityGSR.Tests
{
    /// <summary>
    /// The running server: the K9 wrapper through MapProcessor, the TCP map requests, the console's windows on the
    /// host, and last (by name) MapService.Stop.
    /// </summary>
    [Collection("Program")]
    [TestCaseOrderer("CityGSR.Tests.ByNameOrderer", "CityGSR.Tests")]
    public class ServerTests
    {
        readonly ProgramFixture program;

        public ServerTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void Console_ShowsServerTraceThroughWatcher()
        {
            Func<string[]> messages = () => program.Ui(() => ProgramFixture.Find<ListView>(program.FormMain, "listViewTrace").Items.Cast<ListViewItem>()
                .Select(item => item.SubItems[3].Text).ToArray());
            ProgramFixture.WaitUntil(() => messages().Contains("所有服务已启动完毕"), "the trace in FormMain");
            // 数据源 MapGISLocal: 启动时检查存储服务, 找不到 DS_Service.exe 也继续启动会话
            Assert.Contains("存储服务 DS_Service.exe 不存在", messages());
        }

        [Fact]
        public void Dongle_SessionProcessRefusesAndEnds()
        {
            Assert.Equal(2, program.RefusedProcesses.Count);
            Assert.All(program.RefusedProcesses, process => Assert.True(process.HasExited));

            string logFile = Path.Combine(TraceManager.LogFolder, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            string log;
            using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                log = reader.ReadToEnd();
            Assert.Contains("[错误][01]: 连接加密狗时发生异常", log);
            Assert.Contains("[错误][02]: 连接加密狗时发生异常", log);
        }

        [Fact]
        public void MapRequests_OverTcpAreAnsweredAndLogged()
        {
            string message;
            Assert.True(MapDispatcher.CheckResponse(ProgramFixture.SendFramed(ProgramFixture.Request(ProgramFixture.MapName, "GVP_MapServer.GetLegend")), out message), message);

            byte[] names = ProgramFixture.SendFramed(ProgramFixture.Request(ProgramFixture.MapName, "GVP_WebGisPlus.GetMapNameList"));
            Assert.EndsWith("\r\n#" + ProgramFixture.MapName, Encoding.Default.GetString(names));

            byte[] noOpName = ProgramFixture.SendFramed("<PwRequest><mapName>" + ProgramFixture.MapName + "</mapName></PwRequest>");
            Assert.False(MapDispatcher.CheckResponse(noOpName, out message));
            Assert.StartsWith("<PwReturn><flag>0</flag><code>ErrException</code>", Encoding.Default.GetString(noOpName));

            using (var picture = ProgramFixture.Picture(ProgramFixture.SendFramed(ProgramFixture.GetMapRequest(64, 48))))
                Assert.Equal(new System.Drawing.Size(64, 48), picture.Size);

            // 请求未收完客户端就断开发送: 服务器关闭连接
            using (var client = new TcpClient("localhost", ProgramFixture.Port) { ReceiveTimeout = 10000 })
            {
                NetworkStream stream = client.GetStream();
                stream.Write(BitConverter.GetBytes(100), 0, 4);
                client.Client.Shutdown(SocketShutdown.Send);
                Assert.Equal(0, stream.Read(new byte[16], 0, 16));
            }

            ProgramFixture.WaitUntil(() => LoggedRows().Contains(ProgramFixture.MapName + "|GVP_MapServer.GetMap|成功"), "the request log");
            string[] rows = LoggedRows();
            Assert.Contains(ProgramFixture.MapName + "|GVP_MapServer.GetLegend|成功", rows);
            Assert.Contains(ProgramFixture.MapName + "|GVP_WebGisPlus.GetMapNameList|成功", rows);

            // 缓存服务未运行时, 缓存请求得到异常应答
            MapSession cacheSession = MapSessionManager.FindCacheSessionByMapName(ProgramFixture.MapName);
            cacheSession.State = MapSessionState.Starting;
            try
            {
                byte[] notReady = ProgramFixture.SendFramed(ProgramFixture.GetMapRequest(64, 48));
                Assert.StartsWith("<PwReturn><flag>0</flag><code>ErrException</code>", Encoding.Default.GetString(notReady));
            }
            finally
            {
                cacheSession.State = MapSessionState.Running;
            }

            // 多个线程同时分配唯一的 GIS 会话: 同一时刻只有一个得到它
            ProgramFixture.WaitUntil(() => !MapSessionManager.Get(1).IsBusy, "the session to be free");
            int holders = 0, mostHolders = 0;
            Thread[] threads = Enumerable.Range(0, 4).Select(i => new Thread(() =>
            {
                for (int round = 0; round < 50000; round++)
                {
                    MapSession session = MapSessionManager.Lock(0, 0, MapSessionType.Normal);
                    if (session == null)
                        continue;
                    int now = Interlocked.Increment(ref holders);
                    if (now > mostHolders)
                        mostHolders = now;
                    Thread.SpinWait(20);
                    Interlocked.Decrement(ref holders);
                    MapSessionManager.Free(session);
                }
            })).ToArray();
            Array.ForEach(threads, thread => thread.Start());
            Array.ForEach(threads, thread => thread.Join());
            Assert.Equal(1, mostHolders);
        }

        static string[] LoggedRows()
        {
            using (SQLiteConnection connection = LogManager.OpenDbConnection())
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT 请求数据 || '|' || 请求指令 || '|' || 返回结果 FROM MAIN";
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    var rows = new System.Collections.Generic.List<string>();
                    while (reader.Read())
                        rows.Add(reader.GetString(0));
                    return rows.ToArray();
                }
            }
        }

        [Fact]
        public void Processor_AnswersLoadedMapAndFailsOtherMap()
        {
            string message;
            byte[] loaded = program.Processor.ProcessRequest(ProgramFixture.MapName, "GVP_MapServer.GetLegend", ProgramFixture.Request(ProgramFixture.MapName, "GVP_MapServer.GetLegend"));
            Assert.True(MapDispatcher.CheckResponse(loaded, out message), message);

            byte[] other = program.Processor.ProcessRequest("排水", "GVP_MapServer.GetLegend", ProgramFixture.Request("排水", "GVP_MapServer.GetLegend"));
            Assert.False(MapDispatcher.CheckResponse(other, out message));
            Assert.StartsWith("失败: ErrMapName", message);

            Assert.Throws<MapProcessorK9Exception>(() => program.Processor.ProcessRequest(ProgramFixture.MapName, "GVP_MapServer.GetLegend", "not xml"));

            // 重复释放同一个 K9 处理器
            var processorK9 = new MapProcessorK9();
            processorK9.Dispose();
            processorK9.Dispose();
        }

        [Fact]
        public void Processor_HooksAnswerMapNamesAndStartTime()
        {
            string names = Encoding.Default.GetString(program.Processor.ProcessRequest("", "GVP_WebGisPlus.GetMapNameList", ""));
            Assert.EndsWith("\r\n#" + ProgramFixture.MapName, names);

            string startInfo = Encoding.Default.GetString(program.Processor.ProcessRequest("", "GVP_WebGisPlus.GetStartInfo", ""));
            Assert.Contains("<strStartTime>" + Process.GetCurrentProcess().StartTime + "</strStartTime>", startInfo);
        }

        [Fact]
        public void Processor_RunCacheRegistersAndDrawsCachedMap()
        {
            string host, mapName, requestCode;
            MapRequestType type;
            MapDispatcher.Parse(ProgramFixture.GetMapRequest(1, 1), out host, out mapName, out requestCode, out type);
            Assert.Equal(MapRequestType.Cache, type);

            byte[] response = program.CacheProcessor.ProcessRequestByCache(ProgramFixture.MapName, "GVP_MapServer.GetMap", ProgramFixture.GetMapRequest(30, 20));
            using (var picture = ProgramFixture.Picture(response))
                Assert.Equal(new System.Drawing.Size(30, 20), picture.Size);

            Assert.Throws<Exception>(() => program.CacheProcessor.ProcessRequestByCache(ProgramFixture.MapName, "GVP_MapServer.GetLegend", ""));

            // 异常回调本身出错时, 缓存会话也回到空闲
            var cacheSession = new MapSession { _id = 9, _type = MapSessionType.Cache, _processor = program.CacheProcessor };
            var failing = new MapRequestState { MapName = "缓存", RequestCode = "GVP_MapServer.GetLegend", RequestText = "", CallbackException = state => { throw new IOException("回调失败"); } };
            cacheSession.StartProcessByCache(failing);
            ProgramFixture.WaitUntil(() => failing.HasException && !cacheSession.Diag.IsBusy, "the cache session to be free", 10000);

            // 分组名只差大小写: 分组的缓存条目就是它启用缓存的地图
            ServerConfig config = MapServerHost.Instance.GetConfig();
            var east = new DomainConfig { Name = "排水", Group = "east", EnableCache = true };
            string groups = config.Groups;
            lock (config)
            {
                config.DomainConfigs.Add(east);
                config.Groups = "East";
            }
            try
            {
                MapSessionGroup group = MapServerHost.Instance.LoadMapSessionGroups().Single(g => g.Name == "East");
                Assert.Equal(group.MapNames, MapServerHost.Instance.GetCacheEntries(group.Name).Select(entry => entry.MapName));
            }
            finally
            {
                lock (config)
                {
                    config.DomainConfigs.Remove(east);
                    config.Groups = groups;
                }
            }
        }

        [Fact]
        public void Simulator_SendsToRunningServer()
        {
            FormSimulate simulate = program.Ui(() =>
            {
                var form = new FormSimulate();
                form.Show();
                form.RequestText = ProgramFixture.Request(ProgramFixture.MapName, "GVP_WebGisPlus.GetMapNameList");
                ProgramFixture.Find<Button>(form, "iSend").PerformClick();
                return form;
            });
            string answer = null;
            ProgramFixture.WaitUntil(() => (answer = program.Ui(() => ProgramFixture.Find<RichTextBox>(simulate, "richTextBoxResponse").Text)).Length > 0, "the simulator's answer");
            Assert.Contains("服务器响应：", answer);
            Assert.Contains("<flag>1</flag>", answer);
            Assert.EndsWith("#" + ProgramFixture.MapName, answer.TrimEnd());
            program.Ui(simulate.Dispose);
        }

        [Fact]
        public void Status_ListsHostSessions()
        {
            string[] ids = program.Ui(() =>
            {
                using (var status = new FormStatus(MapServerHost.Instance))
                    return ProgramFixture.Find<ListView>(status, "listViewSessions").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
            });
            Assert.Equal(new[] { "1", "2" }, ids);
        }

        [Fact]
        public void Stop_EndsSessionsAndTcpListener()
        {
            new MapService().Stop();

            Assert.All(MapSessionManager.AllSessions, session => Assert.Equal(MapSessionState.Stoped, session.State));
            Assert.Throws<SocketException>(() => new TcpClient("localhost", ProgramFixture.Port).Dispose());
        }
    }
}

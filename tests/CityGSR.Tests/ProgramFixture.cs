using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using City.Server;
using CityGSR;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CityGSR.Tests
{
    /// <summary>
    /// The program as a user starts it: the console FormMain (on its own UI thread) starts the server with
    /// MapService.Start; the test folder holds CityGSR.config and ../conf/Deploy-Map.xml with one map whose
    /// cache is on. Each citygsp.exe that MapSession starts refuses at the dongle check; the fixture then plays
    /// that process's part from just after the check, as citygsp's Program does.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public const int Port = 19731;
        public const string MapName = "供水";

        public FormMain FormMain;
        public MapProcessor Processor;
        public MapProcessor CacheProcessor;
        public readonly List<Process> RefusedProcesses = new List<Process>();
        readonly Thread ui;

        public ProgramFixture()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            if (Directory.Exists(Path.Combine(folder, "CityGSR_Log")))
                Directory.Delete(Path.Combine(folder, "CityGSR_Log"), true);
            Directory.CreateDirectory(Path.Combine(folder, "..", "conf"));
            var config = new ServerConfig { Port = Port, Concurrent = 1 };
            config.DomainConfigs.Add(new DomainConfig { Name = MapName, MapPath = @"D:\Maps\供水.xml", DataSource = "MapGISLocal", Database = "GS", UserName = "sa", Password = "pwd", EnableCache = true });
            config.Save(null);

            var loaded = new ManualResetEventSlim();
            ui = new Thread(() =>
            {
                FormMain = new FormMain(new[] { "nodelay" });
                FormMain.Load += (s, e) => loaded.Set();
                Application.Run(FormMain);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(loaded.Wait(60000), "FormMain did not load");

            IMapServerHost host = MapRemotingClient.GetServerHost("localhost", "");
            Processor = PlaySession(host, 1);
            CacheProcessor = PlaySession(host, 2);
        }

        /// <summary>
        /// Ends the console's message loop before the test domain unloads: aborted while it paints, Mono would close
        /// FormMain through FormClosing, whose exit dialog no one answers.
        /// </summary>
        public void Dispose()
        {
            Ui(FormMain.Dispose);
            ui.Join(10000);
        }

        MapProcessor PlaySession(IMapServerHost host, int sessionId)
        {
            MapSession started = null;
            WaitUntil(() => (started = MapSessionManager.Get(sessionId)) != null && started._winProcess != null, "session started");
            Assert.True(started._winProcess.WaitForExit(60000), "citygsp.exe did not end at the dongle check");
            RefusedProcesses.Add(started._winProcess);

            IMapSession session = host.AllocSession(sessionId);
            session.ProcessID = Process.GetCurrentProcess().Id;
            session.State = MapSessionState.Starting;
            var processor = new MapProcessor();
            Assert.True(processor.Initialize(session));
            var run = new Thread(() =>
            {
                if (session.Type == MapSessionType.Cache)
                    processor.RunCache(host.GetCacheEntries(session.Group.Name));
                else
                    processor.Run();
            });
            run.IsBackground = true;
            run.Start();
            WaitUntil(() => session.State == MapSessionState.Running, "session running");
            return processor;
        }

        public void Ui(Action action)
        {
            FormMain.Invoke(action);
        }

        public T Ui<T>(Func<T> func)
        {
            T result = default(T);
            FormMain.Invoke(new Action(() => result = func()));
            return result;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>On the UI thread: runs action on the first open form that matches, once it shows (a modal dialog or a message box).</summary>
        public static void WhenShown(Func<Form, bool> match, Action<Form> action)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form shown = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Visible && match(form));
                if (shown == null)
                    return;
                timer.Dispose();
                action(shown);
            };
            timer.Start();
        }

        public static void WaitUntil(Func<bool> condition, string what, int milliseconds = 60000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    throw new TimeoutException("waiting for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>Sends a request framed as MapTcp reads it and reads the framed answer.</summary>
        public static byte[] SendFramed(string requestText)
        {
            using (var client = new TcpClient("localhost", Port) { ReceiveTimeout = 30000 })
            {
                NetworkStream stream = client.GetStream();
                byte[] request = Encoding.Default.GetBytes(requestText);
                stream.Write(BitConverter.GetBytes(request.Length), 0, 4);
                stream.Write(request, 0, request.Length);
                var answer = new MemoryStream();
                stream.CopyTo(answer);
                byte[] bytes = answer.ToArray();
                Assert.Equal(bytes.Length - 4, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(bytes, 0)));
                return bytes.Skip(4).ToArray();
            }
        }

        public static string Request(string mapName, string opName)
        {
            return string.Format("<PwRequest><mapName>{0}</mapName><opName>{1}</opName><IP>test</IP></PwRequest>", mapName, opName);
        }

        public static string GetMapRequest(int width, int height)
        {
            return "<PwMapDispOpr><mapName>" + MapName + "</mapName><opName>GVP_MapServer.GetMap</opName>" +
                "<rcBox><xmin>0</xmin><ymin>0</ymin><xmax>100</xmax><ymax>50</ymax></rcBox>" +
                "<nWidth>" + width + "</nWidth><nHeight>" + height + "</nHeight><strLayerState>1,1,0</strLayerState><nDpi>96</nDpi><strImgType>png</strImgType></PwMapDispOpr>";
        }

        /// <summary>The picture of a GetMap answer: PwReturn, PwPicInfo and the PNG, parted by "\r\n#".</summary>
        public static System.Drawing.Bitmap Picture(byte[] response)
        {
            string text = Encoding.Default.GetString(response);
            string info = text.Split(new[] { "\r\n#" }, StringSplitOptions.None)[1];
            long length = XmlSerializerHelper.Deserialize<DrawMapResponse>(info.TrimStart('\uFEFF')).StreamLength;
            int start = Encoding.Default.GetByteCount(text.Substring(0, text.IndexOf(info) + info.Length + 3));
            return new System.Drawing.Bitmap(new MemoryStream(response, start, (int)length));
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    /// <summary>Runs a class's tests in the order of their names: the server's last test stops it.</summary>
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}

/*
 * Serves as the entry point of one worker process for the map server. It parses key:value
 * arguments, connects to the host, claims a session by ID, checks the dongle, initializes the map
 * processor, and then runs either the request loop or the cache loop for its group. During the two
 * slow steps, a background watchdog polls a static flag, calls KeepAlive each second, and requests
 * a delayed restart after 60 s for the dongle or 600 s for loading. Each outcome of a step sets
 * its flag so the watchdog stops. Failures go to the session tracer, and setup errors are shown in
 * a message box when a desktop is available.
 */
using System;
using System.Windows.Forms;

using System.Diagnostics;
using System.Threading;
using System.IO;

namespace City.Server
{
    /// <summary>
    /// The delegate exists so each watchdog can be started asynchronously with BeginInvoke while
    /// the main thread does the blocking work.
    /// </summary>
    internal delegate void WaitForLoadDelegate(IMapServerHost serverHost, IMapSession session);
    static class Program
    {
        /// <summary>
        /// Written by the main thread and polled by the watchdogs; each is set on success and on
        /// every failure path of its step.
        /// </summary>
        private static bool dogPass = false;
        private static bool loadPass = false;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Parse args
            string[] args = Environment.GetCommandLineArgs();
            // Defaults apply when an argument is absent: localhost and an empty port.
            string host = "localhost", port = "";

            int sessionId = 0;
            int delay = 0;
            bool cacheMode = false;

            // The executable path is also in args but matches no prefix; a repeated key overrides
            // earlier ones, and "sessionId:x" falls back to 0.
            foreach (string arg in args)
            {
                if (arg.StartsWith("host:"))
                    host = arg.Substring("host:".Length);
                if (arg.StartsWith("port:"))
                    port = arg.Substring("port:".Length);
                if (arg.StartsWith("sessionId:"))
                {
                    if (!int.TryParse(arg.Substring("sessionId:".Length), out sessionId))
                        sessionId = 0;
                }
                if (arg.StartsWith("delay:"))
                {
                    if (!int.TryParse(arg.Substring("delay:".Length), out delay))
                        delay = 0;
                }
            }

            // The delay is in milliseconds; "delay:5000" waits five seconds before connecting.
            if (delay > 0)
                System.Threading.Thread.Sleep(delay);

            try
            {
                MapRemotingClient.Start(host);

                IMapServerHost serverHost = MapRemotingClient.GetServerHost(host, port);

                // A null result means remoting could not reach the host; the outer catch shows
                // this message.
                if (serverHost == null)
                    throw new InvalidOperationException("请运行 CityGSR.exe 来启动 GIS 服务器。");

                IMapSession session = serverHost.AllocSession(sessionId);
                // The host learns this process's PID before anything else is done with the
                // session.
                session.ProcessID = Process.GetCurrentProcess().Id;

                // The host can refuse the session; the worker then marks it Stoped and exits
                // without loading anything.
                if (!session.ContinueRunning)
                {
                    session.State = MapSessionState.Stoped;
                    return;
                }

                cacheMode = (session.Type == MapSessionType.Cache);

                if (!cacheMode)
                    session.Tracer.Notice(string.Format("线程 (PID {0}) 正在启动, 请稍候...", Process.GetCurrentProcess().Id));
                else
                    session.Tracer.Notice(string.Format("缓存线程 (PID {0}) 正在启动, 请稍候...", Process.GetCurrentProcess().Id));

                session.State = MapSessionState.Starting;

                Stopwatch dogTimer = new Stopwatch();
                Stopwatch serverTimer = new Stopwatch();

                MapProcessor mp;

                #region 启动 GIS 服务器

                try
                {
                    // The watchdog starts before the dongle call, so a call that hangs is detected
                    // after 60 s.
                    WaitForLoadDelegate load = new WaitForLoadDelegate(WaitForDog);
                    load.BeginInvoke(serverHost, session, null, null);

                    session.Status = "正在连接加密狗...";
                    session.Tracer.Info("正在连接加密狗...");

                    dogTimer.Start();

                    mp = new MapProcessor();
                    mp.GetDogCardNo();

                    dogPass = true;

                    dogTimer.Stop();

                    session.Tracer.Debug(string.Format("已连接加密狗, 用时 {0} ms", dogTimer.Elapsed.TotalMilliseconds));
                }
                catch (Exception ex)
                {
                    // The flag is set before returning so the watchdog loop ends instead of
                    // restarting the session.
                    dogPass = true;

                    session.Tracer.Error(string.Format("连接加密狗时发生异常: {0}", ex.Message));
                    session.Tracer.Debug(ex.StackTrace);
                    return;
                }

                
                // This is a cancellation checkpoint between the dongle check and the long data
                // load.
                if (!session.ContinueRunning)
                {
                    session.Tracer.Info(string.Format("启动已取消..."));
                    session.State = MapSessionState.Stoped;
                    return;
                }

                #region GIS 服务器启动部分
                try
                {
                    serverTimer.Start();
                    // A second watchdog guards initialization with a ten-minute limit.
                    WaitForLoadDelegate load = new WaitForLoadDelegate(WaitForLoad);
                    load.BeginInvoke(serverHost, session, null, null);

                    // If Initialize returns false, the flag is still set so the load watchdog
                    // exits.
                    if (!mp.Initialize(session))
                    {
                        loadPass = true;
                        return;
                    }

                    loadPass = true;

                    serverTimer.Stop();
                }
                catch (Exception ex)
                {
                    loadPass = true;

                    session.Tracer.Error(string.Format("线程启动时发生异常: {0}", ex.Message + "\r\n" + ex.StackTrace));
                    return;
                }
                #endregion

                #endregion

                // This is a final cancellation check before entering the run loop.
                if (!session.ContinueRunning)
                {
                    session.Tracer.Info(string.Format("启动已取消..."));
                    session.State = MapSessionState.Stoped;
                    return;
                }

                #region 启动控制消息循环

                // Normal sessions run the request loop; cache sessions first fetch the entries for
                // their group name and run over them.
                if (!cacheMode)
                {
                    try
                    {
                        mp.Run();
                    }
                    catch (Exception ex)
                    {
                        session.Tracer.Error(string.Format("线程运行时发生异常: {0}", ex.Message + "\r\n" + ex.StackTrace));
                        return;
                    }
                }
                else
                {

                    try
                    {
                        mp.RunCache(serverHost.GetCacheEntries(session.Group.Name));
                    }
                    catch (Exception ex)
                    {
                        session.Tracer.Error(string.Format("缓存线程运行时发生异常: {0}", ex.Message + "\r\n" + ex.StackTrace));
                        return;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The message box appears only when there is an interactive desktop, and it uses
                // the service-notification option.
                if (Environment.UserInteractive)
                {
                    MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "MapGIS 市政 GIS 服务器", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                }
            }
        }

        /// <summary>
        /// Checks the flag once per second and calls KeepAlive after each sleep. Once more than
        /// 60000 ms pass, it asks the host for a restart after 60 s. If that call throws, it
        /// launches CityGSR.exe with "/kill" plus this PID (e.g. "/kill4120") and waits for it to
        /// exit. Either way it makes only one attempt and then stops.
        /// </summary>
        private static void WaitForDog(IMapServerHost serverHost, IMapSession session)
        {
            Stopwatch timer = Stopwatch.StartNew();

            while (true)
            {
                if (dogPass)
                    return;

                if (timer.ElapsedMilliseconds > 60000)
                {
                    try
                    {
                        session.Status = "连接加密狗超时, 一分钟后重试";

                        session.Tracer.Error("连接加密狗超时: 请检查加密狗服务是否开启, 网络连接是否正常");
                        session.Tracer.Warn("一分钟后再次尝试启动...");
                        session.Restart(0, 0, 60000);
                    }
                    catch
                    {
                        string cgsrPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CityGSR.exe");

                        Process proc = Process.Start(cgsrPath, "/kill" + Process.GetCurrentProcess().Id);
                        proc.WaitForExit();
                    }

                    break;
                }

                Thread.Sleep(1000);
                session.KeepAlive();
            }
        }

        /// <summary>
        /// Works like WaitForDog but with a 600000 ms (ten-minute) limit and a load-timeout
        /// message; the restart request and the fallback kill command are the same.
        /// </summary>
        private static void WaitForLoad(IMapServerHost serverHost, IMapSession session)
        {
            Stopwatch timer = Stopwatch.StartNew();

            while (true)
            {
                if (loadPass)
                    return;

                if (timer.ElapsedMilliseconds > 600000)
                {
                    try
                    {
                        session.Status = "加载数据超时, 一分钟后重试";

                        session.Tracer.Error("加载数据超时: 请检查数据库用户名密码是否有效");
                        session.Tracer.Warn("一分钟后再次尝试启动...");
                        session.Restart(0, 0, 60000);
                    }
                    catch
                    {
                        string cgsrPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CityGSR.exe");

                        Process proc = Process.Start(cgsrPath, "/kill" + Process.GetCurrentProcess().Id);
                        proc.WaitForExit();
                    }

                    break;
                }

                Thread.Sleep(1000);
                session.KeepAlive();
            }
        }
    }
}

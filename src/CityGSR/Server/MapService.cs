/*
 * Brings the server up and down. Start opens logging, tracing and remoting, makes sure the data
 * store service runs when HasMapGISLocal is set, and then starts the host. Stop shuts the sessions
 * down and closes tracing and the remoting server.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting.Channels.Tcp;

namespace City.Server
{
    public class MapService
    {
        public MapService()
        {

        }

        public MapService(bool serviceMode)
        {
        }

        public void Start(string[] args)
        {
			// Passing "nodelay" anywhere in args is forwarded to MapServerHost.Instance.Start.
			bool nodelay = Array.IndexOf(args, "nodelay") >= 0;

			try
			{
                LogManager.Start();
				TraceManager.Start();
                
				MapServerHost.Tracer.Info("GIS 服务器正在启动...");

				MapRemotingServer.Start(0);
				MapRemotingClient.Start("localhost");

				MapRemotingClient.GetServerHost("localhost", "");
				if (MapServerHost.Instance.HasMapGISLocal)
					DataStoreServiceController.EnsureRunning();
				MapServerHost.Instance.Start(nodelay);

			}
			catch (Exception ex)
			{
				// On any failure this logs the exception and shuts down what was started, in
				// roughly reverse order. The exception is not rethrown.
				MapServerHost.Tracer.Error(ex.Message + "\r\n" + ex.StackTrace);
                MapServerHost.Tracer.Warn("如果服务已经启动, 则请先停止服务, 再启动控制台");
               
                if (MapServerHost.Instance != null)
                {
                    MapServerHost.Instance.Stop();
                }
                MapRemotingClient.Stop();
				MapRemotingServer.Stop();
				TraceManager.Stop();
                LogManager.Stop();
			}
			finally
			{
                Console.WriteLine();
				Console.WriteLine();
			}
            
		}

		public void Stop()
        {
            try
            {
                MapTcp.Stop();
                MapDispatcher.Stop();
                MapServerHost.Tracer.Info("GIS 服务器正在停止, 请稍候...");

                // 开始停止所有服务会话
                MapServerHost.Instance.Stop();

                // Gives sessions up to 10 * 1000 = 10,000 ms to stop. StopImmediately runs
                // afterwards whether or not they did.
                bool exited = MapServerHost.Instance.WaitForExit(10 * 1000);
                if (!exited)
                {
                    MapServerHost.Tracer.Warn("等待超时, 强制退出...");
                }

                MapServerHost.Instance.StopImmediately();
            }
            catch 
            {
                
            }

            // Runs even when the shutdown steps above throw, because that catch block swallows
            // every exception.
            MapServerHost.Tracer.Info("GIS 服务器已停止");
			TraceManager.Stop();
			MapRemotingServer.Stop();
        }
    }
}

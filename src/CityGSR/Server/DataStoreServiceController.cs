/*
 * Checks whether a named service is installed and running; if not, installs it by running
 * DS_Service.exe from the application folder and then starts it. EnsureRunning does all of its
 * lookups through GetService, and every lookup uses the mutable ServiceName field, so changing
 * that field redirects all three methods.
 */
using System.ServiceProcess;
using System.Threading;

namespace City.Server
{
    public static class DataStoreServiceController
    {
        public static ServiceController GetService(string serviceName)
        {
            foreach (ServiceController service in ServiceController.GetServices())
            {
                // The third argument makes the comparison case-insensitive, so "datastoreservice"
                // matches "DataStoreService". Null is returned when no service matches.
                if (string.Compare(service.ServiceName, serviceName, true) == 0)
                {
                    return service;
                }
            }

            return null;
        }

        /// <summary>
        /// A service that is not installed counts as not running rather than as an error.
        /// </summary>
        public static bool IsRuning()
        {
            ServiceController service = GetService(ServiceName);
            if (service == null)
                return false;

            return service.Status == ServiceControllerStatus.Running;
        }

        public static void EnsureRunning()
        {
            if (IsRuning())
                return;

            ServiceController service = GetService(ServiceName);
            if (service == null)
            {
                MapServerHost.Tracer.Warn("存储服务未安装, 尝试自动安装...");

                string fileName = System.AppDomain.CurrentDomain.BaseDirectory;
                fileName = System.IO.Path.Combine(fileName, "DS_Service.exe");

                if (!System.IO.File.Exists(fileName))
                {
                    MapServerHost.Tracer.Error("存储服务 DS_Service.exe 不存在");
                    return;
                }

                // Waits for the installer process to finish, then pauses one second before looking
                // the service up again. If the service still cannot be found, the method logs an
                // error and returns without throwing.
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(fileName, "/install");
                p.WaitForExit();

                Thread.Sleep(1000);

                service = GetService(ServiceName);
                if (service == null)
                {
                    MapServerHost.Tracer.Error("存储服务安装失败");
                    return;
                }
                else
                {
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        service.Start();
                        // WaitForStatus throws if the service has not reached Running within 30
                        // seconds, and that exception is not caught here.
                        service.WaitForStatus(ServiceControllerStatus.Running, System.TimeSpan.FromSeconds(30));
                    }
                }
            }
            else
            {
                if (service.Status != ServiceControllerStatus.Running)
                {
                    MapServerHost.Tracer.Warn("存储服务未运行, 尝试将其启动...");

                    service.Start();
                    Thread.Sleep(1000);
                    service.WaitForStatus(ServiceControllerStatus.Running, System.TimeSpan.FromSeconds(30));
                }
            }
        }

        public static string ServiceName = "DataStoreService";
    }
}

// Stand-in for Windows's service control manager (System.ServiceProcess.ServiceController), which Mono does not
// implement (GetServices throws NotImplementedException). It has only the members that DataStoreServiceController
// calls and keeps the services registered with it in memory: none on this machine, which has no Windows services.
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;

namespace City.Server
{
    public class ServiceController
    {
        static readonly List<ServiceController> Services = new List<ServiceController>();

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status { get; private set; }

        public static ServiceController[] GetServices()
        {
            return Services.ToArray();
        }

        public void Start()
        {
            // This stub sets Running at once; the Windows class only asks the service control
            // manager to start.
            Status = ServiceControllerStatus.Running;
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime until = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= until)
                {
                    throw new System.ServiceProcess.TimeoutException("服务未在指定时间内进入状态 " + desiredStatus);
                }
                Thread.Sleep(250);
            }
        }
    }
}

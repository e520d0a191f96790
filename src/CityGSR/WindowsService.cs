using System;
using System.ServiceProcess;

#pragma warning disable 1591

namespace CityGSR
{
    /// <summary>
    /// 提供 Windows 服务处理。
    /// </summary>
    public partial class WindowsService : ServiceBase
    {

        City.Server.MapService core = new City.Server.MapService();
        /// <summary>
        /// 实例化一个 WindowsService 类的新实例。
        /// </summary>
        public WindowsService()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 服务启动时执行的方法。
        /// </summary>
        /// <param name="args">使用服务指令设置的启动参数。</param>
        protected override void OnStart(string[] args)
        {
            core.Start(args);
            // Start must run first. A null host means the IPC channel was not registered, and
            // throwing here makes the service fail to start.
            if (City.Server.MapServerHost.Instance == null)
                throw new Exception("服务器 IPC 通道无法注册。");
        }

        /// <summary>
        /// 服务停止时执行的方法。
        /// </summary>
        protected override void OnStop()
        {
            core.Stop();
        }
    }
}

using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows.Forms;

namespace CityGSR
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// /kill&lt;pid&gt;: 结束该进程 (citygsp.exe 无法自行重启时调用);
        /// /service: 作为服务运行; 否则运行控制台。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Only the first recognised switch acts, because each branch returns. Any other
            // arguments are passed unchanged to FormMain.
            foreach (string arg in args)
            {
                if (arg.StartsWith("/kill"))
                {
                    // The digits after "/kill" are the process id: "/kill1234" ends process 1234.
                    // A missing or non-numeric id makes int.Parse throw.
                    Process.GetProcessById(int.Parse(arg.Substring("/kill".Length))).Kill();
                    return;
                }
                if (arg == "/service")
                {
                    ServiceBase.Run(new WindowsService());
                    return;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain(args));
        }
    }
}

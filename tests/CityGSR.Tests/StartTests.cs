using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using City.Server;
using Xunit;

namespace CityGSR.Tests
{
    public class StartTests
    {
        [Fact]
        public void Kill_EndsTheNamedProcess()
        {
            using (Process target = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false }))
            using (Process kill = Process.Start(new ProcessStartInfo("mono", "CityGSR.exe /kill" + target.Id) { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory }))
            {
                Assert.True(kill.WaitForExit(30000));
                Assert.True(target.WaitForExit(5000));
            }
        }

        [Fact]
        public void Wait_StoppedSessionTimesOutWhileItsProcessRuns()
        {
            using (Process process = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false }))
            {
                var session = new MapSession { _state = MapSessionState.Stoped, _winProcess = process };
                var wait = Task.Run(() => session.Wait(MapSessionState.Stoped, 200));
                Assert.True(wait.Wait(10000), "Wait did not time out");
                Assert.False(wait.Result);
                session.Kill();
                Assert.True(session.Wait(MapSessionState.Stoped, 10000));
            }
        }
    }
}

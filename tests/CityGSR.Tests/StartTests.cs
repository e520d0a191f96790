using System;
using System.Diagnostics;
using System.IO;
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
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Tvsu.Service.Client;
using Tvsu.Service.Client.CommandExecutor;
using Xunit;

namespace Tvsu.Service.Tests
{
    public class CommandTests
    {
        [Fact]
        public void ReturnsExitCodeOfCommandRunBySUService()
        {
            Process service = Process.Start("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SUService.exe"));
            try
            {
                Assert.Equal(3, CommandLauncher.Main(new[] { "sh -c \"exit 3\"" }));
                Assert.Equal(0, CommandLauncher.Main(new[] { "echo hello" }));
            }
            finally
            {
                service.Kill();
                service.WaitForExit();
            }
        }

        [Fact]
        public void ReturnsMinValueAndLogsWhenNoServerAnswers()
        {
            string log = Path.Combine(Path.GetTempPath(), "TvsuService.log");
            File.AppendAllText(log, "");
            Func<int> severeLines = () => File.ReadLines(log).Count(line => line.Contains(" SEVERE Error executing command"));
            int before = severeLines();
            Stopwatch watch = Stopwatch.StartNew();

            Assert.Equal(int.MinValue, CommandLauncher.Main(new[] { "echo hello" }));
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 10);
            Assert.Equal(before + 1, severeLines());
        }

        [Theory]
        [InlineData("sh -c \"exit 4\"")]
        [InlineData("\"/bin/sh\" -c \"exit 4\"")]
        public void ClientExecutorReturnsExitCodeOfCommand(string command)
        {
            Assert.Equal(4, ClientExecutor.Instance(command).Execute());
        }
    }
}

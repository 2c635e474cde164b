using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Tvsu.Service.Client;
using Xunit;

namespace Tvsu.Service.Tests
{
    public class InstallTests : IDisposable
    {
        const string subKey = "SOFTWARE\\Microsoft\\.NETFramework";
        private readonly RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey);
        private readonly object installRoot;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public InstallTests()
        {
            installRoot = key.GetValue("InstallRoot");
            key.SetValue("InstallRoot", folder + "/");
        }

        public void Dispose()
        {
            if (installRoot != null)
            {
                key.SetValue("InstallRoot", installRoot);
            }
            else
            {
                key.DeleteValue("InstallRoot");
            }
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void NoArgumentReturnsMinusOne()
        {
            Assert.Equal(-1, CommandLauncher.Main(new string[0]));
        }

        [Theory]
        [InlineData("/i", "SUService.exe")]
        [InlineData("/u", "/u SUService.exe")]
        public void RunsInstallUtilAndReturnsItsExitCode(string job, string arguments)
        {
            string installUtil = Path.Combine(folder, "v4.0.30319", "installUtil.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(installUtil));
            File.WriteAllText(installUtil, "#!/bin/sh\necho \"$@\" > " + folder + "/arguments\nexit 3\n");
            Process.Start("chmod", "+x " + installUtil).WaitForExit();

            Assert.Equal(3, CommandLauncher.Main(new[] { job }));
            Assert.Equal(arguments, File.ReadAllText(Path.Combine(folder, "arguments")).Trim());
        }

        [Fact]
        public void ReturnsMinusTwoWithoutInstallUtil()
        {
            Assert.Equal(-2, CommandLauncher.Main(new[] { "/i" }));
            Assert.Equal(-2, CommandLauncher.Main(new[] { "/u" }));
        }
    }
}

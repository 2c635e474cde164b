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
    }
}

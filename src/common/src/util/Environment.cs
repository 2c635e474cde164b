using System;

namespace Tvsu.Service.Common.Util
{
    public static class Environment
    {
        public static bool IsWindowsVista
        {
            get
            {
                OperatingSystem os = System.Environment.OSVersion;
                return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
            }
        }
    }
}

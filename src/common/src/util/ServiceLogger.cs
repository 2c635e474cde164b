using System;
using System.IO;

namespace Tvsu.Service.Common.Util
{
    public class ServiceLogger
    {
        private static readonly ServiceLogger instance = new ServiceLogger("TvsuService.log");
        private readonly object sync = new object();
        private readonly string logFile;

        protected ServiceLogger(string fileName)
        {
            logFile = Path.Combine(Path.GetTempPath(), fileName);
        }

        public static ServiceLogger Instance
        {
            get { return instance; }
        }

        public void Info(string message)
        {
            Log("INFO", message);
        }

        public void Severe(string message)
        {
            Log("SEVERE", message);
        }

        public void Severe(string message, Exception e)
        {
            Log("SEVERE", message + " " + e.ToString().Replace(System.Environment.NewLine, " "));
        }

        private void Log(string level, string message)
        {
            lock (sync)
            {
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message + System.Environment.NewLine);
            }
        }
    }
}

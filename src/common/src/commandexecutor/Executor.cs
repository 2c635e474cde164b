using System.Diagnostics;

namespace Tvsu.Service.Common.CommandExecutor
{
    public class Executor
    {
        private readonly string command;

        protected Executor(string command)
        {
            this.command = command;
        }

        public static Executor Instance(string command)
        {
            return new Executor(command);
        }

        public int Execute()
        {
            string line = command.Trim();
            bool quoted = line.StartsWith("\"");
            int end = quoted ? line.IndexOf('"', 1) : line.IndexOf(' ');
            if (end < 0)
            {
                end = line.Length;
            }
            string program = quoted ? line.Substring(1, end - 1) : line.Substring(0, end);
            string arguments = end < line.Length ? line.Substring(end + 1).Trim() : "";
            ProcessStartInfo start = new ProcessStartInfo(program, arguments);
            start.UseShellExecute = false;
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}

// Stands in for the SUService Windows service: serves the SUPipeServer pipe, runs each command line handed to it and writes back its exit code.
using System;
using System.IO;
using System.IO.Pipes;
using Tvsu.Service.Common.CommandExecutor;
using Tvsu.Service.Common.Util;

namespace Tvsu.Service.Stubs
{
    public class SUService
    {
        public static void Main()
        {
            NamedPipeServerStream pipe = null;
            while (true)
            {
                NamedPipeServerStream next = new NamedPipeServerStream("SUPipeServer", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                if (pipe != null)
                {
                    pipe.Dispose();
                }
                pipe = next;
                try
                {
                    pipe.WaitForConnection();
                    string command = new StreamReader(pipe).ReadLine();
                    ServiceLogger.Instance.Info("SUService executing: " + command);
                    StreamWriter writer = new StreamWriter(pipe);
                    writer.WriteLine(Executor.Instance(command).Execute());
                    writer.Flush();
                }
                catch (Exception e)
                {
                    ServiceLogger.Instance.Severe("SUService error serving the pipe", e);
                }
            }
        }
    }
}

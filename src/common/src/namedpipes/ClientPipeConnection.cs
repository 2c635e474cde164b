using System.IO;
using System.IO.Pipes;
using Tvsu.Service.Common.InterProcessComm;

namespace Tvsu.Service.Common.NamedPipes
{
    public class ClientPipeConnection : IInterProcessConnection
    {
        const int connectTimeout = 5000;
        private readonly NamedPipeClientStream pipe;
        private StreamReader reader;
        private StreamWriter writer;

        public ClientPipeConnection(string name, string server)
        {
            pipe = new NamedPipeClientStream(server, name, PipeDirection.InOut);
        }

        public void Connect()
        {
            pipe.Connect(connectTimeout);
            reader = new StreamReader(pipe);
            writer = new StreamWriter(pipe);
        }

        public void Write(string text)
        {
            writer.WriteLine(text);
            writer.Flush();
        }

        public string Read()
        {
            return reader.ReadLine();
        }

        public void Close()
        {
            pipe.Close();
        }

        public void Dispose()
        {
            pipe.Dispose();
        }
    }
}

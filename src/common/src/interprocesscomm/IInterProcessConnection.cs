using System;

namespace Tvsu.Service.Common.InterProcessComm
{
    public interface IInterProcessConnection : IDisposable
    {
        void Connect();
        void Write(string text);
        string Read();
        void Close();
    }
}

using System.ComponentModel.Design;
using Tvsu.Service.Common.CommandExecutor;
using Tvsu.Service.Common.InterProcessComm.NamedPipes;
using Tvsu.Service.Common.SystemWrapper.Environment;
using Tvsu.Service.Common.Util;

namespace Tvsu.Service.Client.CommandExecutor
{
    public sealed class ClientExecutor : Executor
    {
        ClientExecutor(string command) : base(command)
        {
        }

        /// <summary>
        /// Hides the base Instance; every call builds a new executor for the given command.
        /// </summary>
        public new static Executor Instance(string command)
        {
            return new ClientExecutor(command);
        }
    }
}

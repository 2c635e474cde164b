using Tvsu.Service.Common.Util;

namespace Tvsu.Service.Client
{
    public class ClientLogger : ServiceLogger
    {
        private static readonly ClientLogger instance = new ClientLogger();

        private ClientLogger() : base("TvsuClient.log")
        {
        }

        public new static ClientLogger Instance
        {
            get { return instance; }
        }
    }
}

// Stands in for the Windows service control manager, which Mono does not implement on Linux: the service counts as running at once.
namespace System.ServiceProcess
{
    public class ServiceController
    {
        public ServiceController(string name, string machineName)
        {
        }

        public void WaitForStatus(ServiceControllerStatus status, TimeSpan timeout)
        {
        }

        public void Close()
        {
        }
    }
}

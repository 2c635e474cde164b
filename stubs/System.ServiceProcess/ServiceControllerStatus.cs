// Stands in for the Windows service control manager's service states, which Mono does not implement on Linux.
namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Running = 4
    }
}

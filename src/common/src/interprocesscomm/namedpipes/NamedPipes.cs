namespace Tvsu.Service.Common.InterProcessComm.NamedPipes
{
}

namespace Tvsu.Service.Common.SystemWrapper.Environment
{
}

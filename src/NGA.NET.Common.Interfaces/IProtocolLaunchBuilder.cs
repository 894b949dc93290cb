/*
 * Declares a contract for launching an application from an IProtocolStringBuilder.
 */
namespace NGA.NET.Common.Interfaces
{
    public interface IProtocolLaunchBuilder
    {
        void LaunchApplicationAsync(IProtocolStringBuilder builder);
    }
}

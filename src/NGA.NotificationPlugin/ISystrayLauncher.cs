/*
 * Disposable launcher with one asynchronous call that returns a bool.
 */
using System;
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    internal interface ISystrayLauncher : IDisposable
    {
        Task<bool> LaunchAsync();
    }
}

/*
 * Single asynchronous restore call that returns a bool to its caller.
 */
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    internal interface IRestoreFromStorage
    {
        Task<bool> RestoreFromStorageAsyncIfNeeded();
    }
}

/*
 * Calls a synchronous function until it returns non-null, waiting a fixed interval between
 * attempts.
 */
using System;
using System.Threading.Tasks;

namespace NGA.DiscoveryNotificationPlugin
{
    internal static class RetryOperation
    {
        public static async Task<TResult> Retry<T, TResult>(T arg, Func<T, TResult> func, TimeSpan retryInterval, int retryCount = 3)
        {
            try
            {
                TResult result = func(arg);

                if (result != null)
                {
                    return result;
                }
            }
            catch
            {
                // Exceptions from earlier attempts are dropped, and only the last attempt's
                // exception is rethrown.
                if (retryCount == 0)
                {
                    throw;
                }
            }

            if (retryCount > 0)
            {
                await Task.Delay(retryInterval).ConfigureAwait(false);
                // Each pass lowers the count by one. With the default of 3 the function runs up to
                // four times, with three waits.
                return await Retry(arg, func, retryInterval, --retryCount);
            }
            else
            {
                // This is reached when the last attempt returns null, or when retryCount starts
                // below zero.
                throw new InvalidOperationException("Invalid RetryCount.");
            }
        }
    }
}

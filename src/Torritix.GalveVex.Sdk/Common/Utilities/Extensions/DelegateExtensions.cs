using System;
using System.Collections.Generic;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Extensions
{
    public static class DelegateExtensions
    {
        /// <summary>
        /// Calls every handler with the arguments; one that throws does not keep the others from
        /// running. Returns the result of the last handler that returned one, else the default.
        /// </summary>
        public static TResult SafeInvoke<TResult>(this Delegate handler, params object[] args)
        {
            TResult result = default;
            foreach (Delegate single in handler?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    result = (TResult)single.DynamicInvoke(args);
                }
                catch (Exception)
                {
                    // A failing subscriber is its own business.
                }
            }

            return result;
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }
    }
}

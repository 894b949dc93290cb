using System;
using System.Data;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Extensions
{
    public static class EventHandlerExtensions
    {
        /// <summary>Calls every handler; one that throws does not keep the others from running.</summary>
        public static void SafeInvoke<T>(this EventHandler<T> handler, object sender, T e)
        {
            foreach (EventHandler<T> single in handler?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    single(sender, e);
                }
                catch (Exception)
                {
                    // A failing subscriber is its own business.
                }
            }
        }
    }

    public static class DataRowExtensions
    {
        /// <summary>The column's value as an integer, whichever integer or numeric text the store returned.</summary>
        public static long GetIntegerField(this DataRow row, string column) => Convert.ToInt64(row[column]);
    }
}

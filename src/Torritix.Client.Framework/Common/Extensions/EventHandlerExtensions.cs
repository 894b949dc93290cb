using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Client.Framework.Common.Extensions
{
    /// <summary>
    /// Raises events without waiting for their handlers.
    /// </summary>
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Runs each handler on the thread pool; a handler's exception is logged, and handlers not
        /// yet begun when the token is cancelled do not run.
        /// </summary>
        public static void AsyncFireAndForget(this EventHandler handler, object sender, EventArgs args, CancellationToken cancellationToken, ILog log)
        {
            foreach (EventHandler single in handler.GetInvocationList())
            {
                Fire(() => single(sender, args), cancellationToken, log);
            }
        }

        /// <inheritdoc cref="AsyncFireAndForget(EventHandler, object, EventArgs, CancellationToken, ILog)"/>
        public static void AsyncFireAndForget<T>(this EventHandler<T> handler, object sender, T args, CancellationToken cancellationToken, ILog log)
        {
            foreach (EventHandler<T> single in handler.GetInvocationList())
            {
                Fire(() => single(sender, args), cancellationToken, log);
            }
        }

        private static void Fire(Action action, CancellationToken cancellationToken, ILog log)
        {
            Task.Run(action, cancellationToken).ContinueWith(
                task => log?.Error(task.Exception.GetBaseException(), "An event handler failed"),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}

/*
 * Turns contract telemetry events into calls on the shared EventClient. Queue validates an event
 * and hands it to the thread pool. There Send serializes work under a static lock, and SendAsync
 * checks the proxy again, impersonates the current session and calls the client overload that
 * matches the event type. Pings and heartbeats follow the same reset-then-impersonate path but are
 * awaited by the caller. Every send path routes failures into HandleException, which logs them and
 * starts proxy recovery for proxy errors.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.Shell;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.Events;
using Torritix.Pla.P1.MessageClient.Exceptions;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.Events
{
    /// <summary>
    /// Event Provider
    /// </summary>
    internal class EventProvider : PlatinumProvider, IDisposable
    {
        /// <summary>
        /// Static, so sends from all EventProvider instances run one at a time.
        /// </summary>
        private static readonly object _Lock = new object();

        /// <summary>
        /// Initialize a new instance of the EventProvider class.
        /// </summary>
        /// <param name="config">Server Connection information.</param>
        public EventProvider(PlatinumConfig config)
        {
            // EventClient state is static, so constructing another provider initializes and
            // restarts the same shared client again.
            EventClient.Initialize(config, (ex) => HandleException(ex));
        }

        #region Private methods

        /// <summary>
        /// Handle internal exceptions.
        /// </summary>
        private void HandleException(Exception exception, PlatinumEvent platinumEvent = null)
        {
            Logger.Error("Event Provider Threw exception", exception);
            try
            {
                // A proxy failure reported by Contains triggers the retry-and-reset path. Any
                // exception thrown by that recovery is logged and does not leave this method.
                if (exception.Contains<ProxySettingException>())
                {
                    EventClient.ResetClientProxyForProxyFailed();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to handle exception", ex);
            }
        }

        #endregion

        /// <summary>
        /// Enqueue an Event and send in the background.
        /// </summary>
        /// <param name="event">Event details.</param>
        /// <returns>success</returns>
        public bool Queue(Event @event)
        {
            // Returns false both for invalid events and when queuing fails. The log names the tag
            // for a SimpleEvent and the runtime type name otherwise.
            if (Queue(new PlatinumEvent(@event)))
            {
                return true;
            }

            Logger.Error("Failed to queue a Telemetry " + (@event is SimpleEvent simpleEvent ? simpleEvent.Tag?.Value : @event?.GetType().Name) + " event");
            return false;
        }

        private bool Queue(PlatinumEvent platinumEvent)
        {
            try
            {
                // IsValidEvent short-circuits, so a rejected event is never queued. Send runs
                // later on a pool thread, so true means queued, not delivered.
                return IsValidEvent(platinumEvent) && ThreadPool.QueueUserWorkItem(Send, platinumEvent);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to queue a " + platinumEvent?.Event?.GetType().FullName + " event.", ex);
                return false;
            }
        }

        private static bool IsValidEvent(PlatinumEvent platinumEvent)
        {
            // A null event and any event that is not a SimpleEvent are both rejected here with the
            // same null-event message.
            if (!(platinumEvent?.Event is SimpleEvent @event))
            {
                Logger.Error("Cannot send a null event");
                return false;
            }

            // A tag is required: a null Tag, a null Value or an empty string all fail. The Debug
            // line reports passing validation, not delivery.
            if (!string.IsNullOrEmpty(@event.Tag?.Value))
            {
                Logger.Debug("Event processed successfully.");
                {
                    return true;
                }
            }

            Logger.Error("Failed to send an event with null or empty Tag");
            return false;
        }

        /// <summary>
        /// The lock is held for the whole blocking Wait, so a slow send delays every queued one.
        /// SendAsync catches its own exceptions inside.
        /// </summary>
        private void Send(object @event)
        {
            lock (_Lock)
            {
                SendAsync((PlatinumEvent)@event).Wait();
            }
        }

        /// <summary>
        /// Send an event to the server (asynchronously)
        /// </summary>
        private async Task SendAsync(PlatinumEvent platinumEvent)
        {
            try
            {
                Event @event = platinumEvent.Event;

                // The proxy is checked before every send, so a changed proxy selection rebuilds
                // the client first. This happens before impersonation begins.
                EventClient.ResetClientProxy();
                using (ImpersonationContext.FromCurrentSession().Impersonate())
                {
                    // The first matching case wins. Only SimpleEvent instances pass IsValidEvent,
                    // so the last case takes any event the earlier two do not match.
                    switch (@event)
                    {
                        case ComplexEvent complexEvent:
                            // KeyValuePairs is copied into a List because the client delegate
                            // takes a List.
                            await EventClient.LogEventWithKeyValueAsync(complexEvent.Tag.Value,
                                complexEvent.KeyValuePairs.ToList()).ConfigureAwait(false);
                            return;
                        case ScalarEvent scalarEvent:
                            await EventClient.LogEventWithStringValueAsync(scalarEvent.Tag.Value,
                                scalarEvent.Value.Value).ConfigureAwait(false);
                            return;
                        case SimpleEvent simpleEvent:
                            await EventClient.LogEventAsync(simpleEvent.Tag.Value).ConfigureAwait(false);
                            return;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed send is logged and may start proxy recovery, but the event is not
                // retried or queued again.
                HandleException(ex, platinumEvent);
            }
        }
        
        /// <summary>
        /// Same reset, impersonate and call sequence as SendAsync, but awaited directly by the
        /// caller and not under the send lock.
        /// </summary>
        public async Task SendOneTimePingAsync()
        {
            try
            {
                EventClient.ResetClientProxy();
                using (ImpersonationContext.FromCurrentSession().Impersonate())
                {
                    await EventClient.OneTimePingAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        public async Task SendHeartbeatAsync()
        {
            try
            {
                EventClient.ResetClientProxy();
                using (ImpersonationContext.FromCurrentSession().Impersonate())
                {
                    await EventClient.HeartbeatAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }


        /// <summary>
        /// Dispose of resources for the Platinum Default Impl client.
        /// </summary>
        public void Dispose()
        {
            // Disposes the static shared client, so this affects every provider, not only this
            // one.
            EventClient.Dispose();
        }
    }
}

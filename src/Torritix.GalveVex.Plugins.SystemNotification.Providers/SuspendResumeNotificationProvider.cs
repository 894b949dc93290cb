/*
 * Turns system suspend and automatic resume broadcasts into SuspendResumeNotificationEvent,
 * passing them through the private-message channel before delivery. Activate registers with the
 * shared Win32EventCore and subscribes MessageProcessor, which maps the broadcast type and sends
 * an InterMessage serialized as JSON. OnPrivateMessageReceived deserializes that JSON and delivers
 * the event.
 */
using Newtonsoft.Json;
using PInvoke;

using SuspendResumeNotificationEvent = Torritix.GalveVex.Plugins.SystemNotification.Events.SuspendResumeNotificationEvent;


namespace Torritix.GalveVex.Plugins.SystemNotification.Providers
{
    [DefaultProvider]
    [UserProcess(OperationMode.Worker)]
    internal class SuspendResumeNotificationProvider
        : BaseEventNotificationProvider<SuspendResumeNotificationEvent>
    {
        private static Win32EventCore _win32EventCore =>
            Win32EventCore.Instance;

        #region Private methods

        private void MessageProcessor(object sender, Win32MessageArgument msg)
        {
            if (msg.Message != User32.Constants.WM_POWERBROADCAST)
            {
                return;
            }

            SuspendResumeNotificationEvent.SuspendResumeType type;
            // Only PBT_APMSUSPEND and PBT_APMRESUMEAUTOMATIC produce a type; any other broadcast
            // is dropped without sending anything.
            switch ((int)msg.WParam)
            {
                case User32.Constants.PBT_APMSUSPEND:
                    type = SuspendResumeNotificationEvent.SuspendResumeType.Suspend;
                    break;

                case User32.Constants.PBT_APMRESUMEAUTOMATIC:
                    type = SuspendResumeNotificationEvent.SuspendResumeType.Resume;
                    break;

                default:
                    return;
            }

            var message = new InterMessage(msg, type);

            // The JSON carries the raw message and the type to OnPrivateMessageReceived.
            SendPrivateMessage(JsonConvert.SerializeObject(message));
        }

        #endregion

        #region NotificationProvider stuff

        public override void OnPrivateMessageReceived(string message)
        {
            // Expects JSON in the InterMessage shape produced by MessageProcessor.
            var msg = JsonConvert.DeserializeObject<InterMessage>(message);
            var evt = new SuspendResumeNotificationEvent(msg.type, msg.win32Msg);
            DeliverEvent(evt);
        }

        #endregion

        #region NotificationProvider overrides

        public override void Activate()
        {
            // Registers for suspend and resume notifications with the core before subscribing to
            // its messages.
            _win32EventCore.RegisterSuspendResumeNotification();
            _win32EventCore.OnWin32MessagesReceived += MessageProcessor;
        }

        public override void Deactivate()
        {
            _win32EventCore.DeregisterSuspendResumeNotification();
            _win32EventCore.OnWin32MessagesReceived -= MessageProcessor;
        }

        #endregion

        #region NotificationProvider stuff

        public override void OnStop()
        {
            base.OnStop();

            _win32EventCore.Exit();
        }

        #endregion

        #region private

        /// <summary>
        /// The property names win32Msg and type become the JSON field names, so renaming them
        /// changes the payload that both sender and receiver read.
        /// </summary>
        private record InterMessage(
            Win32MessageArgument win32Msg,
            Events.SuspendResumeNotificationEvent.SuspendResumeType type
        );

        #endregion
    }
}

using System;

namespace Torritix.GalveVex.Plugins.SystemNotification
{
    /// <summary>
    /// A provider of one kind of system notification, as the system-notification host drives it: the
    /// host creates it, activates it, registers, activates, deactivates and deregisters each user's
    /// handler (with the arguments the user gives), deactivates it and stops it. The provider hands
    /// each event to the host through <see cref="EventDelivered"/>, for one user or for all. A
    /// provider marked [UserProcess] also runs in the user's worker process, where it sends private
    /// messages (<see cref="PrivateMessageSent"/>) that the host hands to its instance in the service
    /// (<see cref="OnPrivateMessageReceived"/>).
    /// </summary>
    public abstract class BaseEventNotificationProvider
    {
        /// <summary>An event for the user of that id, or for every user when the id is null.</summary>
        public event Action<BaseEvent, Guid?> EventDelivered;

        public event Action<string> PrivateMessageSent;

        public virtual void Activate()
        {
        }

        public virtual void Deactivate()
        {
        }

        public virtual void OnUserHandlerRegistration(Guid userId, object[] args)
        {
        }

        public virtual void OnUserHandlerDeregistration(Guid userId, object[] args)
        {
        }

        public virtual void OnUserActivation(Guid userId, object[] args)
        {
        }

        public virtual void OnUserDeactivation(Guid userId, object[] args)
        {
        }

        public virtual void OnPrivateMessageReceived(string message)
        {
        }

        public virtual void OnStop()
        {
        }

        protected void SendPrivateMessage(string message) => PrivateMessageSent?.Invoke(message);

        private protected void Deliver(BaseEvent e, Guid? userId) => EventDelivered?.Invoke(e, userId);
    }

    /// <summary>A provider of the events of type <typeparamref name="TEvent"/>.</summary>
    public abstract class BaseEventNotificationProvider<TEvent> : BaseEventNotificationProvider
        where TEvent : BaseEvent
    {
        /// <summary>Delivers to every user.</summary>
        protected void DeliverEvent(TEvent e) => Deliver(e, null);

        protected void DeliverEvent(TEvent e, Guid userId) => Deliver(e, userId);
    }

    /// <summary>Base of the events the providers deliver.</summary>
    public abstract class BaseEvent
    {
    }

    /// <summary>Marks a provider that the host creates by default.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DefaultProviderAttribute : Attribute
    {
    }

    /// <summary>Marks a provider that also runs in the user's process, in the given mode.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class UserProcessAttribute : Attribute
    {
        public UserProcessAttribute(OperationMode mode)
        {
            Mode = mode;
        }

        public OperationMode Mode { get; }
    }

    /// <summary>How a provider runs in the user's process.</summary>
    public enum OperationMode
    {
        /// <summary>In the user's worker process, relaying what it receives as private messages.</summary>
        Worker
    }

    internal static class Shared
    {
        public static Sdk.Common.Utilities.Logging.IDtpLog Log { get; } =
            Sdk.Common.Utilities.Logging.DtpLog.Create("SysNotif");
    }

    public static class PowerSettingGuids
    {
        /// <summary>GUID_LIDSWITCH_STATE_CHANGE: one data byte, 0 closed, 1 open.</summary>
        public static readonly Guid LidStateChangedGuid = new Guid("{ba3e0f4d-b817-4094-a2d1-d56379e6a0f3}");
    }

    /// <summary>A window message the Win32 core received; it travels as JSON in private messages.</summary>
    public sealed class Win32MessageArgument
    {
        public Win32MessageArgument(int message, ulong wParam, ulong lParam)
        {
            Message = message;
            WParam = wParam;
            LParam = lParam;
        }

        public int Message { get; }

        public ulong WParam { get; }

        public ulong LParam { get; }
    }
}

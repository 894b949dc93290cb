using System;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;

namespace Torritix.Enterprise.Client.Framework.Contract.BiosAlert
{
    /// <summary>
    /// BIOS alerts, which come as DTP subscription data.
    /// </summary>
    public interface IBiosAlert : IContract, IDtpCallback
    {
    }

    public static class BiosAlertEvent
    {
        public static readonly Guid OnEvent = new Guid("5C0F8E0A-7D2B-4B6E-9E55-2A4F1B3C6D01");
    }

    /// <summary>
    /// The privacy alerts among BIOS alert events; the event type of BiosAlertEvent.OnEvent is
    /// the member's name.
    /// </summary>
    public enum PrivacyStatusAlertType
    {
        Privacy_MicLocked = 0,
        Privacy_MicUnlocked,
        Privacy_CameraLocked,
        Privacy_CameraUnlocked,
        Privacy_SafeScreenOn,
        Privacy_SafeScreenOff,
    }
}

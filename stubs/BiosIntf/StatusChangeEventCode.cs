// Stands in for the BIOS alert messages' status-change codes, which the BIOS sends with its
// status-change alerts (dock and sensor changes); the BIOS alert events carry them as
// "StatusChange.<code>". Only the codes the plugins name.
namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message.StatusChange
{
    public enum StatusChangeEventCode
    {
        ARE_NOT_PRESENT,
        ENTERING_DOCK
    }
}

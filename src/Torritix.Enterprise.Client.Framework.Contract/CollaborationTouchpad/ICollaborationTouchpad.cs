namespace Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad
{
    public interface ICollaborationTouchpad : IContract
    {
        State GetCurrentState();

        bool IsSupportBiDirectionSwipe();

        bool IsCTPPresent();
    }

    public enum State
    {
        Activated = 0,
        DeactivatedNoActiveMeeting,
        DeactivatedSwipeOffTemporarily,
        DeactivatedTabletModeOffTemporarily,
    }

    /// <summary>
    /// Brightness of the collaboration touchpad's LEDs, one level per ambient light state.
    /// </summary>
    public enum LedBrightnessLevel
    {
        ALS1 = 1,
        ALS2,
        ALS3,
        ALS4,
    }

    /// <summary>
    /// How far the touchpad driver got when the plugin opened it.
    /// </summary>
    public enum InitializeResult
    {
        INITIALIZE_NONE = 0,
        INITIALIZE_OPEN,
        INITIALIZE_NO_CTP,
        INITIALIZE_OPEN_CTP_EXCLUSIVE_FAILED,
        INITIALIZE_BIOS_NOT_ENABLED,
    }
}

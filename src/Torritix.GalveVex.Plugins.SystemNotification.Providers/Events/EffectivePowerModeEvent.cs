namespace Torritix.GalveVex.Plugins.SystemNotification.Events
{
    /// <summary>EFFECTIVE_POWER_MODE, as powrprof reports it.</summary>
    public enum EFFECTIVE_POWER_MODE
    {
        EffectivePowerModeBatterySaver,
        EffectivePowerModeBetterBattery,
        EffectivePowerModeBalanced,
        EffectivePowerModeHighPerformance,
        EffectivePowerModeMaxPerformance,
        EffectivePowerModeGameMode,
        EffectivePowerModeMixedReality
    }

    /// <summary>The system's effective power mode changed.</summary>
    public sealed class EffectivePowerModeEvent : BaseEvent
    {
        public EffectivePowerModeEvent(EFFECTIVE_POWER_MODE mode)
        {
            Mode = mode;
        }

        public EFFECTIVE_POWER_MODE Mode { get; }
    }
}

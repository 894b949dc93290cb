namespace Torritix.Optimizer.Plugin.BatteryExtender
{
    /// <summary>
    /// The battery extender's personas (IBatteryExtender.CurrentPersona) that KnobProxy reads.
    /// </summary>
    public enum Persona
    {
        None,
        Max,
        MaxBattery
    }
}

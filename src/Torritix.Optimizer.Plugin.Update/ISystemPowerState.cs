/*
 * Power queries Update uses to decide whether update polling starts now or waits.
 */
namespace Torritix.Optimizer.Plugin.Update
{
    public interface ISystemPowerState
    {
        bool IsSystemOnAC();
        /// <summary>
        /// Update compares this against 0.2 and 0.22, so it is read as a battery fraction.
        /// </summary>
        float GetPowerStatus();
    }
}

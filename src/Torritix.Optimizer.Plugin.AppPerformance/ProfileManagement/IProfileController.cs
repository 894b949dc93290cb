using System.Management;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>
    /// Service that implements how to apply a profile
    /// </summary>
    public interface IProfileController
    {
        /// <summary>
        /// Applies a profile
        /// </summary>
        /// <param name="profile">The profile to apply</param>
        /// <returns>True if success, otherwise False</returns>
        bool ApplyProfile(Profile profile);


        /// <summary>
        /// Check if a profile is applied.
        /// </summary>
        /// <param name="profile">The profile</param>
        /// <returns>True if profile is applied, otherwise False</returns> 
        bool IsEnabled(Profile profile);
    }




}

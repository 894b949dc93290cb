using System;
using System.Collections.Generic;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>
    /// A service that implements profile metadata handler for profile and policy working.
    /// </summary>
    public interface IProfileMetadataStore
    {
        /// <summary>
        /// Initialize profile metadata sdk handler.
        /// </summary>
        void Initialize(); 

        /// <summary>
        /// Save profile metadata to profile metadata persistence store. if outdated file exist, delete firstly.
        /// </summary>
        /// <param name="profileMetadata">The profile metadata to save</param>
        /// <returns>True if success, otherwise False</returns>
        bool SaveMetadata(ProfileMetadata profileMetadata);

        /// <summary>
        /// Get profile metadata by profile guid from GPM.
        /// </summary>
        /// <param name="profileGuid">The profile guid to find</param>
        /// <returns>ProfileMetadata is returned if found, otherwise null is returned</returns>
        ProfileMetadata GetMetadataByGuid(Guid profileGuid);

        /// <summary>
        /// Delete profile metadata by profile guid from GPM.
        /// </summary>
        /// <param name="profileGuid">The profile guid to delete</param>
        /// <returns>True if deleted, otherwise False</returns>
        bool DeleteMetadataByGuid(Guid profileGuid);
    }

    /// <summary>
    /// A service that implements profile storing persistence.
    /// </summary>
    public interface IProfileStore
    {
        /// <summary>
        /// Registry against ProcessMonitor events.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Save profile to profile persistence store.
        /// </summary>
        /// <param name="profile">A Profile to save</param>
        /// <returns>True if saved, otherwise False</returns>
        bool SaveProfile(Profile profile);

        /// <summary>
        /// Get all profiles from GPM. 
        /// </summary>
        List<Profile> GetAllProfiles();

        /// <summary>
        /// Get a profile by guid from GPM.
        /// </summary>
        /// <param name="guid">Guid of the profile to get</param>
        /// <returns>Profile object if found otherwise null</returns>
        Profile GetProfileByGuid(Guid guid);


        /// <summary>
        /// Get a profile by name from GPM.
        /// </summary>
        /// <param name="name">Name of the profile to get</param>
        /// <returns>Profile object if found otherwise null</returns>
        Profile GetProfileByName(string name);

        /// <summary>
        /// Get a policy by guid from GPM.
        /// </summary>
        /// <param name="guid">Guid of the policy to get</param>
        /// <returns>Policy object if found otherwise null</returns>
        Policy GetPolicyByGuid(Guid guid);

        /// <summary>
        /// Get a list of profiles by process name from GPM.
        /// </summary>
        /// <param name="processName">Name of the process to get</param>
        /// <returns>A list of profile objects</returns>
        HashSet<Profile> GetProfilesByProcessName(string processName);

        /// <summary>
        /// Remove a profile from persistence store.
        /// </summary>
        /// <param name="profile">Profile to delete</param>
        /// <returns>True if deleted, otherwise False</returns>
        bool DeleteProfile(Profile profile);

        /// <summary>
        /// Profile Deleted Event.
        /// </summary>
        event ProfileDeletedHandler ProfileDeletedEvent;
    }
}

using System;
using System.Threading.Tasks;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>
    /// Defines the types of profiles.
    /// </summary>
    public enum ProfileType
    {
        /// <summary>
        /// Describes static profiles.
        /// </summary>
        Static,

        /// <summary>
        /// Describes dynamic profiles.
        /// </summary>
        Dynamic,

        /// <summary>
        /// Describes snapshot profiles.
        /// </summary>
        Snapshot
    }

    /// <summary>
    /// Values are numbered in order from zero; inserting a member shifts the numbers of the ones
    /// after it.
    /// </summary>
    public enum ProfileExecutionState
    {
        NotExecuting,
        Executing,
        ExecutionError,
        ExecutionCompleted,
        ExecutionPartialCompleted,
        ExecutionConflicted
    }

    /// <summary>
    /// Unknown is zero, so a PolicyType left at its default value reads as Unknown. Description
    /// attributes hold the display text.
    /// </summary>
    public enum PolicyType
    {
        Unknown = 0,
        [System.ComponentModel.Description("System and Power Optimizations")]
        SystemAndPower = 1,
        [System.ComponentModel.Description("CPU Optimizations")]
        CPU = 2,
        [System.ComponentModel.Description("Storage Optimizations")]
        Storage = 3,
        [System.ComponentModel.Description("Graphics Optimizations")]
        Graphics = 4
    }

    /// <summary>
    /// Defines the signatures of delegates for process started and stopped notifications.
    /// </summary>
    /// <param name="e">The process event arguments</param>
    /// <returns>Task</returns>
    public delegate Task ProcessEventHandler(ProcessEventArgs e);

    /// <summary>
    /// Defines the signatures of delegates for profile active state changed notifications.
    /// </summary>
    /// <param name="profileName">A string contains the profile name</param>
    /// <param name="processName">A string contains the process name</param>
    /// <param name="isEnabled">A boolean indicates whether the profile is active</param>
    /// <returns>Task</returns>
    public delegate Task ProfileStateChangedHandler(
        string profileName,
        string processName,
        bool isEnabled);


    /// <summary>
    /// Defines the signatures of delegates for profile delete notifications.
    /// </summary>
    /// <param name="profileName">A string contains the profile name</param>
    /// <param name="processName">A string contains the process name</param>
    /// <param name="profileGuid">Guid contains the profile guid</param>
    /// <returns>Task</returns>
    public delegate Task ProfileDeletedHandler(
        string profileName,
        string processName,
        Guid profileGuid);
}

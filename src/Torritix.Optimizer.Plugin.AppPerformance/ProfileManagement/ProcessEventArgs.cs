using System;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>A process event.</summary>
    public class ProcessEventArgs : EventArgs
    {
        /// <summary>Gets the name of the process.</summary>
        public String ProcessName { get; }

        /// <summary>Gets the identifier of the process.</summary>
        public Int32 ProcessId { get; }

        /// <summary>Initializes a new instance of the Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement.ProcessEventArgs class.</summary>
        /// <param name="processName">Name of the process.</param>
        /// <param name="processId">Identifier of the process.</param>
        internal ProcessEventArgs(String processName, Int32 processId)
        {
            // Both values are fixed at construction. The constructor is internal, so only this
            // assembly creates these arguments.
            ProcessName = processName;
            ProcessId = processId;
        }
    }
}

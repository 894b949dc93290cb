namespace Torritix.Optimizer.Plugin.AppPerformance.Utility
{
    /// <summary>
    /// Simple object representing the Process Name and Id of
    /// a running Process on the system.
    /// </summary>
    public class ProcessData
    {
        /// <summary>
        /// Process.Id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Process.ProcessName
        /// </summary>
        public string ProcessName { get; set; }
        /// <summary>
        /// Session id of the process
        /// </summary>
        public int SessionId { get; set; }
        /// <summary>
        /// Parent process id
        /// </summary>
        public int ParentId { get; set; }
    }
}

using System.IO;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.LogFiles
{
    /// <summary>
    /// Settings of the log file provider.
    /// </summary>
    internal class LogFileConfig
    {
        /// <summary>
        /// Where files whose upload failed are kept.
        /// </summary>
        public DirectoryInfo BackupPath { get; set; }

        /// <summary>
        /// Where a file or folder is copied when it is queued, so later writes to it do not change
        /// what is uploaded.
        /// </summary>
        public DirectoryInfo EventsPath { get; set; }

        public PlatinumConfig Platinum { get; set; }
    }
}

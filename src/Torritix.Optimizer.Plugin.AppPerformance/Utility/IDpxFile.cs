using System;
using Torritix.Obviria.Logger;

namespace Torritix.Optimizer.Plugin.AppPerformance.Utility
{
    /// <summary>
    /// Dpx Version enumeration
    /// </summary>
    enum DpxVersions : int
    {
        /// <summary>
        /// Explicit values from one, so zero is not a valid version.
        /// </summary>
        DpxVersion1 = 1,
        DpxVersion2 = 2
    }
    /// <summary>
    /// Read and write into DPX format files
    /// </summary>
    public interface IDpxFile
    {
        /// <summary>
        /// content holds the file text only when Load returns true.
        /// </summary>
        bool Load(string dpxFilePath, out string content);
        bool Save(string dpxFilePath, string content);
    }
}

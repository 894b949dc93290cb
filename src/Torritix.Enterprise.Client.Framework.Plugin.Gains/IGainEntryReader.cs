using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
    /// <summary>
    /// Provides the ability to get entries and their data.
    /// </summary>
    public interface IGainEntryReader
    {
        /// <summary>
        /// Get list of gain entries of specific <paramref name="type"/> 
        /// from the Log Management System.
        /// </summary>
        /// <param name="type">Type of the entries.</param>
        /// <returns>List of gains data entries.</returns>
        List<GainsDataEntry> GetGainEntries(Type type);
    }
}

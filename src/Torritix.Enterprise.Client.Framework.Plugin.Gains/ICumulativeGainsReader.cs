using Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem;
using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
    /// <summary>
    /// Interface defined as a Cumulative Gains reader.
    /// </summary>
    public interface ICumulativeGainsReader
    {
        /// <summary>
        /// Get the latest gains result item defined by <paramref name="type"/>.
        /// </summary>
        /// <param name="type">Type of the gains result item.</param>
        /// <returns>Cumulative gains result item.</returns>
        GainsResultItem GetLatestResultItem(Type type);
    }
}

using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem;

namespace Torritix.Enterprise.Client.Framework.Contract.Gains
{
    /// <summary>
    /// Records what the features gained the user, and sums it up. A filter is an expression node
    /// of a Func&lt;GainsDataEntry, bool&gt;.
    /// </summary>
    public interface IGains : IContract
    {
        void SendGainsData(GainsDataEntry gainsData);

        List<GainsResultItem> Select(ExpressionNode filter);

        List<GainsDataEntry> SelectGainsDataEntry(ExpressionNode filter);

        List<GainsResultItem> GetCumulativeGains();

        DateTime GetInstallationDate();
    }
}

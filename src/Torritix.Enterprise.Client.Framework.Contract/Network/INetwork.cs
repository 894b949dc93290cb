using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.Network
{
    /// <summary>
    /// Wi-Fi networks in range and preferred, traffic priorities, and the networks the system was
    /// connected to.
    /// </summary>
    public interface INetwork : IContract
    {
        List<string> GetNetworkSSIDWithinRangeList();

        List<string> GetNetworkSSIDOutOfRangeList();

        bool SetNetworkSSIDPreferredList(List<string> preferredSSIDList);

        List<string> GetNetworkSSIDPreferredList();

        List<TrafficType> GetNetworkTrafficPriority();

        void SetNetworkTrafficPriority(List<TrafficType> trafficTypeOrderedList);

        string GetNetworkWiFiDiags();

        APSwitchGainInfo GetAPSwitchGainInfo();

        List<string> GetConnectedNetworkSSID();

        bool IsDBSCapable();

        IReadOnlyList<NetworkContext> GetConnectedNetworks();

        IReadOnlyList<NetworkContext> GetNetworkContextHistory();

        void ClearNetworkContextHistory();

        bool RemoveNetworkContext(string NetworkID);
    }

    public enum TrafficType
    {
        Default = 0,
        RealTime,
        Streaming,
    }

    public enum ContextualNetworkType
    {
        Undefined = 0,
        Public,
        Private,
    }

    /// <summary>
    /// What the last switch between access points gained.
    /// </summary>
    public sealed class APSwitchGainInfo
    {
        public string FromName { get; set; }

        public string ToName { get; set; }

        public int GainPercentage { get; set; }
    }

    /// <summary>
    /// A network the system was connected to.
    /// </summary>
    public sealed class NetworkContext
    {
        public string NetworkID { get; }

        public ContextualNetworkType NetworkType { get; }

        public bool IsNew { get; }

        public bool IsSecured { get; }

        public DateTime TimeOfLastConnection { get; }

        public NetworkContext(string networkID, ContextualNetworkType networkType, bool isNew, bool isSecured, DateTime timeOfLastConnection)
        {
            NetworkID = networkID;
            NetworkType = networkType;
            IsNew = isNew;
            IsSecured = isSecured;
            TimeOfLastConnection = timeOfLastConnection;
        }
    }
}

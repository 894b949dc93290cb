namespace NetworkPlugin.External
{
    using IntelConnectApi;
    using Torritix.Enterprise.Client.Framework.Contract.Network;
    using System.Collections.Generic;
    using NetworkContext = Torritix.Enterprise.Client.Framework.Contract.Network.NetworkContext;

    /// <summary>
    /// This interface is implemented for external integration.
    /// </summary> 
    public interface IExternalService
    {
        /// <summary>
        /// Retrieve the current denylisted apps and their rules.
        /// Note that the period rule is not returned in this API.
        /// </summary>
        /// <returns> A list of Intel denylisted entries </returns>
        List<DenylistEntry> GetDenyList();

        /// <summary>
        /// Set customized denylisted entries
        /// Note that the period rule is not used set what is within this API.
        /// </summary>
        /// <param name="list"> A list of Intel denylisted entries </param>
        void SetDenylist(ref List<DenylistEntry> list);

        /// <summary>
        /// Retrieve the current allowlisted apps and their rules.
        /// Note that the period rule is not returned in this API.
        /// </summary>
        /// <returns> A list of Intel allowlisted entries </returns>
        List<AllowlistEntry> GetAllowList();

        /// <summary>
        /// Set customized allowlisted entries
        /// Note that the period rule is not used set what is within this API.
        /// </summary>
        /// <param name="list"> A list of Intel allowlisted entries </param>
        void SetAllowlist(ref List<AllowlistEntry> list);
        
        /// <summary>
        /// Get setting value
        /// </summary>
        /// <typeparam name="T"> Setting Type </typeparam>
        /// <param name="propertyName"> Property name </param>
        T GetSettingValue<T>(string propertyName);

        /// <summary>
        /// Set setting value
        /// </summary>
        /// <param name="propertyName"> Property name to set</param>
        /// <param name="propertyValue"> Property value to set</param>
        void SetSettingValue(string propertyName, object propertyValue);

        /// <summary>
        /// Get the current network information
        /// </summary>
        /// <returns>A list of connection network objects.</returns>
        IReadOnlyList<NetworkContext> GetConnectedNetworks();

        /// <summary>
        /// Get the network context history
        /// </summary>
        /// <returns> A list of network context objects </returns>
        IReadOnlyList<NetworkContext> GetNetworkContextHistory();

        /// <summary>
        /// Clear your network context history
        /// </summary>
        void ClearNetworkContextHistory();


        /// <summary>
        /// Remove network context based on NetworkID.
        /// </summary>
        /// <param name="NetworkID"> The network ID to remove </param>
        /// <returns> True if pass false otherwise </returns>
        bool RemoveNetworkContext(string NetworkID);

    }
}

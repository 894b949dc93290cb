using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using System.Collections.Generic;
    using Torritix.Enterprise.Client.Framework.Contract.Network;
    using System.Reflection;

    /// <summary>
    /// Intercepting client network contract
    /// </summary>
    internal sealed class NetworkProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.Network.INetwork>, Torritix.Enterprise.Client.Framework.Contract.Network.INetwork, IContract
    {
        /// <summary>
        /// One cached MethodInfo per contract method, shared by every instance of this proxy
        /// because the fields are static. The numeric suffixes only keep the field names unique and
        /// carry no meaning.
        /// </summary>
        private static MethodInfo _GetNetworkSSIDWithinRangeList13074520;
        private static MethodInfo _GetNetworkSSIDOutOfRangeList47599424;
        private static MethodInfo _SetNetworkSSIDPreferredList49823610;
        private static MethodInfo _GetNetworkSSIDPreferredList22067782;
        private static MethodInfo _GetNetworkTrafficPriority48541923;
        private static MethodInfo _SetNetworkTrafficPriority27761811;
        private static MethodInfo _GetNetworkWiFiDiags61374101;
        private static MethodInfo _GetAPSwitchGainInfo22994985;
        private static MethodInfo _GetConnectedNetworkSSID51892879;
        private static MethodInfo _IsDBSCapable25358087;
        private static MethodInfo _GetConnectedNetworks23025360;
        private static MethodInfo _GetNetworkContextHistory38318892;
        private static MethodInfo _ClearNetworkContextHistory10761562;
        private static MethodInfo _RemoveNetworkContext44930714;
        private static MethodInfo _OnUserAction21036991;
        /// <summary>
        /// Filled lazily on first call without a lock, so two threads can both resolve it; each
        /// stores an equivalent MethodInfo, so the race is harmless.
        /// </summary>
        private static MethodInfo _GetPluginState33572147;
        /// <summary>
        /// NetworkProxy Constructor
        /// </summary>
        public NetworkProxy(Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.Network.INetwork calleeContract, System.Action<Type> activateCallee) : 
                base(callerContractType, calleeContract, activateCallee)
        {
        }
        
        /// <summary>
        ///  This function will get the current wireless connections SSIDs and 
        /// checks all the connected network and compares to the preferred network in order and return strongest currently connected network SSIDs.
        /// When the new sessions starts if the SSIDs are loaded previously from the disk that SSIDlist will be used.
        /// </summary>
        public System.Collections.Generic.List<string> GetNetworkSSIDWithinRangeList()
        {
            // Cache the MethodInfo object
            if ((_GetNetworkSSIDWithinRangeList13074520 == null))
            {
                // Looked up on the INetwork contract type, not on the callee's concrete type, so
                // the hooks always see the contract method whatever plugin implements it.
                _GetNetworkSSIDWithinRangeList13074520 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "GetNetworkSSIDWithinRangeList");
            }
            // BeforeMethod runs before the try block, so if it throws, the callee is not called
            // and AfterMethod is not run for this call.
            object scope = BeforeMethod(_GetNetworkSSIDWithinRangeList13074520);
            try
            {
                // The return value is read inside try, and the finally block still runs before the
                // caller receives it.
                return CalleeContract.GetNetworkSSIDWithinRangeList();
            }
            finally
            {
                // The object returned by BeforeMethod is handed back unchanged so the after-hook
                // can pair up with its own before-hook, even when the callee throws.
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///This function will get the current wireless connections SSIDs and checks all the connected network and compares to the preferred network list that written to the file
        ///and return the wirelessNetworkList those are not on the preferred network list.
        /// </summary>
        public System.Collections.Generic.List<string> GetNetworkSSIDOutOfRangeList()
        {
            // Cache the MethodInfo object
            if ((_GetNetworkSSIDOutOfRangeList47599424 == null))
            {
                _GetNetworkSSIDOutOfRangeList47599424 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "GetNetworkSSIDOutOfRangeList");
            }
            object scope = BeforeMethod(_GetNetworkSSIDOutOfRangeList47599424);
            try
            {
                return CalleeContract.GetNetworkSSIDOutOfRangeList();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///This function will set the preferred network list to systembioscontrol register
        /// </summary>
        public bool SetNetworkSSIDPreferredList(System.Collections.Generic.List<string> preferredSSIDList)
        {
            // Cache the MethodInfo object
            if ((_SetNetworkSSIDPreferredList49823610 == null))
            {
                // The parameter type array selects this exact overload; it must match the contract
                // signature or the lookup cannot find the method.
                _SetNetworkSSIDPreferredList49823610 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "SetNetworkSSIDPreferredList", new System.Type[] {
                            typeof(System.Collections.Generic.List<string>)});
            }
            object scope = BeforeMethod(_SetNetworkSSIDPreferredList49823610);
            try
            {
                return CalleeContract.SetNetworkSSIDPreferredList(preferredSSIDList);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///This function will reads the preferred network list from systembioscontrol register
        /// </summary>
        public System.Collections.Generic.List<string> GetNetworkSSIDPreferredList()
        {
            // Cache the MethodInfo object
            if ((_GetNetworkSSIDPreferredList22067782 == null))
            {
                _GetNetworkSSIDPreferredList22067782 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "GetNetworkSSIDPreferredList");
            }
            object scope = BeforeMethod(_GetNetworkSSIDPreferredList22067782);
            try
            {
                return CalleeContract.GetNetworkSSIDPreferredList();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///This function gets Network Traffic priority
        /// </summary>
        public System.Collections.Generic.List<Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType> GetNetworkTrafficPriority()
        {
            // Cache the MethodInfo object
            if ((_GetNetworkTrafficPriority48541923 == null))
            {
                _GetNetworkTrafficPriority48541923 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "GetNetworkTrafficPriority");
            }
            object scope = BeforeMethod(_GetNetworkTrafficPriority48541923);
            try
            {
                return CalleeContract.GetNetworkTrafficPriority();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///This function set the Network Traffic priority
        /// </summary>
        public void SetNetworkTrafficPriority(System.Collections.Generic.List<Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType> trafficTypeOrderedList)
        {
            // Cache the MethodInfo object
            if ((_SetNetworkTrafficPriority27761811 == null))
            {
                // The type list must stay in step with the parameter list of
                // SetNetworkTrafficPriority on INetwork.
                _SetNetworkTrafficPriority27761811 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "SetNetworkTrafficPriority", new System.Type[] {
                            typeof(System.Collections.Generic.List<Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType>)});
            }
            object scope = BeforeMethod(_SetNetworkTrafficPriority27761811);
            try
            {
                // The call returns void, so the after-hook runs only after the callee has finished
                // or thrown.
                CalleeContract.SetNetworkTrafficPriority(trafficTypeOrderedList);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///This function gets network Wifi Diags
        /// This is used to do Wifi networking diag
        /// </summary>
        public string GetNetworkWiFiDiags()
        {
            // Cache the MethodInfo object
            if ((_GetNetworkWiFiDiags61374101 == null))
            {
                _GetNetworkWiFiDiags61374101 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "GetNetworkWiFiDiags");
            }
            object scope = BeforeMethod(_GetNetworkWiFiDiags61374101);
            try
            {
                return CalleeContract.GetNetworkWiFiDiags();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///This function gets APSwitchGain Based on the SNR values from the driver
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.Network.APSwitchGainInfo GetAPSwitchGainInfo()
        {
            // Cache the MethodInfo object
            if ((_GetAPSwitchGainInfo22994985 == null))
            {
                _GetAPSwitchGainInfo22994985 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "GetAPSwitchGainInfo");
            }
            object scope = BeforeMethod(_GetAPSwitchGainInfo22994985);
            try
            {
                return CalleeContract.GetAPSwitchGainInfo();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///This function gets connected network SSID
        /// </summary>
        public System.Collections.Generic.List<string> GetConnectedNetworkSSID()
        {
            // Cache the MethodInfo object
            if ((_GetConnectedNetworkSSID51892879 == null))
            {
                _GetConnectedNetworkSSID51892879 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "GetConnectedNetworkSSID");
            }
            object scope = BeforeMethod(_GetConnectedNetworkSSID51892879);
            try
            {
                return CalleeContract.GetConnectedNetworkSSID();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///This function will check if dynamic band switch is capable.
        /// </summary>
        public bool IsDBSCapable()
        {
            // Cache the MethodInfo object
            if ((_IsDBSCapable25358087 == null))
            {
                _IsDBSCapable25358087 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "IsDBSCapable");
            }
            object scope = BeforeMethod(_IsDBSCapable25358087);
            try
            {
                return CalleeContract.IsDBSCapable();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///This function gets network context.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<NetworkContext> GetConnectedNetworks()
        {
            // Cache the MethodInfo object
            if ((_GetConnectedNetworks23025360 == null))
            {
                _GetConnectedNetworks23025360 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "GetConnectedNetworks");
            }
            object scope = BeforeMethod(_GetConnectedNetworks23025360);
            try
            {
                return CalleeContract.GetConnectedNetworks();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///Retrieve the history of Network Context based on 
        ///Network Context's create time (Earliest Time first in ascending order)
        /// param[in]  : None
        /// param[out] : returns all the network context as IReadOnlyList upon success
        /// returns    : returns an empty IReadOnlyList upon failure or if there are no network context history.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<NetworkContext> GetNetworkContextHistory()
        {
            // Cache the MethodInfo object
            if ((_GetNetworkContextHistory38318892 == null))
            {
                _GetNetworkContextHistory38318892 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "GetNetworkContextHistory");
            }
            object scope = BeforeMethod(_GetNetworkContextHistory38318892);
            try
            {
                // Passes through whatever the callee returns; per the contract an empty list, not
                // null, signals failure or no history.
                return CalleeContract.GetNetworkContextHistory();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///Clear any or all of Network Context history that has been collected previously.
        ///The cleared history may or may not contain anything.
        /// param[in]  : None
        /// param[out] : None
        /// returns    : Function does not return anything.
        /// </summary>
        public void ClearNetworkContextHistory()
        {
            // Cache the MethodInfo object
            if ((_ClearNetworkContextHistory10761562 == null))
            {
                _ClearNetworkContextHistory10761562 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "ClearNetworkContextHistory");
            }
            object scope = BeforeMethod(_ClearNetworkContextHistory10761562);
            try
            {
                CalleeContract.ClearNetworkContextHistory();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        ///Remove specific entry of Network Context history based on NetworkID
        /// param[in]  : string NetworkID - input to indicate remove specific network id from list
        /// param[out] : returns bool
        /// returns    : returns true on Success, false on Failure.
        /// </summary>
        public bool RemoveNetworkContext(string NetworkID)
        {
            // Cache the MethodInfo object
            if ((_RemoveNetworkContext44930714 == null))
            {
                // Only the method is looked up by its string type; the NetworkID value itself is
                // never inspected here and reaches the callee as is.
                _RemoveNetworkContext44930714 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "RemoveNetworkContext", new System.Type[] {
                            typeof(string)});
            }
            object scope = BeforeMethod(_RemoveNetworkContext44930714);
            try
            {
                return CalleeContract.RemoveNetworkContext(NetworkID);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// Comes from IContract rather than INetwork, so the call goes through an explicit cast of
        /// the callee.
        /// </summary>
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // Cache the MethodInfo object
            if ((_OnUserAction21036991 == null))
            {
                // Looked up on INetwork even though the member is declared on IContract;
                // GetMethodInfo has to resolve inherited interface members for this to work.
                _OnUserAction21036991 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "OnUserAction", new System.Type[] {
                            typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            object scope = BeforeMethod(_OnUserAction21036991);
            try
            {
                ((IContract)(CalleeContract)).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// Also an IContract member, forwarded through the same cast; the state comes straight from
        /// the plugin.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            // Cache the MethodInfo object
            if ((_GetPluginState33572147 == null))
            {
                // The name is passed as a string, so renaming GetPluginState on IContract breaks
                // this lookup without any compile error.
                _GetPluginState33572147 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Network.INetwork), "GetPluginState");
            }
            object scope = BeforeMethod(_GetPluginState33572147);
            try
            {
                return ((IContract)(CalleeContract)).GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
}

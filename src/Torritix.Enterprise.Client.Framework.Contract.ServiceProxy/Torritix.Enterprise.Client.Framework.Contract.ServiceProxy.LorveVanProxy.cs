/*
 * Each method resolves its MethodInfo once into a static field of this class and passes it to
 * BeforeMethod. The scope that BeforeMethod returns is handed to AfterMethod in a finally block,
 * so it closes whether the callee returns or throws. Arguments and results, including string
 * arrays, strings and bools, cross the proxy unchanged. Calls made before a first lookup completes
 * on another thread may repeat the lookup, since the null check takes no lock.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using global::System;
    using global::System.Reflection;
    using global::System.Collections.Generic;
    using global::Torritix.Enterprise.Client.Framework.Contract.LorveVan;

    /// <summary>
    /// Forwards each ILorveVan call to the callee inside the shared
    /// BeforeMethod and AfterMethod bracket.
    /// </summary>
    internal sealed class LorveVanProxy : Proxy<ILorveVan>, ILorveVan
    {
        /// <summary>
        /// All three constructor arguments go to the Proxy base; this class never calls
        /// activateCallee itself.
        /// </summary>
        public LorveVanProxy(Type callerContractType, ILorveVan calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        /// <summary>
        /// Stays null until RetrieveBetaFeaturesList first runs; the lookup repeats for as long as
        /// GetMethodInfo keeps returning null.
        /// </summary>
        static MethodInfo _RetrieveBetaFeaturesList15473248;
        public string[] RetrieveBetaFeaturesList()
        {
            if (_RetrieveBetaFeaturesList15473248 == null)
            {
                _RetrieveBetaFeaturesList15473248 = GetMethodInfo(typeof(ILorveVan), "RetrieveBetaFeaturesList");
            }
            var scope = BeforeMethod(_RetrieveBetaFeaturesList15473248);
            try {
                // The array the callee returns reaches the caller as the same reference; a null or
                // empty array is passed back as is.
                return CalleeContract.RetrieveBetaFeaturesList();
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _SetGUIOnboardingComplete40728026;
        public void SetGUIOnboardingComplete(bool value)
        {
            if (_SetGUIOnboardingComplete40728026 == null)
            {
                // typeof(bool) in the array selects the overload with one bool parameter.
                _SetGUIOnboardingComplete40728026 = GetMethodInfo(typeof(ILorveVan), "SetGUIOnboardingComplete", new Type[] { typeof(bool) });
            }
            var scope = BeforeMethod(_SetGUIOnboardingComplete40728026);
            try {
                // The flag value is forwarded without change; whether it is stored is left to the
                // callee.
                CalleeContract.SetGUIOnboardingComplete(value);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _GetGUIOnboardingComplete44758919;
        public bool GetGUIOnboardingComplete()
        {
            if (_GetGUIOnboardingComplete44758919 == null)
            {
                _GetGUIOnboardingComplete44758919 = GetMethodInfo(typeof(ILorveVan), "GetGUIOnboardingComplete");
            }
            var scope = BeforeMethod(_GetGUIOnboardingComplete44758919);
            try {
                // The callee's bool is read first, then AfterMethod runs, then the value is
                // returned.
                return CalleeContract.GetGUIOnboardingComplete();
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _SetGUIFirstLaunchedFlag49263782;
        public void SetGUIFirstLaunchedFlag(bool value)
        {
            if (_SetGUIFirstLaunchedFlag49263782 == null)
            {
                _SetGUIFirstLaunchedFlag49263782 = GetMethodInfo(typeof(ILorveVan), "SetGUIFirstLaunchedFlag", new Type[] { typeof(bool) });
            }
            var scope = BeforeMethod(_SetGUIFirstLaunchedFlag49263782);
            try {
                // As with SetGUIOnboardingComplete, true and false both reach the callee
                // unchanged, and nothing is returned.
                CalleeContract.SetGUIFirstLaunchedFlag(value);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _GetGUIFirstLaunchedFlag16239223;
        public bool GetGUIFirstLaunchedFlag()
        {
            if (_GetGUIFirstLaunchedFlag16239223 == null)
            {
                _GetGUIFirstLaunchedFlag16239223 = GetMethodInfo(typeof(ILorveVan), "GetGUIFirstLaunchedFlag");
            }
            var scope = BeforeMethod(_GetGUIFirstLaunchedFlag16239223);
            try {
                // The answer comes straight from the callee, so the proxy cannot report a
                // different value.
                return CalleeContract.GetGUIFirstLaunchedFlag();
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _StartSSBTimer53304890;
        public void StartSSBTimer(string type, string id, int duration, bool overwrite)
        {
            if (_StartSSBTimer53304890 == null)
            {
                // Four parameter types, two strings, an int and a bool, match the StartSSBTimer
                // signature in order.
                _StartSSBTimer53304890 = GetMethodInfo(typeof(ILorveVan), "StartSSBTimer", new Type[] { typeof(string), typeof(string), typeof(int), typeof(bool) });
            }
            var scope = BeforeMethod(_StartSSBTimer53304890);
            try {
                // duration is an int and reaches the callee unchecked, so zero or negative values
                // are the callee's to handle; null type or id strings pass through too.
                CalleeContract.StartSSBTimer(type, id, duration, overwrite);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _ActionTriggered33922351;
        public bool ActionTriggered(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_ActionTriggered33922351 == null)
            {
                // ActionTriggered takes the same ActionInfo type as OnUserAction but is looked up
                // under its own name, so the two MethodInfo caches never collide.
                _ActionTriggered33922351 = GetMethodInfo(typeof(ILorveVan), "ActionTriggered", new Type[] { typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
            }
            var scope = BeforeMethod(_ActionTriggered33922351);
            try {
                // Unlike OnUserAction, this call goes through ILorveVan with no cast and returns
                // the callee's bool.
                return CalleeContract.ActionTriggered(actionInfo);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _IsInQuietPeriod41794709;
        public bool IsInQuietPeriod()
        {
            if (_IsInQuietPeriod41794709 == null)
            {
                _IsInQuietPeriod41794709 = GetMethodInfo(typeof(ILorveVan), "IsInQuietPeriod");
            }
            var scope = BeforeMethod(_IsInQuietPeriod41794709);
            try {
                // No parameters and no cast: the callee's IsInQuietPeriod result is returned after
                // AfterMethod runs.
                return CalleeContract.IsInQuietPeriod();
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _GetDPeMSDKPath28834222;
        public string GetDPeMSDKPath()
        {
            if (_GetDPeMSDKPath28834222 == null)
            {
                _GetDPeMSDKPath28834222 = GetMethodInfo(typeof(ILorveVan), "GetDPeMSDKPath");
            }
            var scope = BeforeMethod(_GetDPeMSDKPath28834222);
            try {
                // The path string from the callee is returned unchanged, including null.
                return CalleeContract.GetDPeMSDKPath();
            } finally {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// This field name matches fields in other proxies, but it holds the MethodInfo found on
        /// ILorveVan.
        /// </summary>
        static MethodInfo _OnUserAction55987251;
        public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction55987251 == null)
            {
                // The lookup names ILorveVan as the declaring type, though the call below is made
                // through IContract.
                _OnUserAction55987251 = GetMethodInfo(typeof(ILorveVan), "OnUserAction", new Type[] { typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
            }
            var scope = BeforeMethod(_OnUserAction55987251);
            // The IContract cast fails with InvalidCastException inside the try if the callee
            // lacks IContract, and AfterMethod still runs.
            try {
                ((global::Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).OnUserAction(actionInfo);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _GetPluginState9129730;
        public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState9129730 == null)
            {
                _GetPluginState9129730 = GetMethodInfo(typeof(ILorveVan), "GetPluginState");
            }
            var scope = BeforeMethod(_GetPluginState9129730);
            try {
                // GetPluginState is also reached through IContract; its result is captured before
                // AfterMethod and returned after it.
                return ((global::Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).GetPluginState();
            } finally {
                AfterMethod(scope);
            }
        }
    }
}

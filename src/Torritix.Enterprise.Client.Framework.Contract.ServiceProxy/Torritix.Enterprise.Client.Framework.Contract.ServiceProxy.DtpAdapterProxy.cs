/*
 * Wraps an IDtpAdapter callee so that each of its calls runs inside the Proxy base's BeforeMethod
 * and AfterMethod; these cover readiness checks, periodic and analytics collection requests, data
 * retrieval, one-off collection and subscriptions. Every method follows one pattern: look up its
 * MethodInfo on first use and keep it in a static field of this class, pass it to BeforeMethod,
 * forward the arguments to CalleeContract unchanged, and give the resulting scope to AfterMethod
 * in a finally block. The proxy keeps no other state and does not check arguments, so nulls, empty
 * lists and zero intervals reach the callee as given.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using global::System;
    using global::System.Reflection;
    using global::System.Collections.Generic;
    using global::Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;

    internal sealed class DtpAdapterProxy : Proxy<IDtpAdapter>, IDtpAdapter
    {
        /// <summary>
        /// Nothing in this class calls activateCallee; the base receives it with the other two
        /// arguments.
        /// </summary>
        public DtpAdapterProxy(Type callerContractType, IDtpAdapter calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        /// <summary>
        /// Each static cache belongs to DtpAdapterProxy alone, even where another proxy uses the
        /// same field name, and starts null until the first call.
        /// </summary>
        static MethodInfo _IsDtpReady13772729;
        public bool IsDtpReady()
        {
            if (_IsDtpReady13772729 == null)
            {
                // No Type array is passed because IsDtpReady takes no parameters.
                _IsDtpReady13772729 = GetMethodInfo(typeof(IDtpAdapter), "IsDtpReady");
            }
            var scope = BeforeMethod(_IsDtpReady13772729);
            try {
                // The callee's answer is captured, AfterMethod runs in the finally, and only then
                // does the caller get the bool.
                return CalleeContract.IsDtpReady();
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _IsDtpInstalled25957380;
        public bool IsDtpInstalled()
        {
            if (_IsDtpInstalled25957380 == null)
            {
                // Like every cache here, this one is written without a lock, so two first calls at
                // once can both run the lookup.
                _IsDtpInstalled25957380 = GetMethodInfo(typeof(IDtpAdapter), "IsDtpInstalled");
            }
            var scope = BeforeMethod(_IsDtpInstalled25957380);
            try {
                return CalleeContract.IsDtpInstalled();
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _RequestPeriodicCollections3780272;
        public bool RequestPeriodicCollections(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs)
        {
            if (_RequestPeriodicCollections3780272 == null)
            {
                // The four parameter types, Guid, List of Type, TimeSpan and uint, are listed in
                // declaration order to match the signature above.
                _RequestPeriodicCollections3780272 = GetMethodInfo(typeof(IDtpAdapter), "RequestPeriodicCollections", new Type[] { typeof(Guid), typeof(List<Type>), typeof(TimeSpan), typeof(uint) });
            }
            var scope = BeforeMethod(_RequestPeriodicCollections3780272);
            try {
                // intervalInSecs is a uint, so a negative interval cannot be passed; zero and any
                // requestDuration are forwarded without checks.
                return CalleeContract.RequestPeriodicCollections(appId, datatypeTypes, requestDuration, intervalInSecs);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _RetrievePeriodicCollectionData22723326;
        public List<StampedDatatypeItem> RetrievePeriodicCollectionData(Type datatypeTypes, DateTimeOffset fromTime, DateTimeOffset toTime)
        {
            if (_RetrievePeriodicCollectionData22723326 == null)
            {
                // The two DateTimeOffset entries correspond to fromTime and toTime; the proxy does
                // not check that fromTime precedes toTime.
                _RetrievePeriodicCollectionData22723326 = GetMethodInfo(typeof(IDtpAdapter), "RetrievePeriodicCollectionData", new Type[] { typeof(Type), typeof(DateTimeOffset), typeof(DateTimeOffset) });
            }
            var scope = BeforeMethod(_RetrievePeriodicCollectionData22723326);
            try {
                // The list returned by the callee is handed back as the same reference, with no
                // copy made here.
                return CalleeContract.RetrievePeriodicCollectionData(datatypeTypes, fromTime, toTime);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _CancelPeriodicRequests37143599;
        public void CancelPeriodicRequests(Guid appId, List<Type> datatypeTypes)
        {
            if (_CancelPeriodicRequests37143599 == null)
            {
                _CancelPeriodicRequests37143599 = GetMethodInfo(typeof(IDtpAdapter), "CancelPeriodicRequests", new Type[] { typeof(Guid), typeof(List<Type>) });
            }
            var scope = BeforeMethod(_CancelPeriodicRequests37143599);
            try {
                // A void forward: once the callee returns or throws, AfterMethod closes the scope
                // and nothing is returned.
                CalleeContract.CancelPeriodicRequests(appId, datatypeTypes);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _RequestPeriodicCollectionsForAnalytics59907457;
        public bool RequestPeriodicCollectionsForAnalytics(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs)
        {
            if (_RequestPeriodicCollectionsForAnalytics59907457 == null)
            {
                // The parameter types match RequestPeriodicCollections but the name differs, so
                // the lookup resolves a separate MethodInfo kept in its own field.
                _RequestPeriodicCollectionsForAnalytics59907457 = GetMethodInfo(typeof(IDtpAdapter), "RequestPeriodicCollectionsForAnalytics", new Type[] { typeof(Guid), typeof(List<Type>), typeof(TimeSpan), typeof(uint) });
            }
            var scope = BeforeMethod(_RequestPeriodicCollectionsForAnalytics59907457);
            try {
                return CalleeContract.RequestPeriodicCollectionsForAnalytics(appId, datatypeTypes, requestDuration, intervalInSecs);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _RetrieveAnalytics8577589;
        public List<StampedDatatypeItem> RetrieveAnalytics(Type datatypeTypes, DateTimeOffset fromTime, DateTimeOffset toTime)
        {
            if (_RetrieveAnalytics8577589 == null)
            {
                _RetrieveAnalytics8577589 = GetMethodInfo(typeof(IDtpAdapter), "RetrieveAnalytics", new Type[] { typeof(Type), typeof(DateTimeOffset), typeof(DateTimeOffset) });
            }
            var scope = BeforeMethod(_RetrieveAnalytics8577589);
            try {
                // Forwards the type and time bounds to the analytics retrieval on the callee in
                // the same way as RetrievePeriodicCollectionData.
                return CalleeContract.RetrieveAnalytics(datatypeTypes, fromTime, toTime);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _CancelPeriodicRequestsForAnalytics23459212;
        public void CancelPeriodicRequestsForAnalytics(Guid appId, List<Type> datatypeTypes)
        {
            if (_CancelPeriodicRequestsForAnalytics23459212 == null)
            {
                _CancelPeriodicRequestsForAnalytics23459212 = GetMethodInfo(typeof(IDtpAdapter), "CancelPeriodicRequestsForAnalytics", new Type[] { typeof(Guid), typeof(List<Type>) });
            }
            var scope = BeforeMethod(_CancelPeriodicRequestsForAnalytics23459212);
            try {
                // The proxy keeps no record of earlier requests, so which ones this cancels is
                // decided by the callee alone.
                CalleeContract.CancelPeriodicRequestsForAnalytics(appId, datatypeTypes);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _CollectData49545924;
        public List<StampedDatatypeItem> CollectData(Type datatypeTypes)
        {
            if (_CollectData49545924 == null)
            {
                _CollectData49545924 = GetMethodInfo(typeof(IDtpAdapter), "CollectData", new Type[] { typeof(Type) });
            }
            var scope = BeforeMethod(_CollectData49545924);
            try {
                // One Type is forwarded and the callee's list returned; BeforeMethod receives the
                // same cached MethodInfo on every call after the first.
                return CalleeContract.CollectData(datatypeTypes);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _Subscribe24542494;
        public bool Subscribe(Guid appId, Type pluginType, List<Type> datatypeTypes)
        {
            if (_Subscribe24542494 == null)
            {
                _Subscribe24542494 = GetMethodInfo(typeof(IDtpAdapter), "Subscribe", new Type[] { typeof(Guid), typeof(Type), typeof(List<Type>) });
            }
            var scope = BeforeMethod(_Subscribe24542494);
            try {
                // Subscribe takes a plugin Type besides the app Guid and datatype list, and all
                // three are forwarded in order.
                return CalleeContract.Subscribe(appId, pluginType, datatypeTypes);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _Unsubscribe1875930;
        public bool Unsubscribe(Guid appId, List<Type> datatypeTypes)
        {
            if (_Unsubscribe1875930 == null)
            {
                _Unsubscribe1875930 = GetMethodInfo(typeof(IDtpAdapter), "Unsubscribe", new Type[] { typeof(Guid), typeof(List<Type>) });
            }
            var scope = BeforeMethod(_Unsubscribe1875930);
            try {
                // The bool result of Unsubscribe comes straight from the callee.
                return CalleeContract.Unsubscribe(appId, datatypeTypes);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _OnUserAction55987251;
        public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction55987251 == null)
            {
                _OnUserAction55987251 = GetMethodInfo(typeof(IDtpAdapter), "OnUserAction", new Type[] { typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
            }
            var scope = BeforeMethod(_OnUserAction55987251);
            // The IContract cast reaches OnUserAction on the callee, and throws
            // InvalidCastException inside the try if the callee lacks IContract.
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
                _GetPluginState9129730 = GetMethodInfo(typeof(IDtpAdapter), "GetPluginState");
            }
            var scope = BeforeMethod(_GetPluginState9129730);
            try {
                // GetPluginState is likewise called through IContract; its result is returned
                // after AfterMethod has run.
                return ((global::Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).GetPluginState();
            } finally {
                AfterMethod(scope);
            }
        }
    }
}

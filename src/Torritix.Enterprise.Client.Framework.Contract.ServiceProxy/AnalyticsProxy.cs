/*
 * Forwards each analytics and shared contract method it implements to a wrapped callee object, and
 * brackets every forwarded call with a scope that BeforeMethod in the Proxy base class opens and
 * AfterMethod closes. Each method first resolves its own reflection MethodInfo once and caches it
 * in a static field shared by all proxy instances. It then hands that MethodInfo to BeforeMethod,
 * so the base class knows which contract member is being entered. The callee's return value or
 * exception passes straight back to the caller. Every method runs the same steps in the same
 * order: lookup, BeforeMethod, callee call, then AfterMethod in a finally block.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    /// <summary>
    /// Serializable proxy for 
    /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics" />
    /// </summary>
    internal sealed class AnalyticsProxy : Torritix.Enterprise.Client.Framework.Contract.ServiceProxy.Proxy<Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics>, Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics, Torritix.Enterprise.Client.Framework.Contract.IContract
    {
        /// <summary>
        /// All three arguments go unchanged to the Proxy base constructor. This class keeps no
        /// instance state of its own, only static MethodInfo caches, so CalleeContract,
        /// BeforeMethod and AfterMethod used below all come from the base.
        /// </summary>
        public AnalyticsProxy(System.Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics calleeContract, System.Action<System.Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        {
        }
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.GetDataProviderStatus()" />
        /// </summary>
    #region GetDataProviderStatus()
        private static System.Reflection.MethodInfo _GetDataProviderStatus24172319;
        public Torritix.Enterprise.Client.Framework.Contract.Analytics.DataProviderStatus GetDataProviderStatus()
        {
            // The null check runs the reflection lookup only when the field is still empty,
            // normally on the first call. Static fields are shared by every instance of the class,
            // so later calls on any proxy instance reuse the stored MethodInfo. There is no
            // synchronization here, so concurrent first calls may each run the lookup before one
            // result stays stored.
            if (_GetDataProviderStatus24172319 == null)
            {
                // The lookup is given the interface type and the member name. In the methods that
                // take parameters, it also gets each parameter type in declaration order, which
                // picks out one exact signature.
                _GetDataProviderStatus24172319 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "GetDataProviderStatus");
            }

            // The scope that BeforeMethod returns is the only value handed to AfterMethod, which
            // pairs the two calls per invocation. BeforeMethod sits outside the try, so if it
            // throws, AfterMethod does not run, since no scope exists yet.
            var scope = BeforeMethod(_GetDataProviderStatus24172319);
            try
            {
                // The callee's result is evaluated first. The finally block then runs AfterMethod,
                // and only after that does the value reach the caller.
                return CalleeContract.GetDataProviderStatus();
            }
            finally
            {
                // Because it sits in a finally block, AfterMethod closes the scope whether the
                // callee returns or throws. By C# rules, an exception thrown by AfterMethod itself
                // replaces any exception the callee raised.
                AfterMethod(scope);
            }
        }
    #endregion GetDataProviderStatus()
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.StartWorkloadAnalysis(System.UInt32)" />
        /// </summary>
    #region StartWorkloadAnalysis(System.UInt32)
        private static System.Reflection.MethodInfo _StartWorkloadAnalysis34419054;
        public void StartWorkloadAnalysis(uint duration)
        {
            if (_StartWorkloadAnalysis34419054 == null)
            {
                // The single typeof(System.UInt32) entry describes the parameter list of
                // StartWorkloadAnalysis. If the interface signature changes, for example to a
                // ulong duration, this type list must be changed to match.
                _StartWorkloadAnalysis34419054 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "StartWorkloadAnalysis", typeof(System.UInt32));
            }

            var scope = BeforeMethod(_StartWorkloadAnalysis34419054);
            try
            {
                // The duration is forwarded without checks. Because it is a uint it cannot be
                // negative, so 0 is the smallest value the callee can receive.
                CalleeContract.StartWorkloadAnalysis(duration);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion StartWorkloadAnalysis(System.UInt32)
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.StopWorkloadAnalysis()" />
        /// </summary>
    #region StopWorkloadAnalysis()
        private static System.Reflection.MethodInfo _StopWorkloadAnalysis16626286;
        /// <summary>
        /// This method has its own static MethodInfo field, so each member's lookup is cached
        /// independently of the others.
        /// </summary>
        public void StopWorkloadAnalysis()
        {
            if (_StopWorkloadAnalysis16626286 == null)
            {
                _StopWorkloadAnalysis16626286 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "StopWorkloadAnalysis");
            }

            var scope = BeforeMethod(_StopWorkloadAnalysis16626286);
            try
            {
                CalleeContract.StopWorkloadAnalysis();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion StopWorkloadAnalysis()
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.IsWorkloadAnalysisRunning()" />
        /// </summary>
    #region IsWorkloadAnalysisRunning()
        private static System.Reflection.MethodInfo _IsWorkloadAnalysisRunning16203617;
        public bool IsWorkloadAnalysisRunning()
        {
            if (_IsWorkloadAnalysisRunning16203617 == null)
            {
                _IsWorkloadAnalysisRunning16203617 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "IsWorkloadAnalysisRunning");
            }

            var scope = BeforeMethod(_IsWorkloadAnalysisRunning16203617);
            try
            {
                // The bool comes straight from the callee and the proxy keeps no copy of it, so
                // each call reflects the callee's state at that moment.
                return CalleeContract.IsWorkloadAnalysisRunning();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion IsWorkloadAnalysisRunning()
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.StartSystemAnalysis(System.UInt32, System.UInt32)" />
        /// </summary>
    #region StartSystemAnalysis(System.UInt32, System.UInt32)
        private static System.Reflection.MethodInfo _StartSystemAnalysis28427654;
        public void StartSystemAnalysis(uint frequency, uint reportCount)
        {
            if (_StartSystemAnalysis28427654 == null)
            {
                // The two typeof(System.UInt32) entries stand for frequency and reportCount, in
                // that order. Both have the same type, so swapping the two arguments in the
                // forwarded call would still compile and still match this lookup.
                _StartSystemAnalysis28427654 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "StartSystemAnalysis", typeof(System.UInt32), typeof(System.UInt32));
            }

            var scope = BeforeMethod(_StartSystemAnalysis28427654);
            try
            {
                // Arguments reach the callee in declaration order, frequency first and then
                // reportCount, with no range checks in the proxy. Zero is allowed for both.
                CalleeContract.StartSystemAnalysis(frequency, reportCount);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion StartSystemAnalysis(System.UInt32, System.UInt32)
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.StopSystemAnalysis()" />
        /// </summary>
    #region StopSystemAnalysis()
        private static System.Reflection.MethodInfo _StopSystemAnalysis23411229;
        public void StopSystemAnalysis()
        {
            if (_StopSystemAnalysis23411229 == null)
            {
                // This is the parameterless lookup, so only the interface type and member name are
                // passed.
                _StopSystemAnalysis23411229 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "StopSystemAnalysis");
            }

            var scope = BeforeMethod(_StopSystemAnalysis23411229);
            try
            {
                CalleeContract.StopSystemAnalysis();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion StopSystemAnalysis()
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.IsSystemAnalysisRunning()" />
        /// </summary>
    #region IsSystemAnalysisRunning()
        private static System.Reflection.MethodInfo _IsSystemAnalysisRunning57055846;
        /// <summary>
        /// As with IsWorkloadAnalysisRunning, the callee computes the answer on every call, and the
        /// scope is closed before the bool is returned.
        /// </summary>
        public bool IsSystemAnalysisRunning()
        {
            if (_IsSystemAnalysisRunning57055846 == null)
            {
                _IsSystemAnalysisRunning57055846 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "IsSystemAnalysisRunning");
            }

            var scope = BeforeMethod(_IsSystemAnalysisRunning57055846);
            try
            {
                return CalleeContract.IsSystemAnalysisRunning();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion IsSystemAnalysisRunning()
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.GetAllProcessorInformation()" />
        /// </summary>
    #region GetAllProcessorInformation()
        private static System.Reflection.MethodInfo _GetAllProcessorInformation65334176;
        /// <summary>
        /// Whatever the callee returns, including null, is handed back without being inspected or
        /// wrapped.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.Analytics.ProcessorInformation GetAllProcessorInformation()
        {
            if (_GetAllProcessorInformation65334176 == null)
            {
                _GetAllProcessorInformation65334176 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "GetAllProcessorInformation");
            }

            var scope = BeforeMethod(_GetAllProcessorInformation65334176);
            try
            {
                return CalleeContract.GetAllProcessorInformation();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion GetAllProcessorInformation()
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.GetSystemInformation()" />
        /// </summary>
    #region GetSystemInformation()
        private static System.Reflection.MethodInfo _GetSystemInformation12991245;
        /// <summary>
        /// The return type lives in the DtpAdapter namespace rather than Analytics. The MethodInfo
        /// is still looked up on the analytics interface type.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.SystemInformation GetSystemInformation()
        {
            if (_GetSystemInformation12991245 == null)
            {
                _GetSystemInformation12991245 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "GetSystemInformation");
            }

            var scope = BeforeMethod(_GetSystemInformation12991245);
            try
            {
                return CalleeContract.GetSystemInformation();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion GetSystemInformation()
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.GetWorkloadReport()" />
        /// </summary>
    #region GetWorkloadReport()
        private static System.Reflection.MethodInfo _GetWorkloadReport61119980;
        /// <summary>
        /// The report string comes back exactly as the callee produced it, and a null result passes
        /// through unchanged.
        /// </summary>
        public string GetWorkloadReport()
        {
            if (_GetWorkloadReport61119980 == null)
            {
                _GetWorkloadReport61119980 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "GetWorkloadReport");
            }

            var scope = BeforeMethod(_GetWorkloadReport61119980);
            try
            {
                return CalleeContract.GetWorkloadReport();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion GetWorkloadReport()
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.GetSystemReports()" />
        /// </summary>
    #region GetSystemReports()
        private static System.Reflection.MethodInfo _GetSystemReports15413629;
        /// <summary>
        /// The list reference from the callee is returned directly, so the proxy adds no filtering
        /// or wrapping.
        /// </summary>
        public System.Collections.Generic.List<Torritix.Enterprise.Client.Framework.Contract.Analytics.SystemReport> GetSystemReports()
        {
            if (_GetSystemReports15413629 == null)
            {
                _GetSystemReports15413629 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "GetSystemReports");
            }

            var scope = BeforeMethod(_GetSystemReports15413629);
            try
            {
                return CalleeContract.GetSystemReports();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion GetSystemReports()
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.GetWorkloadAnalysisInfo()" />
        /// </summary>
    #region GetWorkloadAnalysisInfo()
        private static System.Reflection.MethodInfo _GetWorkloadAnalysisInfo1252096;
        public Torritix.Enterprise.Client.Framework.Contract.Analytics.WorkloadAnalysisInfo GetWorkloadAnalysisInfo()
        {
            if (_GetWorkloadAnalysisInfo1252096 == null)
            {
                // This lookup follows the same pattern as the other parameterless members, with
                // its own cache field.
                _GetWorkloadAnalysisInfo1252096 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "GetWorkloadAnalysisInfo");
            }

            var scope = BeforeMethod(_GetWorkloadAnalysisInfo1252096);
            try
            {
                return CalleeContract.GetWorkloadAnalysisInfo();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion GetWorkloadAnalysisInfo()
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics.GetSystemAnalysisInfo()" />
        /// </summary>
    #region GetSystemAnalysisInfo()
        private static System.Reflection.MethodInfo _GetSystemAnalysisInfo16811957;
        public Torritix.Enterprise.Client.Framework.Contract.Analytics.SystemAnalysisInfo GetSystemAnalysisInfo()
        {
            if (_GetSystemAnalysisInfo16811957 == null)
            {
                // As with the workload info getter, this lookup has its own static field and runs
                // again only while that field is null.
                _GetSystemAnalysisInfo16811957 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "GetSystemAnalysisInfo");
            }

            var scope = BeforeMethod(_GetSystemAnalysisInfo16811957);
            try
            {
                return CalleeContract.GetSystemAnalysisInfo();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion GetSystemAnalysisInfo()
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.IContract.OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)" />
        /// </summary>
    #region OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)
        private static System.Reflection.MethodInfo _OnUserAction50857892;
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction50857892 == null)
            {
                // This member belongs to IContract, yet the lookup still passes the analytics
                // interface type, with ActionInfo as the single parameter type. The forwarding
                // call below casts CalleeContract to IContract explicitly to reach the interface
                // member. By C# rules that cast throws InvalidCastException if the callee does not
                // implement IContract.
                _OnUserAction50857892 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "OnUserAction", typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo));
            }

            // The scope opens before the cast, so if the cast fails, the exception still passes
            // through the finally block and AfterMethod closes the scope.
            var scope = BeforeMethod(_OnUserAction50857892);
            try
            {
            ((Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    #endregion OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)
        /// <summary>
        /// Serializable proxy for 
        /// <see cref="Torritix.Enterprise.Client.Framework.Contract.IContract.GetPluginState()" />
        /// </summary>
    #region GetPluginState()
        private static System.Reflection.MethodInfo _GetPluginState62084661;
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState62084661 == null)
            {
                _GetPluginState62084661 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Analytics.IAnalytics), "GetPluginState");
            }

            var scope = BeforeMethod(_GetPluginState62084661);
            try
            {
            // The explicit IContract cast works the same way as in OnUserAction. It happens inside
            // the try, so a failed cast still leaves AfterMethod to run.
            return ((Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                // This is the last scope close in the class. Every forwarded method ends with this
                // same finally block, which keeps the BeforeMethod and AfterMethod calls balanced.
                AfterMethod(scope);
            }
        }
    #endregion GetPluginState()
    }
}

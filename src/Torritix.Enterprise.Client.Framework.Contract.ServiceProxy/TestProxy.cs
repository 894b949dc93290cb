/*
 * Forwards every ITest call to a wrapped implementation while letting the base Proxy<ITest> run
 * code before and after it. Each method follows one sequence. On its first call it looks up its
 * own ITest MethodInfo by name and parameter types and stores it in a static field. It then calls
 * BeforeMethod with that MethodInfo and invokes the same method on CalleeContract with the
 * caller's arguments. Finally it hands the scope object from BeforeMethod to AfterMethod, even if
 * the callee throws. Return values pass back untouched, and only OnUserAction and GetPluginState
 * go through an IContract cast.
 */
using System;
using System.Reflection;

using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Test;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    /// <summary>
    /// ITest proxy
    /// </summary>
    internal sealed class TestProxy : Proxy<ITest>, ITest
    {
        /// <summary>
        /// Static MethodInfo caches, one per wrapped method, shared by every TestProxy instance;
        /// each stays null until its method is first called and is never reset here. They are
        /// distinct from the TelemetryProxy fields with the same names, because static fields
        /// belong to their declaring class.
        /// </summary>
        private static MethodInfo _TakeArguments52577437 = null;
        private static MethodInfo _TakeArgumentsWithResult18908226 = null;
        private static MethodInfo _ReportPluginInvocationError5251673 = null;
        private static MethodInfo _ReportBlockedState60562466 = null;
        private static MethodInfo _ReportSoftDependencyFailureState42563292 = null;
        private static MethodInfo _ReportHardDependencyFailureState34881481 = null;
        private static MethodInfo _NotifyOthers44862504 = null;
        private static MethodInfo _NotifyOtherOne55802169 = null;
        private static MethodInfo _NotifySome30944316 = null;
        private static MethodInfo _SendMessage3461745 = null;
        private static MethodInfo _OnUserAction51093783 = null;
        private static MethodInfo _GetPluginState21222768 = null;

        /// <summary>
        /// Hands the caller's contract type, the ITest implementation and the activation callback
        /// to Proxy&lt;ITest&gt; without change.
        /// </summary>
        public TestProxy(Type callerContractType,
                        ITest calleeContract,
                        Action<Type> activateCallee) :
            base(callerContractType, calleeContract, activateCallee)
        {
        }

        public void TakeArguments(System.Guid id, int intValue, string stringValue, string anotherString, Torritix.Enterprise.Client.Framework.Contract.Test.SimpleData simpleData, Torritix.Enterprise.Client.Framework.Contract.Test.SimpleData anotherData)
        {
            // The reflection lookup runs only while the cache is null; every later call reuses the
            // stored MethodInfo.
            if (_TakeArguments52577437 == null)
            {
                // All six parameter types are listed in declaration order so the lookup matches
                // TakeArguments by its full signature; if the interface's parameters change, this
                // list has to change with them.
                _TakeArguments52577437 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Test.ITest), "TakeArguments", typeof(System.Guid), typeof(int), typeof(string), typeof(string), typeof(Torritix.Enterprise.Client.Framework.Contract.Test.SimpleData), typeof(Torritix.Enterprise.Client.Framework.Contract.Test.SimpleData));
            }

            // Called before the try so that AfterMethod is paired only with a scope that
            // BeforeMethod actually returned.
            object scope = BeforeMethod(_TakeArguments52577437);

            try
            {
                // Arguments are passed through unchanged and in the same order, including both
                // SimpleData values.
                CalleeContract.TakeArguments(id, intValue, stringValue, anotherString, simpleData, anotherData);
            }
            finally
            {
                // finally makes AfterMethod run even when the callee throws; the exception itself
                // still reaches the caller.
                AfterMethod(scope);
            }
        }

        public System.Int64 TakeArgumentsWithResult(double doubleValue)
        {
            if (_TakeArgumentsWithResult18908226 == null)
            {
                // typeof(double) selects the signature with one double parameter.
                _TakeArgumentsWithResult18908226 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Test.ITest), "TakeArgumentsWithResult", typeof(double));
            }

            object scope = BeforeMethod(_TakeArgumentsWithResult18908226);

            try
            {
                // The Int64 result is returned from inside the try, so AfterMethod runs after the
                // value is computed but before the caller receives it.
                return CalleeContract.TakeArgumentsWithResult(doubleValue);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public void ReportPluginInvocationError()
        {
            if (_ReportPluginInvocationError5251673 == null)
            {
                // No parameter types are passed here, which matches the method's empty parameter
                // list.
                _ReportPluginInvocationError5251673 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Test.ITest), "ReportPluginInvocationError");
            }

            object scope = BeforeMethod(_ReportPluginInvocationError5251673);

            try
            {
                // This is a void method, so nothing is returned, but the before and after
                // bracketing is the same as for methods with results.
                CalleeContract.ReportPluginInvocationError();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public void ReportBlockedState()
        {
            if (_ReportBlockedState60562466 == null)
            {
                // ReportBlockedState and the two dependency-failure methods below differ only in
                // name and cache field. Each needs its own field so that a MethodInfo cached for
                // one member is never passed to BeforeMethod for another.
                _ReportBlockedState60562466 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Test.ITest), "ReportBlockedState");
            }

            object scope = BeforeMethod(_ReportBlockedState60562466);

            try
            {
                CalleeContract.ReportBlockedState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public void ReportSoftDependencyFailureState()
        {
            if (_ReportSoftDependencyFailureState42563292 == null)
            {
                _ReportSoftDependencyFailureState42563292 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Test.ITest), "ReportSoftDependencyFailureState");
            }

            object scope = BeforeMethod(_ReportSoftDependencyFailureState42563292);

            try
            {
                // As with the other forwarders, the proxy adds no logic of its own around the
                // callee's call.
                CalleeContract.ReportSoftDependencyFailureState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public void ReportHardDependencyFailureState()
        {
            if (_ReportHardDependencyFailureState34881481 == null)
            {
                _ReportHardDependencyFailureState34881481 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Test.ITest), "ReportHardDependencyFailureState");
            }

            object scope = BeforeMethod(_ReportHardDependencyFailureState34881481);

            try
            {
                // Any exception thrown here skips nothing but the rest of the try; the finally
                // below still runs.
                CalleeContract.ReportHardDependencyFailureState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public void NotifyOthers()
        {
            if (_NotifyOthers44862504 == null)
            {
                _NotifyOthers44862504 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Test.ITest), "NotifyOthers");
            }

            object scope = BeforeMethod(_NotifyOthers44862504);

            try
            {
                // NotifyOthers, NotifyOtherOne and NotifySome are forwarded without arguments;
                // whatever they do is done by CalleeContract, not by this proxy.
                CalleeContract.NotifyOthers();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public void NotifyOtherOne()
        {
            if (_NotifyOtherOne55802169 == null)
            {
                _NotifyOtherOne55802169 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Test.ITest), "NotifyOtherOne");
            }

            object scope = BeforeMethod(_NotifyOtherOne55802169);

            try
            {
                // The callee is invoked exactly once per proxy call.
                CalleeContract.NotifyOtherOne();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public void NotifySome()
        {
            if (_NotifySome30944316 == null)
            {
                _NotifySome30944316 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Test.ITest), "NotifySome");
            }

            object scope = BeforeMethod(_NotifySome30944316);

            try
            {
                // Both the return and the exception paths of this call lead through AfterMethod
                // below.
                CalleeContract.NotifySome();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public void SendMessage()
        {
            if (_SendMessage3461745 == null)
            {
                // Like every lookup in this class, this resolves against ITest using the fully
                // qualified interface type.
                _SendMessage3461745 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Test.ITest), "SendMessage");
            }

            object scope = BeforeMethod(_SendMessage3461745);

            try
            {
                CalleeContract.SendMessage();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            if (_OnUserAction51093783 == null)
            {
                // The MethodInfo comes from ITest, even though the call below goes through the
                // IContract cast.
                _OnUserAction51093783 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Test.ITest), "OnUserAction", typeof(ActionInfo));
            }

            object scope = BeforeMethod(_OnUserAction51093783);

            // Casting CalleeContract to IContract invokes the member as IContract declares it.
            try
            {
                ((Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public PluginStateInfo GetPluginState()
        {
            if (_GetPluginState21222768 == null)
            {
                _GetPluginState21222768 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Test.ITest), "GetPluginState");
            }

            object scope = BeforeMethod(_GetPluginState21222768);

            try
            {
                // The PluginStateInfo is handed back unchanged once AfterMethod(scope) has
                // completed.
                return ((Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
}

/*
 * Forwards IUpdate calls to the callee through the same Proxy<IUpdate> bracket: cached MethodInfo,
 * BeforeMethod, the forwarded call, then AfterMethod in a finally block. Its static MethodInfo
 * fields are separate from same-named fields in other proxy classes, because static fields belong
 * to each class. They are resolved against IUpdate.
 */
using System;
using System.Reflection;

using Torritix.Enterprise.Client.Framework.Contract.Update;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.Common;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class UpdateProxy : Proxy<IUpdate>, IUpdate
    {
        /// <summary>
        /// Each field caches one IUpdate method, starts as null and is filled on the first call of
        /// that method.
        /// </summary>
        private static MethodInfo _StartDownloadAndInstallUpdate65354458;
        private static MethodInfo _IsUpdateAvailable39128909;
        private static MethodInfo _SetDeferredInstallation39914738;
        private static MethodInfo _OnUserAction12885506;
        private static MethodInfo _GetPluginState41652709;

        /// <summary>
        /// Matches the (Type, contract, Action&lt;Type&gt;) signature that ContractProxyManager
        /// looks up when building the factory.
        /// </summary>
        public UpdateProxy(Type callerContractType, IUpdate calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public bool StartDownloadAndInstallUpdate()
        {
            if (_StartDownloadAndInstallUpdate65354458 == null)
            {
                _StartDownloadAndInstallUpdate65354458 = GetMethodInfo(typeof(IUpdate), "StartDownloadAndInstallUpdate");
            }
            // BeforeMethod is called outside the try, so a failure during activation means the
            // callee is not called and nothing is disposed.
            var scope = BeforeMethod(_StartDownloadAndInstallUpdate65354458);
            try
            {
                return CalleeContract.StartDownloadAndInstallUpdate();
            }
            finally
            {
                // The finally runs after the callee returns and before its bool reaches the
                // caller.
                AfterMethod(scope);
            }
        }
        public bool IsUpdateAvailable()
        {
            if (_IsUpdateAvailable39128909 == null)
            {
                _IsUpdateAvailable39128909 = GetMethodInfo(typeof(IUpdate), "IsUpdateAvailable");
            }
            var scope = BeforeMethod(_IsUpdateAvailable39128909);
            try
            {
                return CalleeContract.IsUpdateAvailable();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public void SetDeferredInstallation(bool value)
        {
            if (_SetDeferredInstallation39914738 == null)
            {
                // A single bool type selects this overload; the call is void, so nothing is
                // returned.
                _SetDeferredInstallation39914738 = GetMethodInfo(typeof(IUpdate), "SetDeferredInstallation", typeof(bool));
            }
            var scope = BeforeMethod(_SetDeferredInstallation39914738);
            try
            {
                CalleeContract.SetDeferredInstallation(value);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public void OnUserAction(ActionInfo actionInfo)
        {
            if (_OnUserAction12885506 == null)
            {
                // The lookup searches IUpdate and the interfaces it inherits, not IToast, even
                // though the field name matches the one in ToastProxy.
                _OnUserAction12885506 = GetMethodInfo(typeof(IUpdate), "OnUserAction", typeof(ActionInfo));
            }
            var scope = BeforeMethod(_OnUserAction12885506);
            try
            {
                CalleeContract.OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public PluginStateInfo GetPluginState()
        {
            if (_GetPluginState41652709 == null)
            {
                // The declaring type of the resolved method decides whether BeforeMethod activates
                // the callee.
                _GetPluginState41652709 = GetMethodInfo(typeof(IUpdate), "GetPluginState");
            }
            var scope = BeforeMethod(_GetPluginState41652709);
            try
            {
                return CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
}

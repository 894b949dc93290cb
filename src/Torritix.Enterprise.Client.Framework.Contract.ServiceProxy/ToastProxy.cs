/*
 * Wraps an IToast callee so that every IToast call passes through the Proxy<IToast> bracket. Each
 * call resolves the method's MethodInfo, calls BeforeMethod to activate the callee and open a
 * request context for the caller, and forwards the call with its arguments unchanged. A finally
 * block then disposes that context. Each method keeps its MethodInfo in its own static field,
 * resolved on first use and shared by all ToastProxy instances. The callee's results, including
 * lists and collections, are returned as the same references without change.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.Common;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class ToastProxy : Proxy<IToast>, IToast
    {
        /// <summary>
        /// One cache slot per forwarded method, null until the first call of that method fills it
        /// through GetMethodInfo. Because the slots are static, each is filled once per process
        /// rather than once per proxy instance.
        /// </summary>
        private static MethodInfo _RemoveToastFromActionCenterByFriendlyName24106842;
        private static MethodInfo _RemoveOverlayDialogByFriendlyName18708087;
        private static MethodInfo _GetList31775399;
        private static MethodInfo _Add34014505;
        private static MethodInfo _RemoveById57507645;
        private static MethodInfo _RemoveByContractName18307619;
        private static MethodInfo _RemoveAll61222683;
        private static MethodInfo _ActionTriggered17506148;
        private static MethodInfo _DisableByFriendlyName55825472;
        private static MethodInfo _DisableByFriendlyNames43482862;
        private static MethodInfo _EnableByFriendlyName33806510;
        private static MethodInfo _EnableByFriendlyNames664256;
        private static MethodInfo _EnableAllFriendlyNamesByContractName28059235;
        private static MethodInfo _DisableByContractName15283417;
        private static MethodInfo _EnableByContractName38479713;
        private static MethodInfo _EnableAll26435387;
        private static MethodInfo _GetAllDisabledFriendlyName25675175;
        private static MethodInfo _GetAllDisabledFriendlyNameByContractName48221156;
        private static MethodInfo _GetAllDisabledContractName38890292;
        private static MethodInfo _GetGlobalNotificationsEnabled29238486;
        private static MethodInfo _SetGlobalNotificationsEnabled8389130;
        private static MethodInfo _OnUserAction12885506;
        private static MethodInfo _GetPluginState41652709;

        /// <summary>
        /// Public, so ContractProxyManager's compiled factory can find it by its (Type, IToast,
        /// Action&lt;Type&gt;) signature; it only hands the values to the base.
        /// </summary>
        public ToastProxy(Type callerContractType, IToast calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        /// <summary>
        /// The first call resolves the single-string overload of this name from IToast, and later
        /// calls reuse the cached MethodInfo.
        /// </summary>
        public ToastAddRemoveResult RemoveToastFromActionCenterByFriendlyName(string friendlyName)
        {
            if (_RemoveToastFromActionCenterByFriendlyName24106842 == null)
            {
                // The lookup runs before BeforeMethod. If IToast has no match, ArgumentException
                // is thrown before any activation or context creation.
                _RemoveToastFromActionCenterByFriendlyName24106842 = GetMethodInfo(typeof(IToast), "RemoveToastFromActionCenterByFriendlyName", typeof(string));
            }
            // BeforeMethod is called outside the try. If activation or context creation throws,
            // the callee is not called and there is no scope for AfterMethod to dispose.
            var scope = BeforeMethod(_RemoveToastFromActionCenterByFriendlyName24106842);
            try
            {
                return CalleeContract.RemoveToastFromActionCenterByFriendlyName(friendlyName);
            }
            finally
            {
                // The finally runs whether the callee returns or throws, so the context opened
                // above is disposed on both paths.
                AfterMethod(scope);
            }
        }
        /// <summary>
        /// Same bracket as above, for overlay dialogs. The friendly name is forwarded without
        /// checks, so how it is handled is left to the callee.
        /// </summary>
        public ToastAddRemoveResult RemoveOverlayDialogByFriendlyName(string friendlyName)
        {
            if (_RemoveOverlayDialogByFriendlyName18708087 == null)
            {
                _RemoveOverlayDialogByFriendlyName18708087 = GetMethodInfo(typeof(IToast), "RemoveOverlayDialogByFriendlyName", typeof(string));
            }
            var scope = BeforeMethod(_RemoveOverlayDialogByFriendlyName18708087);
            try
            {
                return CalleeContract.RemoveOverlayDialogByFriendlyName(friendlyName);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public IReadOnlyCollection<ToastNotificationModel> GetList()
        {
            if (_GetList31775399 == null)
            {
                // With no parameter types the params array is empty, so only a parameterless
                // GetList matches.
                _GetList31775399 = GetMethodInfo(typeof(IToast), "GetList");
            }
            var scope = BeforeMethod(_GetList31775399);
            try
            {
                // The callee's read-only collection reaches the caller as the same instance.
                return CalleeContract.GetList();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public ToastAddRemoveResult Add(ToastNotificationModel toast)
        {
            if (_Add34014505 == null)
            {
                // If IToast no longer declares an Add that accepts ToastNotificationModel, the
                // first call throws ArgumentException here.
                _Add34014505 = GetMethodInfo(typeof(IToast), "Add", typeof(ToastNotificationModel));
            }
            var scope = BeforeMethod(_Add34014505);
            try
            {
                return CalleeContract.Add(toast);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool RemoveById(Guid id)
        {
            if (_RemoveById57507645 == null)
            {
                // typeof(Guid) picks this overload, and the id is passed through as is.
                _RemoveById57507645 = GetMethodInfo(typeof(IToast), "RemoveById", typeof(Guid));
            }
            var scope = BeforeMethod(_RemoveById57507645);
            try
            {
                return CalleeContract.RemoveById(id);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool RemoveByContractName(string contractName)
        {
            if (_RemoveByContractName18307619 == null)
            {
                // A single string type selects the one-argument RemoveByContractName.
                _RemoveByContractName18307619 = GetMethodInfo(typeof(IToast), "RemoveByContractName", typeof(string));
            }
            var scope = BeforeMethod(_RemoveByContractName18307619);
            try
            {
                return CalleeContract.RemoveByContractName(contractName);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool RemoveAll()
        {
            if (_RemoveAll61222683 == null)
            {
                // This is a parameterless lookup, like GetList.
                _RemoveAll61222683 = GetMethodInfo(typeof(IToast), "RemoveAll");
            }
            var scope = BeforeMethod(_RemoveAll61222683);
            try
            {
                return CalleeContract.RemoveAll();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool ActionTriggered(ActionInfo actionInfo)
        {
            if (_ActionTriggered17506148 == null)
            {
                // ActionInfo is the only parameter type used to select this method.
                _ActionTriggered17506148 = GetMethodInfo(typeof(IToast), "ActionTriggered", typeof(ActionInfo));
            }
            var scope = BeforeMethod(_ActionTriggered17506148);
            try
            {
                return CalleeContract.ActionTriggered(actionInfo);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool DisableByFriendlyName(string friendlyName, string contractName)
        {
            if (_DisableByFriendlyName55825472 == null)
            {
                // Two string types select the two-argument overload. The arguments go to the
                // callee in the order received: friendly name, then contract name.
                _DisableByFriendlyName55825472 = GetMethodInfo(typeof(IToast), "DisableByFriendlyName", typeof(string), typeof(string));
            }
            var scope = BeforeMethod(_DisableByFriendlyName55825472);
            try
            {
                return CalleeContract.DisableByFriendlyName(friendlyName, contractName);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool DisableByFriendlyNames(List<Tuple<string, string>> friendlyNamesWithContract)
        {
            if (_DisableByFriendlyNames43482862 == null)
            {
                // The lookup names the constructed type List<Tuple<string, string>>, and the same
                // list instance is handed to the callee.
                _DisableByFriendlyNames43482862 = GetMethodInfo(typeof(IToast), "DisableByFriendlyNames", typeof(List<Tuple<string, string>>));
            }
            var scope = BeforeMethod(_DisableByFriendlyNames43482862);
            try
            {
                return CalleeContract.DisableByFriendlyNames(friendlyNamesWithContract);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool EnableByFriendlyName(string friendlyName)
        {
            if (_EnableByFriendlyName33806510 == null)
            {
                // Unlike DisableByFriendlyName, this method takes only the friendly name, so the
                // lookup passes a single string type.
                _EnableByFriendlyName33806510 = GetMethodInfo(typeof(IToast), "EnableByFriendlyName", typeof(string));
            }
            var scope = BeforeMethod(_EnableByFriendlyName33806510);
            try
            {
                return CalleeContract.EnableByFriendlyName(friendlyName);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool EnableByFriendlyNames(List<string> friendlyNames)
        {
            if (_EnableByFriendlyNames664256 == null)
            {
                // The lookup uses List<string>, and the caller's list is passed on as the same
                // instance.
                _EnableByFriendlyNames664256 = GetMethodInfo(typeof(IToast), "EnableByFriendlyNames", typeof(List<string>));
            }
            var scope = BeforeMethod(_EnableByFriendlyNames664256);
            try
            {
                return CalleeContract.EnableByFriendlyNames(friendlyNames);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool EnableAllFriendlyNamesByContractName(string contractName)
        {
            if (_EnableAllFriendlyNamesByContractName28059235 == null)
            {
                // This is a one-string lookup keyed by contract name and mirrors
                // DisableByContractName.
                _EnableAllFriendlyNamesByContractName28059235 = GetMethodInfo(typeof(IToast), "EnableAllFriendlyNamesByContractName", typeof(string));
            }
            var scope = BeforeMethod(_EnableAllFriendlyNamesByContractName28059235);
            try
            {
                return CalleeContract.EnableAllFriendlyNamesByContractName(contractName);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool DisableByContractName(string contractName)
        {
            if (_DisableByContractName15283417 == null)
            {
                // This is a one-string lookup; EnableByContractName below uses the same shape.
                _DisableByContractName15283417 = GetMethodInfo(typeof(IToast), "DisableByContractName", typeof(string));
            }
            var scope = BeforeMethod(_DisableByContractName15283417);
            try
            {
                return CalleeContract.DisableByContractName(contractName);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool EnableByContractName(string contractName)
        {
            if (_EnableByContractName38479713 == null)
            {
                _EnableByContractName38479713 = GetMethodInfo(typeof(IToast), "EnableByContractName", typeof(string));
            }
            var scope = BeforeMethod(_EnableByContractName38479713);
            try
            {
                return CalleeContract.EnableByContractName(contractName);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool EnableAll()
        {
            if (_EnableAll26435387 == null)
            {
                // Parameterless lookup; the bool result is returned unchanged after the context is
                // disposed.
                _EnableAll26435387 = GetMethodInfo(typeof(IToast), "EnableAll");
            }
            var scope = BeforeMethod(_EnableAll26435387);
            try
            {
                return CalleeContract.EnableAll();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public List<string> GetAllDisabledFriendlyName()
        {
            if (_GetAllDisabledFriendlyName25675175 == null)
            {
                // The list returned by the callee reaches the caller as the same instance.
                _GetAllDisabledFriendlyName25675175 = GetMethodInfo(typeof(IToast), "GetAllDisabledFriendlyName");
            }
            var scope = BeforeMethod(_GetAllDisabledFriendlyName25675175);
            try
            {
                return CalleeContract.GetAllDisabledFriendlyName();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public List<string> GetAllDisabledFriendlyNameByContractName(string contractName)
        {
            if (_GetAllDisabledFriendlyNameByContractName48221156 == null)
            {
                // This is the one-string variant of the call above and filters by contract name on
                // the callee side.
                _GetAllDisabledFriendlyNameByContractName48221156 = GetMethodInfo(typeof(IToast), "GetAllDisabledFriendlyNameByContractName", typeof(string));
            }
            var scope = BeforeMethod(_GetAllDisabledFriendlyNameByContractName48221156);
            try
            {
                return CalleeContract.GetAllDisabledFriendlyNameByContractName(contractName);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public List<string> GetAllDisabledContractName()
        {
            if (_GetAllDisabledContractName38890292 == null)
            {
                _GetAllDisabledContractName38890292 = GetMethodInfo(typeof(IToast), "GetAllDisabledContractName");
            }
            var scope = BeforeMethod(_GetAllDisabledContractName38890292);
            try
            {
                return CalleeContract.GetAllDisabledContractName();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public bool GetGlobalNotificationsEnabled()
        {
            if (_GetGlobalNotificationsEnabled29238486 == null)
            {
                // The callee's bool comes back as is; the finally runs before the value reaches
                // the caller.
                _GetGlobalNotificationsEnabled29238486 = GetMethodInfo(typeof(IToast), "GetGlobalNotificationsEnabled");
            }
            var scope = BeforeMethod(_GetGlobalNotificationsEnabled29238486);
            try
            {
                return CalleeContract.GetGlobalNotificationsEnabled();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public void SetGlobalNotificationsEnabled(bool enabled)
        {
            if (_SetGlobalNotificationsEnabled8389130 == null)
            {
                // Void methods use the same bracket. There is no return value, and the finally
                // still disposes the context.
                _SetGlobalNotificationsEnabled8389130 = GetMethodInfo(typeof(IToast), "SetGlobalNotificationsEnabled", typeof(bool));
            }
            var scope = BeforeMethod(_SetGlobalNotificationsEnabled8389130);
            try
            {
                CalleeContract.SetGlobalNotificationsEnabled(enabled);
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
                // Whether this call activates the callee depends on the declaring type of the
                // resolved method. BeforeMethod skips activation only when that type is IContract,
                // and the search tries IToast first and then the interfaces it inherits.
                _OnUserAction12885506 = GetMethodInfo(typeof(IToast), "OnUserAction", typeof(ActionInfo));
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
                // If GetPluginState is found on an inherited interface, the MethodInfo's declaring
                // type is that interface, which then decides activation in BeforeMethod.
                _GetPluginState41652709 = GetMethodInfo(typeof(IToast), "GetPluginState");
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

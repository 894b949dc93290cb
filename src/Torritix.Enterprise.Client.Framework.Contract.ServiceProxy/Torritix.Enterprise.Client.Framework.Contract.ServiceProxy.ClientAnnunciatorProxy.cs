/*
 * Wraps an IClientAnnunciator callee so that registering and unregistering clients, checking for
 * listeners, sending messages and the two IContract calls all pass through the Proxy base's
 * BeforeMethod and AfterMethod. Each method fetches its MethodInfo once into a static field, opens
 * a scope with it, forwards its arguments to CalleeContract unchanged and closes the scope in a
 * finally block. Results and exceptions from the callee therefore reach the caller as they are.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using global::System;
    using global::System.Reflection;
    using global::System.Collections.Generic;
    using global::Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;

    internal sealed class ClientAnnunciatorProxy : Proxy<IClientAnnunciator>, IClientAnnunciator
    {
        public ClientAnnunciatorProxy(Type callerContractType, IClientAnnunciator calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        static MethodInfo _RegisterClient30897568;
        public ConnectionContext RegisterClient(ClientDescriptor descriptor)
        {
            // The cache is filled on the first call; if GetMethodInfo returns null, the lookup
            // repeats on every call.
            if (_RegisterClient30897568 == null)
            {
                // The Type array holds the parameter types that select this overload, here one
                // ClientDescriptor.
                _RegisterClient30897568 = GetMethodInfo(typeof(IClientAnnunciator), "RegisterClient", new Type[] { typeof(ClientDescriptor) });
            }
            var scope = BeforeMethod(_RegisterClient30897568);
            try {
                // RegisterClient calls the callee directly through IClientAnnunciator, unlike the
                // IContract calls below, which need a cast.
                return CalleeContract.RegisterClient(descriptor);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _UnregisterClient65150030;
        public bool UnregisterClient(ClientDescriptor descriptor)
        {
            if (_UnregisterClient65150030 == null)
            {
                _UnregisterClient65150030 = GetMethodInfo(typeof(IClientAnnunciator), "UnregisterClient", new Type[] { typeof(ClientDescriptor) });
            }
            var scope = BeforeMethod(_UnregisterClient65150030);
            try {
                // The bool from the callee is returned as is; the proxy adds no meaning of its own
                // to true or false.
                return CalleeContract.UnregisterClient(descriptor);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _ListenersExist2552334;
        public bool ListenersExist()
        {
            if (_ListenersExist2552334 == null)
            {
                // A method without parameters passes no Type array to GetMethodInfo.
                _ListenersExist2552334 = GetMethodInfo(typeof(IClientAnnunciator), "ListenersExist");
            }
            var scope = BeforeMethod(_ListenersExist2552334);
            try {
                return CalleeContract.ListenersExist();
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _SendMessage8861728;
        public SendMessageResult SendMessage(Message message)
        {
            if (_SendMessage8861728 == null)
            {
                _SendMessage8861728 = GetMethodInfo(typeof(IClientAnnunciator), "SendMessage", new Type[] { typeof(Message) });
            }
            var scope = BeforeMethod(_SendMessage8861728);
            try {
                // If SendMessage throws, AfterMethod runs in the finally and the exception then
                // propagates to the caller unchanged.
                return CalleeContract.SendMessage(message);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _OnUserAction55987251;
        public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction55987251 == null)
            {
                _OnUserAction55987251 = GetMethodInfo(typeof(IClientAnnunciator), "OnUserAction", new Type[] { typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
            }
            var scope = BeforeMethod(_OnUserAction55987251);
            // The IContract cast is needed to reach OnUserAction on the callee; a callee without
            // IContract throws InvalidCastException inside the try.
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
                _GetPluginState9129730 = GetMethodInfo(typeof(IClientAnnunciator), "GetPluginState");
            }
            var scope = BeforeMethod(_GetPluginState9129730);
            // The result is taken from the callee before AfterMethod runs, and returned after it.
            try {
                return ((global::Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).GetPluginState();
            } finally {
                AfterMethod(scope);
            }
        }
    }
}

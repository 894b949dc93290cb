/*
 * Serves as the base for the contract proxies. It holds the wrapped callee, the caller's contract
 * type and an activation callback. It gives subclasses a BeforeMethod/AfterMethod pair to bracket
 * each forwarded call, and GetMethodInfo supplies the MethodInfo that BeforeMethod needs.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal class Proxy<TInterface> : IContractProxy
        where TInterface : IContract
    {
        #region Member Variable

        private readonly Type _CallerContractType;
        private readonly Action<Type> _ActivateCallee;

        #endregion

        #region Property

        protected TInterface CalleeContract { get; }

        #endregion

        protected Proxy(Type callerContractType, TInterface calleeContract, Action<Type> activateCallee)
        {
            _CallerContractType = callerContractType;
            _ActivateCallee = activateCallee;
            CalleeContract = calleeContract;
        }

        /// <summary>
        /// The callee is activated first, and then a request context for the caller's contract type
        /// is created. That context is returned as the state that AfterMethod later disposes.
        /// </summary>
        protected object BeforeMethod(MethodInfo methodInfo)
        {
            // A method whose declaring type is IContract itself skips activation, and all other
            // methods pass the contract interface to the callback.
            if (methodInfo.DeclaringType != typeof(IContract))
            {
                _ActivateCallee(typeof(TInterface));
            }
            return Request.RequestContext.Create(_CallerContractType);
        }

        protected void AfterMethod(object state)
        {
            (state as IDisposable)?.Dispose();
        }

        protected MethodInfo GetMethodInfo(Type contractType, string methodName, params Type[] parameterTypeArray)
        {
            // The contract type is searched before its interfaces because GetMethod on an
            // interface does not return members inherited from base interfaces; the first non-null
            // match wins.
            var methodInfo = new[] { contractType }.Concat(contractType.GetInterfaces()).Select(item => item.GetMethod(methodName,
                BindingFlags.Public | BindingFlags.Instance, null,
                parameterTypeArray, null)).FirstOrDefault(item => item != null);

            if (methodInfo == null)
            {
                throw new ArgumentException($"Unable to find \"{methodName}\" with the particular signature for \"{contractType.Name}\"");
            }

            return methodInfo;
        }

        /// <summary>
        /// Lets holders of the proxy tell whether a callee was supplied, since the constructor
        /// accepts null.
        /// </summary>
        bool IContractProxy.CalleeExists => CalleeContract != null;
    }
}

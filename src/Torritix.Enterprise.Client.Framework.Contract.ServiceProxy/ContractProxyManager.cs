/*
 * Builds a proxy object that wraps a callee implementation of a contract interface. The proxy
 * class for each contract is chosen by a reflection scan that the static constructor runs once.
 * The scan maps each contract interface to the sealed, non-public Proxy<T> subclass in this
 * assembly that wraps it. CreateProxy looks the contract up in that map and compiles an
 * expression-tree factory that calls the proxy's (Type, contract, Action<Type>) constructor. It
 * caches that factory per contract type, so later calls for the same contract skip reflection and
 * compilation. Both maps are built before any CreateProxy call runs, because the static
 * constructor runs before the first member access.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.ClientProxy;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    public static class ContractProxyManager
    {
        #region Private Member

        /// <summary>
        /// Pairs found by the scan; within this class it is read only to build _ContractProxyMap.
        /// </summary>
        private static readonly List<ProxyInfo> _ProxyInfoList;
        /// <summary>
        /// Maps a contract interface to its proxy class. It is filled once in the static
        /// constructor and only read after that.
        /// </summary>
        private static readonly Dictionary<Type, Type> _ContractProxyMap;
        /// <summary>
        /// Compiled factories, one per contract type, added lazily by CreateProxy; a
        /// ConcurrentDictionary so that concurrent CreateProxy calls can read and add entries.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, CreateProxyHandler> _CreateProxyMap;

        #endregion

        #region Method

        /// <summary>
        /// The cast to T succeeds only if the proxy class found for T also implements T, as the
        /// proxy classes here do (for example, ToastProxy implements IToast).
        /// </summary>
        public static T CreateProxy<T>(Type callerContractType, T calleeContract, Action<Type> activateCallee) where T:IContract
        {
            return (T)CreateProxy(typeof(T), callerContractType, calleeContract, activateCallee);
        }

        /// <summary>
        /// The order is: cached factory, else proxy class, then matching constructor, compile and
        /// cache, then invoke. Example: for IToast the map gives ToastProxy, whose public (Type,
        /// IToast, Action&lt;Type&gt;) constructor matches, so the factory runs new
        /// ToastProxy(caller, (IToast)callee, activate).
        /// </summary>
        public static IContract CreateProxy(Type contractType, Type callerContractType, IContract calleeContract, Action<Type> activateCallee)
        {
            if (!_CreateProxyMap.TryGetValue(contractType, out var proxyHandler))
            {
                if (_ContractProxyMap.TryGetValue(contractType, out var proxyType))
                {
                    // The constructor lookup uses the caller type, the contract type itself and
                    // the activation delegate type, and only public instance constructors are
                    // considered.
                    var constructorInfo = proxyType.GetConstructor(new[] { typeof(Type), contractType, typeof(Action<Type>) });
                    if (constructorInfo != null)
                    {
                        var parameterCallerContractType = Expression.Parameter(typeof(Type), "CallerContractType");
                        var parameterCalleeContract = Expression.Parameter(typeof(IContract), "CalleeContract");
                        var parameterActivateCallee = Expression.Parameter(typeof(Action<Type>), "ActivateCallee");

                        // The callee arrives typed as IContract and is converted to the contract
                        // type inside the expression. A callee that does not implement the
                        // contract therefore fails with InvalidCastException when the factory
                        // runs, while a null callee passes through as null.
                        Expression funcImplementation = Expression.New(constructorInfo, parameterCallerContractType, Expression.Convert(parameterCalleeContract, contractType), parameterActivateCallee);
                        funcImplementation = Expression.Convert(funcImplementation, typeof(IContract));
                        // Compilation happens once per contract. If another thread stored a
                        // factory first, TryAdd keeps that entry and this call still uses the
                        // delegate it just compiled.
                        _CreateProxyMap.TryAdd(contractType, proxyHandler = Expression.Lambda<CreateProxyHandler>(funcImplementation, parameterCallerContractType, parameterCalleeContract, parameterActivateCallee).Compile());
                    }
                    else
                    {
                        // Nothing is cached on this path, so every later call for this contract
                        // repeats the lookup and throws again.
                        throw new InvalidProxyException($"Contract proxy must implement a constructor with caller contract type, callee contract and activate callee delegate arguments");
                    }
                }
                else
                {
                    // Thrown for any type the scan did not map, including a contract interface
                    // that has no proxy class in this assembly.
                    throw new ProxyNotFoundException($"Unable to find a proxy for \"{contractType.Name}\" contract name");
                }
            }

            return (IContract)proxyHandler(callerContractType, calleeContract, activateCallee);
        }

        #endregion

        #region Implementation of classes

        /// <summary>
        /// Factory signature matching the proxy constructors; it returns object, which CreateProxy
        /// casts back to IContract.
        /// </summary>
        delegate object CreateProxyHandler(Type callerContractType, IContract calleeContract, Action<Type> activateCallee);

        /// <summary>
        /// One scan result: a contract interface and the proxy class that wraps it.
        /// </summary>
        private sealed class ProxyInfo
        {
            public Type ContractType { get; set; }
            public Type ProxyType { get; set; }
        }

        #endregion

        #region Static constructor

        /// <summary>
        /// Any exception here surfaces as TypeInitializationException, and the class stays unusable
        /// after that. One example is two proxy classes for the same contract.
        /// </summary>
        static ContractProxyManager()
        {
            _ProxyInfoList = Assembly.GetExecutingAssembly().GetTypes()
                .Where(item =>
                {
                    // IsNotPublic is true only for top-level non-public types, so nested proxy
                    // classes are not picked up. The sealed test rules out non-sealed classes such
                    // as Proxy<T> itself.
                    if (item.IsNotPublic && item.IsSealed)
                    {
                        var baseType = item.BaseType;
                        // Only the direct base type is checked, so a class that derives from
                        // another proxy subclass is skipped.
                        if (baseType != null && baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(Proxy<>))
                        {
                            var genericArgumentTypes = baseType.GetGenericArguments();
                            if (genericArgumentTypes.Length == 1)
                            {
                                var contractType = genericArgumentTypes[0];
                                if (contractType.IsInterface)
                                {
                                    // GetInterfaces includes inherited interfaces, so a contract
                                    // that reaches IContract through another interface also
                                    // qualifies.
                                    return contractType.GetInterfaces().Any(subItem => subItem == typeof(IContract));
                                }
                            }
                        }
                    }

                    return false;
                })
                .Select(item =>
                {
                    // Indexing without checks holds because the Where above admitted only types
                    // whose base is a Proxy<> with exactly one generic argument.
                    var baseType = item.BaseType;
                    var genericArgumentTypes = baseType.GetGenericArguments();
                    var contractType = genericArgumentTypes[0];
                    return new ProxyInfo { ContractType = contractType, ProxyType = item };
                }).ToList();

            // ToDictionary throws on a duplicate contract key, so each contract may have only one
            // proxy class.
            _ContractProxyMap = _ProxyInfoList.ToDictionary(item => item.ContractType, item => item.ProxyType);
            _CreateProxyMap = new ConcurrentDictionary<Type, CreateProxyHandler>();
        }

        #endregion
    }
}

/*
 * Holds the current caller context per thread and offers scoped switches: each Create replaces it
 * and returns a disposable that restores the earlier value, so scopes nest and must be disposed in
 * reverse order on the creating thread.
 */
using Torritix.Enterprise.Client.Framework.Contract;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torritix.Enterprise.Client.Framework.Request
{
    public static class RequestContext
    {
        /// <summary>
        /// ThreadStatic gives every thread its own value, starting null; work moved to another
        /// thread does not see it.
        /// </summary>
        [ThreadStatic]
        private static IRequestContext _Current;

        public static bool IsUndefined()
        {
            // True inside a Create() scope or when no scope is open.
            return _Current == default;
        }

        public static bool IsExternal(out ExternalRequestContext context)
        {
            if (_Current is ExternalRequestContext externalContext)
            {
                context = externalContext;
                return true;
            }

            context = default;
            return false;
        }

        public static bool IsInternal(out InternalRequestContext context)
        {
            if (_Current is InternalRequestContext internalContext)
            {
                context = internalContext;
                return true;
            }

            context = default;
            return false;
        }

        internal static IDisposable Create(ClientInfo clientInfo)
        {
            var previousContext = _Current;

            _Current = new ExternalRequestContext(clientInfo);

            return Torritix.Obviria.FrameworkCore.Disposable.Create(() => _Current = previousContext);
        }

        internal static IDisposable Create(Type contractType)
        {
            var previousContext = _Current;

            _Current = new InternalRequestContext(contractType);

            return Torritix.Obviria.FrameworkCore.Disposable.Create(() => _Current = previousContext);
        }

        /// <summary>
        /// Clears the context for its scope, which makes DemandInternal and DemandExternal throw
        /// while Demand passes.
        /// </summary>
        internal static IDisposable Create()
        {
            var previousContext = _Current;

            _Current = default;

            return Torritix.Obviria.FrameworkCore.Disposable.Create(() => _Current = previousContext);
        }
    }
}

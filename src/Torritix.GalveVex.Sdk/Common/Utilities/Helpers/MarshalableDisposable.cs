using System;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    /// Runs its action on every Dispose; handed across plugin boundaries by reference.
    /// </summary>
    public sealed class MarshalableDisposable : MarshalByRefObject, IMarshalableDisposable
    {
        private readonly Action _dispose;

        public MarshalableDisposable(Action dispose)
        {
            _dispose = dispose;
        }

        public void Dispose() => _dispose();
    }
}

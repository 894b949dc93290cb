using System;
using System.Threading;

namespace ProximitySensorHelper.Sensors {

    /// <summary>
    /// For COM objects which should be disposed. Finalizer is still for worst case scenario
    /// if caller did not dispose the object.
    /// </summary>
    public abstract class Disposable : IDisposable {
        /// <summary>
        /// Nonzero once this object has been disposed.
        /// </summary>
        protected int disposed = 0;
        protected abstract void DisposeManagedResources();
        /// <summary>
        /// May run on the finalizer thread, where other managed objects may already be finalized.
        /// </summary>
        protected abstract void DisposeUnmanagedResources();

        /// <summary>
        /// Protected constructor to prevent the class from being instantiated.
        /// </summary>
        protected Disposable() { }

        public void Dispose() {
            // The exchange moves disposed from 0 to 1 only once, so repeated or concurrent calls
            // release resources a single time.
            if (0 == Interlocked.CompareExchange(ref this.disposed, 1, 0)) {
                // Stop GC from calling the finalizer, since we successfully already called
                // dispose.
                GC.SuppressFinalize(this);

                // Unmanaged release runs first. It is the same step the finalizer runs alone.
                this.DisposeUnmanagedResources();
                this.DisposeManagedResources();
            }
        }

        /// <summary>
        /// Runs only if no Dispose call got past the exchange, since that call suppresses
        /// finalization.
        /// </summary>
        ~Disposable() {
            // The user called the finalizer without calling Dispose(), so release the
            // unmanaged resource.

            // The user is probably doing something wrong (eg. this is RCW being managed
            // from GC), so do a triage in test code. Never release managed resources here,
            // since the user may be using the object from another thread.
            this.DisposeUnmanagedResources();

            // Managed memory will be freed by the GC.
        }

    }

}

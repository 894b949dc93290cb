/*
 * Turns the Windows effective power mode notification into a .NET event that is registered with
 * powrprof.dll only while it has subscribers. Adding the first handler runs InitHandler, which
 * keeps the callback delegate in a static field so it stays reachable while native code holds it.
 * Removing the last handler unregisters and clears the handle. Each notification is passed to all
 * current handlers with a null sender.
 */
using System;
using System.Runtime.InteropServices;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;

namespace LorveVan
{
    public static class PowerSaver
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PowerSaver));
        private static IntPtr _RegistrationHandle;
        private static EFFECTIVE_POWER_MODE_CALLBACK _Callback;
        private static event EventHandler<PowerManager.EffectivePowerMode> _EventOccurred;

        public static event EventHandler<PowerManager.EffectivePowerMode> EventOccurred
        {
            add
            {
                if (_EventOccurred == null)
                {
                    InitHandler();
                }

                _EventOccurred += value;
            }
            remove
            {
                _EventOccurred -= value;
                if (_EventOccurred == null)
                {
                    Dispose();
                }
            }
        }

        private static void InitHandler()
        {
            _RegistrationHandle = new IntPtr();
            _Callback = PowerOverlyCallback;
            // Version 1 of the registration API is requested; the returned code is only logged, so
            // handlers are still added when registration fails.
            var result = PowerRegisterForEffectivePowerModeNotifications(1, _Callback, IntPtr.Zero,
                out _RegistrationHandle);
            _Logger.Info($"Power saver event start result={result}");
        }

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate void EFFECTIVE_POWER_MODE_CALLBACK(PowerManager.EffectivePowerMode Mode, IntPtr Context);

        [DllImport("powrprof.dll")]
        private static extern uint PowerRegisterForEffectivePowerModeNotifications(uint Version,
            EFFECTIVE_POWER_MODE_CALLBACK Callback, IntPtr Context, out IntPtr RegistrationHandle);

        [DllImport("powrprof.dll")]
        private static extern uint PowerUnregisterFromEffectivePowerModeNotifications(IntPtr RegistrationHandle);

        private static void PowerOverlyCallback(PowerManager.EffectivePowerMode mode, IntPtr context)
        {
            _EventOccurred?.Invoke(null, mode);
        }

        private static void Dispose()
        {
            // Skips unregistering when no handle was obtained, and zeroing the handle makes a
            // repeated call do nothing.
            if (_RegistrationHandle != IntPtr.Zero)
            {
                PowerUnregisterFromEffectivePowerModeNotifications(_RegistrationHandle);
                _RegistrationHandle = IntPtr.Zero;
            }
        }
    }
}

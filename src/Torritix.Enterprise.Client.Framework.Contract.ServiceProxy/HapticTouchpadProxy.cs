using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad;
    using System.Reflection;

    /// <summary>
    /// Intercepting client haptictouchpad contract
    /// </summary>
    internal sealed class HapticTouchpadProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad.IHapticTouchpad>, Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad.IHapticTouchpad, IContract
    {
        /// <summary>
        /// Lazily filled static caches, one per contract method, shared by every
        /// HapticTouchpadProxy instance.
        /// </summary>
        private static MethodInfo _EnableHapticFeedback58169521;
        private static MethodInfo _IsHapticFeedbackEnabled14056266;
        private static MethodInfo _SetHapticFeedbackIntensity4960469;
        private static MethodInfo _GetHapticFeedbackIntensity56657554;
        private static MethodInfo _OnUserAction21036991;
        private static MethodInfo _GetPluginState33572147;
        /// <summary>
        /// HapticTouchpadProxy Constructor
        /// </summary>
        public HapticTouchpadProxy(Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad.IHapticTouchpad calleeContract, System.Action<Type> activateCallee) : 
                base(callerContractType, calleeContract, activateCallee)
        {
        }
        
        /// <summary>
        /// Turn on/off haptic.
        /// @param[in] enable: enable/disable
        /// @param[out]: None
        /// @return True if successful, false otherwise
        /// </summary>
        public bool EnableHapticFeedback(bool enable)
        {
            // Cache the MethodInfo object
            if ((_EnableHapticFeedback58169521 == null))
            {
                // typeof(bool) picks the one-argument overload; it must change if the contract
                // signature changes.
                _EnableHapticFeedback58169521 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad.IHapticTouchpad), "EnableHapticFeedback", new System.Type[] {
                            typeof(bool)});
            }
            // The before-hook sees which method is called but never the enable value.
            object scope = BeforeMethod(_EnableHapticFeedback58169521);
            try
            {
                // A false result from the callee reaches the caller unchanged; the proxy treats
                // failure and success alike.
                return CalleeContract.EnableHapticFeedback(enable);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// Check if haptic is enabled.
        /// @param[in]: None
        /// @param[out]: None
        /// @return True if haptic is enabled, false otherwise.
        /// </summary>
        public bool IsHapticFeedbackEnabled()
        {
            // Cache the MethodInfo object
            if ((_IsHapticFeedbackEnabled14056266 == null))
            {
                _IsHapticFeedbackEnabled14056266 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad.IHapticTouchpad), "IsHapticFeedbackEnabled");
            }
            object scope = BeforeMethod(_IsHapticFeedbackEnabled14056266);
            try
            {
                return CalleeContract.IsHapticFeedbackEnabled();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// Set the haptic intensity.
        /// The UI sets the intensity level based on this function call.
        /// @param[in] level: intensity level. Refer "IntensityLevel" for details.
        /// @param[out]: None
        /// @return True if successful, false otherwise
        /// </summary>
        public bool SetHapticFeedbackIntensity(IntensityLevel level)
        {
            // Cache the MethodInfo object
            if ((_SetHapticFeedbackIntensity4960469 == null))
            {
                // The parameter is matched as IntensityLevel; passing a different type array would
                // make the lookup fail.
                _SetHapticFeedbackIntensity4960469 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad.IHapticTouchpad), "SetHapticFeedbackIntensity", new System.Type[] {
                            typeof(Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad.IntensityLevel)});
            }
            object scope = BeforeMethod(_SetHapticFeedbackIntensity4960469);
            try
            {
                // The level is forwarded unchecked, so any range checking is left to the callee.
                return CalleeContract.SetHapticFeedbackIntensity(level);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// Get the haptic intensity.
        /// @param[in]: None
        /// @param[out]: None
        /// @return Returns current intensity level. Returns unknown if failure.
        /// </summary>
        public IntensityLevel GetHapticFeedbackIntensity()
        {
            // Cache the MethodInfo object
            if ((_GetHapticFeedbackIntensity56657554 == null))
            {
                _GetHapticFeedbackIntensity56657554 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad.IHapticTouchpad), "GetHapticFeedbackIntensity");
            }
            // The unknown level returned on failure passes through unchanged; only a thrown
            // exception skips the return, and AfterMethod still runs.
            object scope = BeforeMethod(_GetHapticFeedbackIntensity56657554);
            try
            {
                return CalleeContract.GetHapticFeedbackIntensity();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// Declared on IContract rather than IHapticTouchpad, so the callee is reached through a
        /// cast.
        /// </summary>
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // Cache the MethodInfo object
            if ((_OnUserAction21036991 == null))
            {
                // Looked up on IHapticTouchpad; the name and parameter types must match the
                // IContract declaration.
                _OnUserAction21036991 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad.IHapticTouchpad), "OnUserAction", new System.Type[] {
                            typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            object scope = BeforeMethod(_OnUserAction21036991);
            try
            {
                ((IContract)(CalleeContract)).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// Exposes the plugin state through the same interception as the haptic calls.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            // Cache the MethodInfo object
            if ((_GetPluginState33572147 == null))
            {
                _GetPluginState33572147 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad.IHapticTouchpad), "GetPluginState");
            }
            object scope = BeforeMethod(_GetPluginState33572147);
            try
            {
                return ((IContract)(CalleeContract)).GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
}

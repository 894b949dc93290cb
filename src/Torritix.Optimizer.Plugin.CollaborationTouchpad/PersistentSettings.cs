using System;
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;

namespace Torritix.Optimizer.Plugin.CollaborationTouchpadPlugin
{
    /// <summary>
    /// Persisted touchpad preferences, kept in CollaborationTouchpad.cfg
    /// </summary>
    internal sealed class PersistentSettings : Config<PersistentSettings>
    {
        /// <summary>
        /// Share button enabled
        /// </summary>
        public static ConfigValue<bool> ShareButton
        {
            get { return Get(true); }
            set { Set(value); }
        }

        /// <summary>
        /// Microphone button enabled
        /// </summary>
        public static ConfigValue<bool> MicrophoneButton
        {
            get { return Get(true); }
            set { Set(value); }
        }

        /// <summary>
        /// Camera button enabled
        /// </summary>
        public static ConfigValue<bool> CameraButton
        {
            get { return Get(true); }
            set { Set(value); }
        }

        /// <summary>
        /// Chat button enabled
        /// </summary>
        public static ConfigValue<bool> ChatButton
        {
            get { return Get(true); }
            set { Set(value); }
        }

        /// <summary>
        /// Buttons react to a double tap instead of a single tap
        /// </summary>
        public static ConfigValue<bool> ButtonDoubleTap
        {
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>
        /// Chat button breathes on unread messages
        /// </summary>
        public static ConfigValue<bool> ChatIndication
        {
            get { return Get(true); }
            set { Set(value); }
        }

        /// <summary>
        /// LED brightness follows the ambient light sensor
        /// </summary>
        public static ConfigValue<bool> AutoBrightness
        {
            get { return Get(false); }
            set { Set(value); }
        }

        /// <summary>
        /// LED brightness level set by the user
        /// </summary>
        public static ConfigValue<LedBrightnessLevel> BrightnessLLevel
        {
            get { return Get(LedBrightnessLevel.ALS3); }
            set { Set(value); }
        }

        /// <summary>
        /// When the discoverability toast was shown: MinValue never, MaxValue not again
        /// </summary>
        public static ConfigValue<DateTime> DiscoverabilityDisplayTime
        {
            get { return Get(DateTime.MinValue); }
            set { Set(value); }
        }
    }
}

using Torritix.Obviria.Configuration;
using System;
using System.Diagnostics.CodeAnalysis;

namespace LorveVan
{
    /// <summary>
    /// Values persist through the Config base, so they survive restarts and feed the setup wait
    /// logic.
    /// </summary>
    [ExcludeFromCodeCoverage]
    sealed class PersistentSettings : Config<PersistentSettings>
    {
        static PersistentSettings()
        {
        }

        /* Key:OOBECompleteDateTime
         * Stores the DateTime of when the OOBE window has completed.
         * Values: The DateTime specifying when the OOBE in instance has completed
         */
        public static ConfigValue<DateTime> OOBECompleteDateTime
        {
            // DateTime.MinValue is returned until a time is saved and is treated as "not
            // recorded".
            get { return Get(DateTime.MinValue); }
            set { Set(value); }
        }

        /* Key:NeedToSaveOOBECompleteDateTime
        * Keeps track to later save OOBECompleteDateTime 
        * On events such as planned shutdown, where UpdateDriver would trigger (due to OOBE timeout)
        * before the OOBE set window has elapsed (Thus we save the time later)
        *
        * Values: true while OOBECompleteDateTime still needs to be saved
        */
        public static ConfigValue<bool> NeedToSaveOOBECompleteDateTime
        {
            // Defaults to false, so nothing is saved unless a setup-in-progress pass set it first.
            get { return Get(false); }
            set { Set(value); }
        }
    }
}

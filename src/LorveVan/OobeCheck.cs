using System;
using System.Runtime.InteropServices;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;

namespace LorveVan
{
    /// <summary>
    /// Blocks the caller until Windows reports first-time setup as complete, and records when that
    /// happened.
    /// </summary>
    public static class OobeCheck
    {
        static readonly ILog Logger = LogManager.GetLogger(typeof(OobeCheck));

        [DllImport("Kernel32.dll", SetLastError = false, CallingConvention = CallingConvention.StdCall)]
        private static extern bool OOBEComplete(ref bool isOobeComplete);

        const int OOBE_DETECTION_MILLISECONDS_TIMEOUT = 15*1000;  // 15 seconds delay

        /// <summary>
        /// Returns the API success flag first and the completion state second, so callers can tell
        /// a failed query from an incomplete setup.
        /// </summary>
        private static readonly Func<bool[]> _OOBEComplete = () =>
        {
            bool isOobeComplete = false;
            bool result = OOBEComplete(ref isOobeComplete);
            return new[] { result, isOobeComplete };
        };

        public static void WaitForOobeToComplete()
        {
            Logger.Info("Checking if OOBE is complete...");

            try
            {
                // Polls every 15 seconds with no upper bound, so a machine that stays in setup
                // keeps this thread asleep indefinitely.
                while (IsOobeInProgress)
                {
                    Logger.Debug($"System still in OOBE.  Trying again in 15 seconds.");
                    // Set on every pass while setup runs so the completion time is still written
                    // later if the process stops before leaving this loop.
                    PersistentSettings.NeedToSaveOOBECompleteDateTime = true;
                    Thread.Sleep(OOBE_DETECTION_MILLISECONDS_TIMEOUT);
                }

                // A factory configuration means this is the first run after setup, so the time is
                // stamped and that configuration is removed.
                if (ConfigurationManager.IsFactory())
                {
                    PersistentSettings.OOBECompleteDateTime = DateTime.Now;
                    ConfigurationManager.DeleteFactoryConfig();
                }

                // Handling for planned shutdown
                // Triggered upon planned shutdown, which would still register as OOBE
                // Yet past the point of the OOBE timeout wait, thus we ensure that the 
                // values are saved for later uptime triggers
                if (PersistentSettings.NeedToSaveOOBECompleteDateTime)
                {
                    PersistentSettings.OOBECompleteDateTime = DateTime.Now;
                    PersistentSettings.NeedToSaveOOBECompleteDateTime = false;
                }

                Logger.Info("System OOBE has completed.");
            }
            catch (ArgumentException)
            {
                // The exception is rethrown after logging, so callers must catch ArgumentException
                // when the setup state cannot be read.
                Logger.Warn("Ignoring OOBE information, the key doesn't exist.");

                //So callers know OOBE is not a problem
                throw;
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue until a completion time has been saved.
        /// </summary>
        public static DateTime OOBECompleteDateTime => PersistentSettings.OOBECompleteDateTime;

        // need to add in delay to ensure panel sensor is operational after OOBE
        public static DateTime QuietPeriodCompleteDateTime => OOBECompleteDateTime.AddHours(3);

        /// <summary>
        /// MinValue is the stored default and means no completion time has been recorded yet.
        /// </summary>
        public static bool IsValidOOBECompleteDateTime => ( (OOBECompleteDateTime != DateTime.MinValue) );

        /// <summary>
        /// Throws ArgumentException when the native query fails rather than guessing a state.
        /// </summary>
        private static bool IsOobeInProgress
        {
            get
            {
                var result = _OOBEComplete();
                if (!result[0])
                {
                    //The API call failed, so the OOBE state cannot be determined.
                    throw new ArgumentException("Cannot get OOBE state.");
                }

                return !result[1];
            }
        }
    }
}

/*
 * Keeps one external ForegroundWatcher.exe running in the user's session for any number of callers
 * by counting Start and Stop calls under a shared lock. The first Start marks watching and runs
 * the executable with "/start" and a per-process GUID. With no active console user, it waits for a
 * logon event to launch instead. The last matching Stop runs the executable with "/stop" and the
 * same GUID. The executable's signature is checked when the type loads and before every launch or
 * stop.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using LorveVan;
using System;
using System.IO;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace Torritix.Optimizer.Plugin.AppPerformance.Prestos
{
    internal class ForegroundWatcherWrapper
    {
        private const string APP_PERF_FOREGROUND_WATCHER = "ForegroundWatcher";
        private static readonly string _AppPerfForegroundWatcherPath = null;
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ForegroundWatcherWrapper));
        private static readonly object _WrapperLock = new object();
        /// <summary>
        /// Generated once per process, so the stop command addresses the same watcher the start
        /// command created.
        /// </summary>
        private static readonly Guid _EventGuid = Guid.NewGuid();
        private static bool _IsWatching = false;
        /// <summary>
        /// Counts outstanding Start calls; only the first launches and only the drop to zero stops,
        /// so two Starts need two Stops.
        /// </summary>
        private static int _SubscribeCount = 0;

        static ForegroundWatcherWrapper()
        {
            _AppPerfForegroundWatcherPath = Path.Combine(ApplicationData.InstallFolder, "ForegroundWatcher.exe");
            // If this throws, the type initializer fails and every later use of the class fails
            // with it.
            ValidateTorritixSigned(_AppPerfForegroundWatcherPath);
        }

        public static void Start()
        {
            lock (_WrapperLock)
            {
                _SubscribeCount++;
                if (_IsWatching)
                {
                    return;
                }
                else
                {
                    _IsWatching = true;
                }
            }

            // If no logged in user, do nothing, waiting logon event.
            if (!LogonUser.HasActiveUserConsole())
            {
                _Logger.Warn("Start: No active logon user.");
                // Removing before adding keeps repeated Starts without a user from subscribing the
                // handler twice.
                LogonUser.EventOccurred -= LogonUser_EventOccurred;
                LogonUser.EventOccurred += LogonUser_EventOccurred;
                return;
            }

            // Launching on the thread pool keeps Start from waiting on process creation.
            Task.Run((Action)LaunchWatcher);
            return;
        }

        public static void Stop()
        {
            lock (_WrapperLock)
            {
                _SubscribeCount--;
                if (_SubscribeCount <= 0)
                {
                    // StopWatcher takes _WrapperLock again; Monitor locks are reentrant, so this
                    // nested lock does not deadlock.
                    StopWatcher();
                }
            }
        }

        private static void LaunchWatcher()
        {
            ValidateTorritixSigned(_AppPerfForegroundWatcherPath);
            var parameters = string.Format("/start {0}", _EventGuid);
            LogonUser.LaunchProcess(_AppPerfForegroundWatcherPath, parameters, true);
            lock (_WrapperLock)
            {
                if (_IsWatching)
                {
                    _Logger.Warn("LaunchWatcher Failed to monitor foreground apps. Will try it later.");
                    // While still watching, a later logon or session switch triggers another
                    // launch through the handler.
                    LogonUser.EventOccurred += LogonUser_EventOccurred;
                }
            }
            return;
        }

        private static void StopWatcher()
        {
            ValidateTorritixSigned(_AppPerfForegroundWatcherPath);
            var parameters = string.Format("/stop {0}", _EventGuid);
            lock (_WrapperLock)
            {
                // Returns without running "/stop" when nothing was started or it has already been
                // stopped.
                if (!_IsWatching)
                {
                    return;
                }
                _IsWatching = false;
                LogonUser.LaunchProcess(_AppPerfForegroundWatcherPath, parameters, true);
            }
            return;
        }

        private static void LogonUser_EventOccurred(object sender, LogonEventArgs e)
        {
            if (e.Type == LogonEventType.Logon || e.Type == LogonEventType.SwitchedSessions)
            {
                // Unsubscribing first makes each subscription lead to at most one launch.
                LogonUser.EventOccurred -= LogonUser_EventOccurred;
                lock (_WrapperLock)
                {
                    // A Stop that arrived while waiting for logon cancels the pending launch here.
                    if (!_IsWatching)
                    {
                        return;
                    }
                    Task.Run((Action)LaunchWatcher);
                }
            }
            return;
        }

        private static void ValidateTorritixSigned(string path)
        {
            try
            {
                // Only the constructor's check matters; the reference is disposed at once, and an
                // AuthenticationException from it is logged and rethrown.
                using (new UnmanagedDllReference(path))
                {
                }
            }
            catch (AuthenticationException authenticationException)
            {
                _Logger.Fatal("ValidateTorritixSigned: No valid signature found on " + path, authenticationException);
                throw;
            }
        }
    }
}

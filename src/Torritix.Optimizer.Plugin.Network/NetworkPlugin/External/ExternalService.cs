/*
 * Exposes network-feature settings and diagnostics through GetSettingValue and SetSettingValue.
 * These dispatch string property names to private properties backed by one of three stores: the
 * shared service object on Network, the bandwidth-control manager objects, or cached Settings
 * values saved with Persist.PullAndSaveSettings. StartupOurServices and StopOurServices order the
 * Windows service starts and stops. InitializeBWC builds the manager chain, ReleaseBWC drops it,
 * and many accessors rebuild it lazily. Most accessors log failures and return false, 0, "[]" or
 * empty instead of throwing, and short-circuit when _ICMMode is set. The remaining methods format
 * link tests, daily telemetry summaries, connection events and network contexts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Serialization;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Gains;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Enterprise.Client.Framework.Contract.Network;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using NetworkPlugin.Settings;
using IntelConnectPrivacy;
using IntelConnectScoreNormalization;
using IntelConnectApi;
using KillerNetworkServiceLib;
using NetworkContext = Torritix.Enterprise.Client.Framework.Contract.Network.NetworkContext;

namespace NetworkPlugin.External
{
    /// <summary>
    /// Each instance owns one manager chain: InitializeBWC fills the seven manager fields and
    /// ReleaseBWC clears them together. An accessor that finds a needed field null calls
    /// CheckAndStartBWC_and_InitializeBWC and then tests the field again before using it.
    /// </summary>
    public class ExternalService : NetworkPlugin.External.IExternalService
    {
        /// <summary>
        /// The trace log
        /// </summary>
        private readonly ILog _Logger;

        /// <summary>
        /// Root of the manager chain, created from a COM class id in InitializeBWC. The factory,
        /// and through it every other manager field, is obtained from this object, so none of them
        /// can be filled while it stays null.
        /// </summary>
        internal IBandwidthControlManager _pIBandwidthControlManager;
        /// <summary>
        /// Factory obtained from the root object. InitializeBWC asks it for the configuration,
        /// rules, categories, network and multi-interface managers, and skips all of them while it
        /// is null.
        /// </summary>
        internal IFactoryManager _pIFactoryManager;
        /// <summary>
        /// Holds BandwidthControlMode, the switch read and written by BWCEnableValue; a null value
        /// here makes that property first attempt a service start and re-initialization.
        /// </summary>
        internal ConfigurationManager _pConfigManager;
        /// <summary>
        /// Process-rule store behind PriorityApplicationBWCValue and
        /// UnsetPriorityApplicationBWCValue; a failure in either property releases the whole chain.
        /// </summary>
        internal IRulesManager _pIRulesManager;
        /// <summary>
        /// Source of GetNetworkInfoList, used both by GetBWCReport and by DiscoverGateways to fill
        /// _dictSsid2Isp.
        /// </summary>
        internal INetworkManager _pINetworkManager;
        /// <summary>
        /// Holds MultiInterfaceMode, read and written by LBEnableValue, which
        /// SimultaneousDataTransferValue and NetworkState_SetTrue_Helper keep in step with
        /// CBTEnableValue.
        /// </summary>
        internal IMultiInterfaceManager _pIMultiInterfaceManager;
        /// <summary>
        /// Unlike the other managers, this one is not part of the BWCIsAvailable test, so a null
        /// categories manager alone does not trigger the rebuild in ServiceAvailableValue.
        /// SetCategoryRule and the category properties check it themselves.
        /// </summary>
        internal ICategoriesManager _pICategoriesManager;

        /// <summary>
        /// Set to true by GetSettingValue("TelemetryDataSummary") when
        /// CheckIfTimeSkippedAndTelemetryMissed had to send a missed daily summary; this class only
        /// sets it and never clears it.
        /// </summary>
        internal bool _NeedTimerRecalibration = false;

        /// <summary>
        /// Maps each network name reported by the network manager to its Isp record. InitializeBWC
        /// replaces it with an empty dictionary before DiscoverGateways refills it, and ReleaseBWC
        /// sets it to null.
        /// </summary>
        private Dictionary<string, Isp> _dictSsid2Isp;

        /// <summary>
        /// First ten characters (yyyy-MM-dd) of the day whose summary PollSendECNS_Telemetry last
        /// processed. It is empty until the first one and is compared against yesterday's date so
        /// the same day is not processed twice.
        /// </summary>
        private string _LastPerformanceSummaryStatsDate = "";

        /// <summary>
        /// constructor - init message
        /// </summary>
        /// <param name="Logger">logger provided by caller</param>
        public ExternalService(ILog Logger)
        {
            // Constructor failures are logged and swallowed, so an instance is always returned
            // even if handing the logger to Art throws.
            try
            {
                this._Logger = Logger;
                Art.SetLogger(this._Logger);
            }
            catch (Exception ex)
            {
                // The logger is null-checked because the caller may pass null; with a null logger
                // the calls written with ?. log nothing.
                this._Logger?.Error(@"ExternalService - exception: " + ex.Message);
            }
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~ExternalService()
        {
        }

        /// <summary>
        /// Always true; passed as setManual to StopOurServices, so every stop path also switches
        /// any Automatic service in the set to Manual start.
        /// </summary>
        private readonly bool _SET_SERVICES_TO_MANUAL = true;

        /// <summary>
        /// Reports whether a named global mutex exists, which the rest of the class treats as the
        /// sign that the bandwidth-control service is up. It is static and takes the logger as a
        /// parameter, so it needs no instance state.
        /// </summary>
        private static bool IsBWCServiceRunning(ILog _Logger)
        {
            Mutex mutex;
            // TryOpenExisting never creates the mutex; it returns true only when another process
            // has already created it and still holds it open.
            bool held = Mutex.TryOpenExisting(@"Global\IntelNetworkService", out mutex);
            if (held)
            {
                // The opened handle is released at once, so this check never keeps the mutex alive
                // on its own.
                mutex.Dispose();
            }
            _Logger?.Info($@"{nameof(IsBWCServiceRunning)} - returning {held}");
            return held;
        }

        /// <summary>
        /// Kills every process whose name matches and returns true if at least one Kill call did
        /// not throw. No matching process gives false, and a failure on one process is logged
        /// without stopping the loop.
        /// </summary>
        internal bool KillProcessByName(string name)
        {
            bool ret = false;
            // GetProcessesByName matches the name without its .exe extension; when nothing
            // matches, the array is empty and ret stays false.
            Process[] processes = Process.GetProcessesByName(name);
            foreach (Process p in processes)
            {
                try
                {
                    // Kill only requests termination and returns before the process has exited;
                    // nothing here waits for the exit.
                    p.Kill();
                    ret = true;
                }
                catch (Exception ex)
                {
                    string msg = @"ExternalService.KillProcessByName:['" + name + @"'] Exception " + ex.Message;
                    this._Logger?.Error(msg);
                }
            }
            string msg1 = $@"ExternalService.{nameof(KillProcessByName)}:['{name}'] - returning {ret}";
            this._Logger?.Info(msg1);
            return ret;
        }

        /// <summary>
        /// Polls once a second until the service reaches status_target or waitMs runs out,
        /// returning true on a match. With kill set and a Stopped target, it gives up early when
        /// the service is neither stopped nor stopping. It then kills processes named like the
        /// service and returns whether any kill succeeded.
        /// </summary>
        internal bool WaitOnService(string svcname, ServiceControllerStatus status_target, int waitMs = 3000, bool kill = false)
        {
            bool ret = false;
            string msg = @"";
            ServiceController sc = new ServiceController(svcname);
            try
            {
                // Worked timing with the default waitMs of 3000 and a service that never changes:
                // it sleeps at 0, 1000 and 2000 ms, then breaks when sinceMs reaches 3000, so the
                // call blocks about three seconds.
                int sinceMs = 0;
                while (sc.Status != status_target)
                {
                    msg = $@"ExternalService.{nameof(WaitOnService)}:[{sinceMs} ms] Waiting on service '{svcname}' - status '{sc.Status.ToString()}' != {status_target.ToString()}";
                    this._Logger?.Info(msg);
                    Thread.Sleep(1000);
                    sinceMs += 1000;
                    if (sinceMs >= waitMs)
                    {
                        break;
                    }
                    // ServiceController caches Status after the first read until Refresh is
                    // called, so a fresh controller is made each round to see the current state.
                    sc.Dispose();
                    sc = new ServiceController(svcname);

                    // Early abort only applies when waiting for Stopped with kill requested. A
                    // service that is still Running, or otherwise not StopPending, is not heading
                    // toward Stopped, so the loop exits and the kill path below takes over.
                    if ((sc.Status != status_target) && (status_target == ServiceControllerStatus.Stopped) &&
                        (sc.Status != ServiceControllerStatus.StopPending) && kill)
                    {
                        msg = $@"ExternalService.{nameof(WaitOnService)}:[{sinceMs} ms] [ABORT Wait & KILL] service '{svcname}' - status '{sc.Status.ToString()}' != {status_target.ToString()}";
                        this._Logger?.Info(msg);
                        break;
                    }
                }
                // ret is true only when the last status read matches the target exactly;
                // intermediate states such as StopPending count as not reached.
                ret = sc.Status == status_target;
                msg = $@"ExternalService.{nameof(WaitOnService)}:[{svcname}] - after while - status '{sc.Status.ToString()}' vs {status_target.ToString()}, SET ret = {ret}";
                this._Logger?.Info(msg);
            }
            catch (Exception ex)
            {
                // On an exception, for example when no service of that name exists, ret stays
                // false and the kill path below still runs if kill is set.
                msg = @"ExternalService.WaitOnService:['" + svcname + @"'] Exception " + ex.Message;
                this._Logger?.Error(msg);
            }
            // The non-short-circuit & gives the same result as && here because both operands are
            // plain bools.
            if (!ret & kill)
            {
                // The service name is used as the process name; ret now reflects whether a process
                // was killed, not the service status.
                ret = this.KillProcessByName(svcname);
                msg = $@"ExternalService.{nameof(WaitOnService)}:[{svcname}] - KILL PATH [SET ret = {ret}]";
                this._Logger?.Info(msg);
            }
            sc?.Dispose();
            return ret;
        }

        /// <summary>
        /// Inverse of WaitOnService: polls once a second while the service is still in
        /// status_ANTI_target and returns true once it has moved to any other status. Callers use
        /// it to wait out StartPending or StopPending without requiring a particular end state.
        /// </summary>
        internal bool WaitOnServiceANTI(string svcname, ServiceControllerStatus status_ANTI_target, int waitMs = 3000)
        {
            bool ret = false;
            ServiceController sc = new ServiceController(svcname);

            try
            {
                int sinceMs = 0;
                // A service already out of the given status skips the loop entirely and returns
                // true at once.
                while (sc.Status == status_ANTI_target)
                {
                    this._Logger?.Info($@"ExternalService.{nameof(WaitOnServiceANTI)}:[{sinceMs} ms] Waiting for change: service '{svcname}' - status '{sc.Status.ToString()}' == {status_ANTI_target.ToString()}");
                    Thread.Sleep(1000);
                    sinceMs += 1000;
                    if (sinceMs >= waitMs)
                    {
                        break;
                    }
                    sc.Dispose();
                    sc = new ServiceController(svcname);
                }
                // ret is true for any status other than the one being waited out, including
                // Stopped after a failed start.
                ret = sc.Status != status_ANTI_target;
                this._Logger?.Info($@"ExternalService.{nameof(WaitOnServiceANTI)}:[{svcname}] - after while - status '{sc.Status.ToString()}' vs {status_ANTI_target.ToString()}, SET ret = {ret}");
            }
            catch (Exception ex)
            {
                this._Logger?.Error(@"ExternalService.WaitOnServiceANTI:['" + svcname + @"'] Exception " + ex.Message);
            }
            sc?.Dispose();
            return ret;
        }

        /// <summary>
        /// Read in a method of its own: where ServiceController has no StartType (Mono), the call
        /// fails here, inside the callers' try blocks, not the whole caller.
        /// </summary>
        private static ServiceStartMode StartTypeOf(ServiceController sc)
        {
            return sc.StartType;
        }

        /// <summary>
        /// Starts a service, by default without waiting. It returns true only when this call issued
        /// Start, and false when the service was already Running or StartPending or when anything
        /// threw. StartupOurServices uses that result to tell a first-time start from one already
        /// in progress.
        /// </summary>
        private bool StartService(string svcname, bool setManual = true, bool block = false, int waitMs = 3000)
        {
            ServiceController sc1 = new ServiceController(svcname);
            try
            {
                string msg;

                // Only an Automatic start type is switched to Manual; Manual and Disabled services
                // keep their setting.
                if (setManual && (StartTypeOf(sc1) == ServiceStartMode.Automatic))
                {
                    try
                    {
                        // uint.MaxValue is the Win32 no-change value, and the null strings also
                        // leave their settings as they are, so only the start type is altered.
                        if (!NativeMethods.ChangeServiceConfig(
                            sc1.ServiceHandle.DangerousGetHandle(),
                            uint.MaxValue,                       // dwServiceType
                            (uint)ServiceStartMode.Manual,       // dwStartType
                            uint.MaxValue,                       // dwErrorControl
                            null,                                // lpBinaryPathName
                            null,                                // lpLoadOrderGroup
                            IntPtr.Zero,                         // lpdwTagId
                            null,                                // lpDependencies
                            null,                                // lpServiceStartName
                            null,                                // lpPassword
                            null                                 // lpDisplayName
                            )
                            )
                        {
                            // The Win32 error code is read immediately after the failed call,
                            // before any other call can replace it.
                            int errorCode = Marshal.GetLastWin32Error();
                            msg = $@"ExternalService.{nameof(StartService)}: ChangeServiceConfig service '{svcname}' failed! {errorCode}";
                            this._Logger?.Error(msg);
                        }
                        else
                        {
                            this._Logger?.Info(@"ExternalService.StartService: ChangeServiceConfig service '" + svcname + @"' to Manual succeeded");
                        }
                    }
                    catch (Exception ex1)
                    {
                        string msg1 = @"ExternalService.StartService: ChangeServiceConfig service '" + svcname + @"' - Exception " + ex1.Message;
                        this._Logger?.Error(msg1);
                    }
                }
                // Returning false here is how an already-running service is reported; no Start is
                // issued, and the controller is disposed before returning.
                if (sc1.Status == ServiceControllerStatus.Running || sc1.Status == ServiceControllerStatus.StartPending)
                {
                    msg = @"ExternalService.StartService: service '" + svcname + @"' - already starting/running - status '" + sc1.Status.ToString() + @"'";
                    this._Logger?.Info(msg);
                    sc1?.Dispose();
                    return false;
                }
                msg = @"ExternalService.StartService: service '" + svcname + @"' - status before Start attempt = '" + sc1.Status.ToString() + @"'";
                this._Logger?.Info(msg);
                // Start throws if the service cannot be started, for example when it is disabled;
                // that lands in the outer catch and the method returns false.
                sc1.Start();
                sc1.Dispose();
                // A new controller is created because the old one would keep reporting the cached
                // pre-start status.
                sc1 = new ServiceController(svcname);
                // StartTypeOf is read again only for this log line. If it throws here, Start has
                // already been issued but the outer catch makes the method return false.
                msg = $@"ExternalService.{nameof(StartService)}:[block={block}] Starting service '{svcname}' - status '{sc1.Status.ToString()}' [StartType={StartTypeOf(sc1).ToString()}]";
                this._Logger?.Info(msg);
                // Only the blocking form waits; without it, the status logged above is whatever
                // the service reported right after Start.
                if (block)
                {
                    int sumtime = 0;
                    while (sc1.Status != ServiceControllerStatus.Running)
                    {
                        msg = $@"ExternalService.{nameof(StartService)}:[{sumtime} ms] Waiting on start of service '{svcname}' - status '{sc1.Status.ToString()}'";
                        this._Logger?.Info(msg);
                        Thread.Sleep(1000);
                        sumtime += 1000;
                        // A waitMs of 0 or less means no time limit, so the loop waits until
                        // Running. With waitMs 10000 it gives up after ten one-second sleeps.
                        if ((waitMs > 0) && (sumtime >= waitMs))
                        {
                            break;
                        }
                        sc1.Dispose();
                        sc1 = new ServiceController(svcname);
                    }
                }
                msg = @"ExternalService.StartService: service '" + svcname + @"' - status '" + sc1.Status.ToString() + @"' -- return true";
                sc1?.Dispose();
                // true means Start was issued, not that Running was reached; a blocking wait that
                // timed out still returns true.
                return true;
            }
            catch (Exception ex)
            {
                string msg1 = @"ExternalService.StartService: Starting service '" + svcname + @"' failed! " + ex.Message;
                this._Logger?.Error(msg1);
            }
            sc1?.Dispose();
            return false;
        }

        /// <summary>
        /// Sends a stop request and retries once a second while Stop keeps failing, up to waitMs.
        /// Returns true when the service is already Stopped or StopPending, when Stop was accepted,
        /// or when the service turns out to be stopped after a failed Stop. It never waits for
        /// Stopped; StopOurServices does that afterwards with WaitOnService.
        /// </summary>
        private bool StopService(string svcname, bool setManual = false, int waitMs = 10000)
        {
            ServiceController sc1 = new ServiceController(svcname);
            try
            {
                string msg;

                if (setManual && (StartTypeOf(sc1) == ServiceStartMode.Automatic))
                {
                    try
                    {
                        if (!NativeMethods.ChangeServiceConfig(
                            sc1.ServiceHandle.DangerousGetHandle(),
                            uint.MaxValue,                       // dwServiceType
                            (uint)ServiceStartMode.Manual,       // dwStartType
                            uint.MaxValue,                       // dwErrorControl
                            null,                                // lpBinaryPathName
                            null,                                // lpLoadOrderGroup
                            IntPtr.Zero,                         // lpdwTagId
                            null,                                // lpDependencies
                            null,                                // lpServiceStartName
                            null,                                // lpPassword
                            null                                 // lpDisplayName
                            )
                            )
                        {
                            int errorCode = Marshal.GetLastWin32Error();
                            msg = $@"ExternalService.{nameof(StopService)}: ChangeServiceConfig service '{svcname}' failed! {errorCode}";
                            this._Logger?.Error(msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        string msg1 = @"ExternalService.StopService: ChangeServiceConfig service '" + svcname + @"' - Exception " + ex.Message;
                        this._Logger?.Error(msg1);
                    }
                }
                // StopPending counts as done, so a service still shutting down is reported as
                // stopped here.
                if (sc1.Status == ServiceControllerStatus.Stopped || sc1.Status == ServiceControllerStatus.StopPending)
                {
                    msg = @"ExternalService.StopService: service '" + svcname + @"' - already stopped/stopping - sc1 status '" + sc1.Status.ToString() + @"'";
                    this._Logger?.Info(msg);
                    return true;
                }

                // Retry budget: with waitMs 10000, each failed attempt sleeps 1000 ms, so counter
                // reaches 10000 after the tenth failure and the loop ends after ten attempts.
                int counter = 0;
                int iteration = 1;
                do
                {
                    try
                    {
                        // Stop returns once the request is accepted, which is treated as success
                        // without waiting for the Stopped state.
                        sc1.Stop();
                        sc1.Dispose();
                        sc1 = new ServiceController(svcname);
                        msg = $@"ExternalService.{nameof(StopService)}: [#{iteration}] Stopped service '{svcname}' - sc1 status '{sc1.Status.ToString()}' [StartType={StartTypeOf(sc1).ToString()}] -- return true";
                        this._Logger?.Info(msg);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Stop can throw when the service is no longer running by the time of the
                        // call; if it is then found Stopped, that still counts as success.
                        if (sc1.Status == ServiceControllerStatus.Stopped)
                        {
                            msg = $@"ExternalService.{nameof(StopService)}: [#{iteration}] Stopped service '{svcname}' - sc1 status '{sc1.Status.ToString()}' [StartType={StartTypeOf(sc1).ToString()}] -- return true";
                            this._Logger?.Info(msg);
                            sc1.Dispose();
                            return true;
                        }
                        else
                        {
                            string msg1 = $@"ExternalService.{nameof(StopService)}: sc1.Stop() [#{iteration}] failed for service '{svcname}' failed! - sc1 status '{sc1.Status.ToString()}', Exception {ex.Message}";
                            this._Logger?.Error(msg1);
                        }
                    }
                    // With waitMs 0 there is no sleep and counter stays 0, so the while test fails
                    // and only one attempt is made.
                    if (waitMs > 0)
                    {
                        Thread.Sleep(1000);
                        counter += 1000;
                        iteration += 1;
                    }
                    // A fresh controller lets the next Stop and its status check see the current
                    // state rather than the cached one.
                    sc1.Dispose();
                    sc1 = new ServiceController(svcname);
                }
                while ((waitMs > 0) && (counter < waitMs));
            }
            catch (Exception ex)
            {
                string msg1 = @"ExternalService.StopService: Stop service '" + svcname + @"' failed! " + ex.Message;
                this._Logger?.Error(msg1);
            }
            sc1?.Dispose();
            return false;
        }

        /// <summary>
        /// Lazy recovery for accessors that find a manager missing. It starts the network service
        /// only when the feature is switched on and the mutex is absent, then builds any missing
        /// managers if the mutex is now present.
        /// </summary>
        private void CheckAndStartBWC_and_InitializeBWC()
        {

            if (!IsBWCServiceRunning(this._Logger) && this.NetworkStateValue)
            {
                // Non-blocking start with a switch to Manual. Because the call does not wait, the
                // mutex test below can still fail on this pass if the service has not created the
                // mutex yet.
                this.StartService(Network._ecNetworkService, true, false, 3000);
            }
            // Tested again after the start attempt. InitializeBWC is called without force, so only
            // null manager fields are filled and existing ones are kept.
            if (IsBWCServiceRunning(this._Logger))
            {
                this._Logger?.Info($@"{nameof(ExternalService)}.{nameof(this.CheckAndStartBWC_and_InitializeBWC)}: calling InitializeBWC");
                this.InitializeBWC();
            }
            else
            {
                this._Logger?.Info($@"{nameof(ExternalService)}.{nameof(this.CheckAndStartBWC_and_InitializeBWC)}: !IsBWCServiceRunning, skipping InitializeBWC");
            }
        }

        /// <summary>
        /// Brings the service set up in a fixed order: network service, then the APS service or a
        /// wait for the network service, then _dbwmsvc, then a forced manager rebuild, then waits
        /// for the rest to settle. GetSettingValue and SetSettingValue call it on every access
        /// while the feature is on. With services already running, the starts and waits return
        /// quickly, but the forced InitializeBWC still rebuilds every manager each time.
        /// </summary>
        private void StartupOurServices()
        {

            // startedService is true only if this call issued Start, which tells the ICM branch
            // below whether this is a first-time start.
            bool startedService = this.StartService(Network._ecNetworkService, true, false, 3000);

            // Outside ICM mode, the APS service is started blocking, for up to 10 seconds, before
            // anything else continues.
            if (!Network._ICMMode)
            {
                this._Logger?.Info($@"{nameof(ExternalService)}.{nameof(this.StartupOurServices)}: starting {Network._ecAPSService}");
                this.StartService(Network._ecAPSService, true, true, 10000);
            }
            else
            {
                int maxWaitMs = 10000;

                // After a first-time start, the code waits up to 10 seconds for the mutex itself,
                // which is what manager creation below depends on. Otherwise it waits up to 10
                // seconds for Running status.
                if (startedService)
                {
                    int sumtime = 0;
                    while (!IsBWCServiceRunning(this._Logger))
                    {
                        this._Logger?.Info($@"{nameof(ExternalService)}.{nameof(this.StartupOurServices)}:[FIRST TIME startup of '{Network._ecNetworkService}'][{sumtime} ms] Waiting on IsBWCServiceRunning");
                        Thread.Sleep(1000);
                        sumtime += 1000;
                        if (sumtime >= maxWaitMs)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    this._Logger?.Info($@"{nameof(ExternalService)}.{nameof(this.StartupOurServices)}: waiting up to {maxWaitMs} ms for '{Network._ecNetworkService}' to start...");
                    this.WaitOnService(Network._ecNetworkService, ServiceControllerStatus.Running, maxWaitMs, false);
                }
            }

            // _dbwmsvc is started without waiting; its StartPending state is waited out at the end
            // of this method.
            this.StartService(Network._dbwmsvc, true, false, 3000);

            // Managers are created only when the mutex is present; force=true rebuilds all of them
            // even if they already exist.
            if (IsBWCServiceRunning(this._Logger))
            {
                this.InitializeBWC(true);
            }

            // In ICM mode the APS service only has to leave StartPending, while outside it the
            // service must reach Running; both waits are capped at 10 seconds.
            if (Network._ICMMode)
            {
                this.WaitOnServiceANTI(Network._ecAPSService, ServiceControllerStatus.StartPending, 10000);
            }
            else
            {
                this.WaitOnService(Network._ecAPSService, ServiceControllerStatus.Running, 10000, false);
            }
            // _dbwmsvc only needs to leave StartPending here, again capped at 10 seconds.
            this.WaitOnServiceANTI(Network._dbwmsvc, ServiceControllerStatus.StartPending, 10000);
        }

        /// <summary>
        /// Releases the manager references first so no accessor talks to a stopping service. It
        /// then issues stop requests to _dbwmsvc, to the APS service outside ICM mode, and to the
        /// network service, and only afterwards waits for each to reach Stopped.
        /// </summary>
        private void StopOurServices(bool setManual = false)
        {
            this.ReleaseBWC();
            // Stops are issued back to back without waiting, so the services shut down in
            // parallel; the waits below collect them.
            this.StopService(Network._dbwmsvc, setManual, 10000);
            if (!Network._ICMMode)
            {
                // In ICM mode the APS service is not stopped here.
                this.StopService(Network._ecAPSService, setManual, 10000);
            }
            this.StopService(Network._ecNetworkService, setManual, 10000);

            // Only _dbwmsvc is waited on with kill set: if it is neither stopped nor stopping when
            // checked, its process is killed by name.
            this.WaitOnService(Network._dbwmsvc, ServiceControllerStatus.Stopped, 10000, true);
            if (!Network._ICMMode)
            {
                // Outside ICM mode the network service gets 3 seconds and the APS service 10. In
                // ICM mode the APS service was never stopped, so the code only waits for it to
                // leave StopPending.
                this.WaitOnService(Network._ecNetworkService, ServiceControllerStatus.Stopped, 3000, false);
                this.WaitOnService(Network._ecAPSService, ServiceControllerStatus.Stopped, 10000, false);
            }
            else
            {
                this.WaitOnService(Network._ecNetworkService, ServiceControllerStatus.Stopped, 10000, false);
                this.WaitOnServiceANTI(Network._ecAPSService, ServiceControllerStatus.StopPending, 10000);
            }

        }

        /// <summary>
        /// start the External Service
        /// </summary>
        public void OnActivate()
        {
            // The time-jump reference date is seeded before services are touched, so it exists
            // before any telemetry check can run.
            this.InitYesterdayYesterdayJumpRefString();

            // The cached state decides which way activation goes. On starts everything and pushes
            // the cached feature settings; off stops the services and switches them to Manual.
            if (Settings.Settings.CacheOfNetworkState.Value)
            {
                this._Logger?.Info($@"{nameof(ExternalService.OnActivate)}:[CacheOfNetworkState=true] NetworkState_SetTrue_Helper");
                this.NetworkState_SetTrue_Helper();

            }
            else
            {
                this._Logger?.Info($@"{nameof(ExternalService.OnActivate)}:[CacheOfNetworkState=false] {nameof(this.StopOurServices)}");
                this.StopOurServices(this._SET_SERVICES_TO_MANUAL);
            }
        }

        /// <summary>
        /// Occurs when the plugin is unloaded.
        /// </summary>
        public void OnDeactivate()
        {
            this._Logger?.Info($@"{nameof(ExternalService)}.{nameof(this.OnDeactivate)}:[ENTRY] calling {nameof(this.DisableAndStopServices)}");
            // false means this is not the network stop path, so when the state is on, the feature
            // switches in the service object are also turned off.
            this.DisableAndStopServices(false);
            this._Logger?.Info($@"{nameof(ExternalService)}.{nameof(this.OnDeactivate)}:[EXIT]");
        }

        /// <summary>
        /// start the service
        /// </summary>
        public void OnStart()
        {
            // Only seeds the time-jump reference; services are not started here.
            this.InitYesterdayYesterdayJumpRefString();
        }

        /// <summary>
        /// yyyy-MM-dd of the day used as 'yesterday' by the time-jump check; empty means not yet
        /// seeded. It advances in CheckIfTimeSkippedAndTelemetryMissed and whenever
        /// PollSendECNS_Telemetry processes a day.
        /// </summary>
        private string _yesterdayStringForTimeJumpDetection = "";

        private void InitYesterdayYesterdayJumpRefString()
        {
            // signal that we should check for jump

            if (this._yesterdayStringForTimeJumpDetection.Length == 0)
            {
                // Only an empty value is seeded, so repeated OnActivate or OnStart calls keep the
                // earlier date.
                DateTime yesterday = DateTime.Now.AddDays(-1);
                string yesterdayFull = yesterday.ToString(@"o");
                // The round-trip "o" format begins with the date as YYYY-MM-DD, so the first ten
                // characters are the date alone, in the same form used when comparing telemetry
                // timestamps.
                this._yesterdayStringForTimeJumpDetection = yesterdayFull.Substring(0, 10);
            }
        }

        /// <summary>
        /// stop the service
        /// </summary>
        /// <param name="fromNetworkOnStop"></param>
        public void OnStop(bool fromNetworkOnStop = false)
        {
            this.DisableAndStopServices(fromNetworkOnStop);
        }

        /// <summary>
        ///  change: clean all rules and set default
        /// </summary>
        private void DisableAndStopServices(bool fromNetworkOnStop = false)
        {
            // When the feature is on, the helper turns off features, clears priority rules,
            // disables bandwidth control and stops the services. The stop below then finds them
            // already stopped or stopping, so StopService returns early. The cached state itself
            // is left on.
            if (Settings.Settings.CacheOfNetworkState.Value)
            {
                this.NetworkState_SetFalse_Helper(true, fromNetworkOnStop);
            }
            // Runs whether or not the state was on, so deactivation always ends with the services
            // stopped and set to Manual.
            this.StopOurServices(this._SET_SERVICES_TO_MANUAL);
        }

        /// <summary>
        /// Clears the priority application BWC.
        /// </summary>
        public void ClearPriorityApplicationBWC()
        {
            // The setter treats "0" as a request to clear every process and domain rule.
            PriorityApplicationBWCValue = "0";
        }

        /// <summary>
        /// initialize Torritix Bandwidth Control service
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void InitializeBWC(bool force = false)
        {
            // Builds the manager chain in dependency order: the root from its COM class id, then
            // the factory from the root, then each manager from the factory. Without force only
            // null fields are filled; with force all are replaced. The method is Synchronized, so
            // it locks on this instance and cannot interleave with ReleaseBWC or another
            // initialization.
            bool forced_reinit = false;
            try
            {
                if( (this._pIBandwidthControlManager == null) || (force) )
                {
                    // forced_reinit is true only when force is set and a root already existed; it
                    // suppresses success logging on the repeated rebuilds done by
                    // StartupOurServices.
                    forced_reinit = this._pIBandwidthControlManager != null;
                    // CreateInstance throws when the class is not registered or cannot start. The
                    // catch at the end then logs, and any fields not yet replaced keep their old
                    // values.
                    this._pIBandwidthControlManager = (BandwidthControlManager)Activator.CreateInstance(
                        Marshal.GetTypeFromCLSID(new Guid(@"BF2E3B84-9D7F-4DA7-9EDC-104BDCC37727")));

                    if (this._pIBandwidthControlManager == null)
                    {
                        this._Logger?.Error(@"" + nameof(InitializeBWC) + @": failed to create _pIBandwidthControlManager [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                    }
                    else
                    {
                        // Initialize is called only on a newly created root, with fixed arguments.
                        this._pIBandwidthControlManager.Initialize(8, 0, 0, "", "");
                        if (!forced_reinit)
                        {
                            this._Logger?.Info(@"" + nameof(InitializeBWC) + @": _pIBandwidthControlManager Initialized [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                    }
                }
                // With force, the factory is fetched again from the new root, so every manager
                // below comes from the same root.
                if ( (this._pIFactoryManager == null) || (force) )
                {
                    if (this._pIBandwidthControlManager != null)
                    {
                        this._pIFactoryManager = (IFactoryManager)this._pIBandwidthControlManager.GetFactoryManager();

                        if (this._pIFactoryManager == null)
                        {
                            this._Logger?.Error(@"" + nameof(InitializeBWC) + @": failed to create _pIFactoryManager [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                        else if (!forced_reinit)
                        {
                            this._Logger?.Info(@"" + nameof(InitializeBWC) + @": _pIFactoryManager created [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                    }
                }
                // Each later manager is fetched only when the factory is available; if the factory
                // is null, the corresponding fields keep whatever they held before.
                if ( (this._pConfigManager == null) || (force) )
                {
                    if (this._pIFactoryManager != null)
                    {
                        this._pConfigManager = (ConfigurationManager)this._pIFactoryManager.GetConfigurationManager();

                        if (this._pConfigManager == null)
                        {
                            this._Logger?.Error(@"" + nameof(InitializeBWC) + @": failed to create _pConfigManager [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                        else if (!forced_reinit)
                        {
                            this._Logger?.Info(@"" + nameof(InitializeBWC) + @": _pConfigManager created [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                    }
                }
                if ( (this._pIRulesManager == null) || (force) )
                {
                    if (this._pIFactoryManager != null)
                    {
                        this._pIRulesManager = (IRulesManager)this._pIFactoryManager.GetRulesManager();

                        if (this._pIRulesManager == null)
                        {
                            this._Logger?.Error(@"" + nameof(InitializeBWC) + @": failed to create _pIRulesManager [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                        else if (!forced_reinit)
                        {
                            this._Logger?.Info(@"" + nameof(InitializeBWC) + @": _pIRulesManager created [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                    }
                }
                if ((this._pICategoriesManager == null) || (force))
                {
                    if (this._pIFactoryManager != null)
                    {
                        this._pICategoriesManager = (ICategoriesManager)this._pIFactoryManager.GetCategoriesManager();

                        if (this._pICategoriesManager == null)
                        {
                            this._Logger?.Error(@"" + nameof(InitializeBWC) + @": failed to create _pICategoriesManager [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                        else if (!forced_reinit)
                        {
                            this._Logger?.Info(@"" + nameof(InitializeBWC) + @": _pICategoriesManager created [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                    }
                }
                if ( (this._pINetworkManager == null) || (force) )
                {
                    if (this._pIFactoryManager != null)
                    {
                        this._pINetworkManager = (INetworkManager)this._pIFactoryManager.GetNetworkManager();

                        if (this._pINetworkManager == null)
                        {
                            this._Logger?.Error(@"" + nameof(InitializeBWC) + @": failed to create _pINetworkManager [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                        else if (!forced_reinit)
                        {
                            this._Logger?.Info(@"" + nameof(InitializeBWC) + @": _pINetworkManager created [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                    }
                }
                if ( (this._pIMultiInterfaceManager == null) || (force) )
                {
                    if (this._pIFactoryManager != null)
                    {
                        this._pIMultiInterfaceManager = (IMultiInterfaceManager)this._pIFactoryManager.GetMultiInterfaceManager();

                        if (this._pIMultiInterfaceManager == null)
                        {
                            this._Logger?.Error(@"" + nameof(InitializeBWC) + @": failed to create _pIMultiInterfaceManager [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                        else if (!forced_reinit)
                        {
                            this._Logger?.Info(@"" + nameof(InitializeBWC) + @": _pIMultiInterfaceManager created [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                        }
                    }
                }

                // Gateways are discovered only when all six managers checked by BWCIsAvailable are
                // present. The map is recreated empty first, so entries from an earlier run are
                // dropped.
                if (this.BWCIsAvailable())
                {
                    this._Logger?.Info(@"" + nameof(InitializeBWC) + @": BWC Initialized. [force=" + force + @", forced_reinit=" + forced_reinit + @"]");

                    this._dictSsid2Isp = new Dictionary<string, Isp>();
                    if (this._dictSsid2Isp == null)
                    {
                        this._Logger?.Info(@"" + nameof(InitializeBWC) + @": _dictSsid2Isp = new Dictionary<string, Isp>() returned null! [force=" + force + @", forced_reinit=" + forced_reinit + @"]");
                    }
                    // forced_reinit is passed on so that repeated forced rebuilds do not log the
                    // whole gateway list each time.
                    this.DiscoverGateways(forced_reinit);
                }

            }
            catch (Exception ex)
            {
                // Any failure is logged with both flags; fields already set in this call stay set.
                this._Logger?.Error($@"{nameof(InitializeBWC)} - exception: {ex.Message} [force={force}, forced_reinit={forced_reinit}]");
            }
        }

        /// <summary>
        /// release Torritix Bandwidth Control service
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ReleaseBWC()
        {
            // Drops all manager references and the gateway map without calling into the objects;
            // the next accessor that needs one goes through CheckAndStartBWC_and_InitializeBWC.
            // The method is Synchronized, so it cannot run halfway through InitializeBWC on
            // another thread.
            try
            {
                this._Logger?.Info(@"" + nameof(ReleaseBWC));

                // Cleared in reverse order of creation, ending with the root object.
                this._dictSsid2Isp = null;
                this._pIMultiInterfaceManager = null;
                this._pINetworkManager = null;
                this._pICategoriesManager = null;
                this._pIRulesManager = null;
                this._pIFactoryManager = null;
                this._pConfigManager = null;
                this._pIBandwidthControlManager = null;
            }
            catch (Exception ex)
            {
                this._Logger?.Error(@"" + nameof(ReleaseBWC) + @" - exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns a text table of the network manager's entries. If the network manager is null or
        /// the call fails, the exception is caught and a fixed 'None' table is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private string GetBWCReport()
        {
            try
            {
                // GetNetworkInfoList returns parallel arrays, one element per network, indexed
                // together below.
                this._pINetworkManager.GetNetworkInfoList(out string[] strAddrName, out string[] strArrayName, out int[] iArrayID, out bool[] bArrayConn, out string[] strArrayCategory, out string[] strArrayClass, out long[] lArrayBandwidthUp, out long[] lArrayBandwidthDown, out long[] lArrayPriority);

                string networkInfo = "\nNetwork Info:\n";
                // The name array's length drives the loop and every other array is indexed with
                // the same i, so a shorter array ends in the catch and the fallback text.
                for (int i = 0; i < strArrayName.Length; i++)
                {
                    // Example line: "ID = 2, Name = N, Gateway = G, connected = True, BW UP =
                    // 1000, BW DOWN = 5000" followed by a newline.
                    networkInfo +=
                    $@"ID = {iArrayID[i]}, Name = {strArrayName[i]}, Gateway = {strAddrName[i]}, connected = {bArrayConn[i]}, BW UP = {lArrayBandwidthUp[i]}, BW DOWN = {lArrayBandwidthDown[i]}" +
                    "\n";
                }
                networkInfo += "\n";
                return networkInfo;
            }
            catch (Exception ex)
            {
                string msg = @"Network Service failed - " + ex.Message;
                this._Logger?.Error(msg);
            }
            // Fallback text when the network manager is missing or the call fails.
            return "\nNetwork Info:\nNone\n";
        }

        /// <summary>
        /// Check if BWC is available
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool BWCIsAvailable()
        {
            // True only when six managers are set; the categories manager is not required here.
            return (
                (this._pIBandwidthControlManager != null) &&
                (this._pConfigManager != null) &&
                (this._pIFactoryManager != null) &&
                (this._pIRulesManager != null) &&
                (this._pINetworkManager != null) &&
                (this._pIMultiInterfaceManager != null));
        }

        /// <summary>
        /// Getter with side effects: when any required manager is missing, it drops the whole chain
        /// and tries to start the service and rebuild it. Outside ICM mode it then needs the shared
        /// service object, a complete chain and IsRunning. In ICM mode a complete chain alone
        /// returns true.
        /// </summary>
        private bool ServiceAvailableValue
        {
            get
            {
                // GET service status
                try
                {
                    if (!this.BWCIsAvailable())
                    {
                        // Releasing first means the rebuild starts from a fresh root instead of
                        // mixing new managers with surviving old ones, since InitializeBWC without
                        // force only fills null fields.
                        this.ReleaseBWC();
                        this.CheckAndStartBWC_and_InitializeBWC();
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ServiceAvailableValue)} - EXCEPTION: {ex.Message}");
                }
                // Outside ICM mode, a missing service object makes the answer false regardless of
                // the managers.
                if ((!Network._ICMMode) && (Network._IntelConnect == null))
                {
                    this._Logger?.Warn($@"{nameof(ExternalService)}.{nameof(ServiceAvailableValue)}:[!_ICMMode][_IntelConnect = null] returning false");
                    return false;
                }

                if (!this.BWCIsAvailable())
                {
                    this._Logger?.Warn($@"{nameof(ExternalService)}.{nameof(ServiceAvailableValue)}:[!BWCIsAvailable()] returning false");
                    return false;
                }
                if (!Network._ICMMode)
                {
                    this._Logger?.Warn($@"{nameof(ExternalService)}.{nameof(ServiceAvailableValue)}:[!_ICMMode] returning Network._IntelConnect.IsRunning");
                    // UpdateArt is assigned from Art.Make() before IsRunning is read, the same
                    // step taken before most calls to the service object in this class.
                    Network._IntelConnect.UpdateArt = Art.Make();
                    return Network._IntelConnect.IsRunning;
                }
                this._Logger?.Warn($@"{nameof(ExternalService)}.{nameof(ServiceAvailableValue)}: returning true");
                // ICM mode only needs the manager chain.
                return true;
            }
        }

        private bool IsLocationServicesEnabledValue
        {
            // GET service status
            get
            {
                return LocationPrivacyHelper.isLocationServicesToggleOn();
            }
        }

        private bool IsDBSCapableValue
        {
            // GET service status
            get
            {
                return this.IsDBSCapable();
            }
        }

        /// <summary>
        /// Adapter count from the service object; 0 in ICM mode, when the object is null, or when
        /// the read throws.
        /// </summary>
        private ulong NumberWifiAdaptersValue
        {
            get
            {
                try
                {
                    if (!Network._ICMMode)
                    {
                        if (Network._IntelConnect != null)
                        {
                            return Network._IntelConnect.NumberWifiAdapters;
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.NumberWifiAdaptersValue)}: Network._IntelConnect is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExternalService.NumberWifiAdaptersValue)} - exception: " + ex.Message);
                }
                return 0;
            }
        }

        /// <summary>
        /// Turns the feature on: starts the services, waits up to ten seconds for the service
        /// object to report running, then pushes each cached feature setting into the live
        /// services. Called by OnActivate and by the NetworkStateValue setter. The cached Settings
        /// values are only read here, except in the headless branch.
        /// </summary>
        private void NetworkState_SetTrue_Helper()
        {
            this._Logger?.Info($@"{nameof(NetworkState_SetTrue_Helper)}: calling StartupOurServices");
            this.StartupOurServices();
            if ((!Network._ICMMode) && (Network._IntelConnect != null))
            {
                // The check comes before the sleep, so an already-running service costs no wait;
                // one that never starts costs ten one-second sleeps.
                int tries = 0;
                do
                {
                    if (Network._IntelConnect.IsRunning)
                    {
                        this._Logger?.Info($@"{nameof(NetworkState_SetTrue_Helper)}: [Network._IntelConnect.IsRunning is true]");
                        break;
                    }
                    this._Logger?.Info($@"{nameof(NetworkState_SetTrue_Helper)}: [Network._IntelConnect.IsRunning is false] ... waiting...");
                    Thread.Sleep(1000);
                    tries++;
                }
                while (tries < 10);
            }

            this._Logger?.Info($@"{nameof(NetworkState_SetTrue_Helper)}: BWCEnableValue = true");
            // Setting BWCEnableValue may itself try to start and initialize the service if the
            // configuration manager is still null.
            this.BWCEnableValue = true;

            this._Logger?.Info($@"{nameof(NetworkState_SetTrue_Helper)}: DBWMEnableValue = {Settings.Settings.CacheOfOptimizeTraffic.Value}");
            // Set from the cached Optimize Traffic setting and then read back below, so the branch
            // follows what the service actually holds. If the write failed, the read returns false
            // and the conference branch is used.
            this.DBWMEnableValue = Settings.Settings.CacheOfOptimizeTraffic.Value;

            if (DBWMEnableValue)
            {
                // RTAudioDetectValue & "Optimize Traffic" Conflict
                this._Logger?.Info($@"{nameof(NetworkState_SetTrue_Helper)}: RTAudioDetectValue = false [due to DBWMEnableValue = true]");
                // Optimize Traffic and conference audio detection are kept mutually exclusive:
                // with Optimize Traffic on, audio detection is forced off without changing its
                // cached value.
                this.RTAudioDetectValue = false;
            }
            else
            {
                // With Optimize Traffic off, audio detection is restored from the cached
                // conference setting.
                this._Logger?.Info($@"{nameof(NetworkState_SetTrue_Helper)}: RTAudioDetectValue = {Settings.Settings.CacheOfConferenceBandwidthPerformance.Value}");
                this.RTAudioDetectValue = Settings.Settings.CacheOfConferenceBandwidthPerformance.Value;
            }

            this._Logger?.Info($@"{nameof(NetworkState_SetTrue_Helper)}: APSEnableValue = {Settings.Settings.CacheOfNetworkAutoSwitch.Value}");
            // Written through APSEnableValue rather than NetworkAutoSwitchValue, so the cached
            // setting is neither rewritten nor saved.
            this.APSEnableValue = Settings.Settings.CacheOfNetworkAutoSwitch.Value;

            if (ProxySettings.HeadlessMode)
            {
                this._Logger?.Info($@"{nameof(NetworkState_SetTrue_Helper)}: HeadlessMode = {ProxySettings.HeadlessMode}, forcing NetworkAutoSwitchValue = false");
                // Goes through the NetworkAutoSwitchValue setter, so if the cached value was true
                // it is also changed to false and saved.
                this.NetworkAutoSwitchValue = false;
            }
            else
            {
                this._Logger?.Info($@"{nameof(NetworkState_SetTrue_Helper)}: HeadlessMode = {ProxySettings.HeadlessMode}, leaving NetworkAutoSwitchValue = {NetworkAutoSwitchValue}");
            }

            // Multi-interface mode follows the CBT switch read from the service object; in ICM
            // mode that read is false, so multi-interface mode is turned off.
            this.LBEnableValue = this.CBTEnableValue;
        }

        /// <summary>
        /// Turns the feature off in the live services while leaving the cached Settings values
        /// intact, so NetworkState_SetTrue_Helper can restore them later. It ends by stopping the
        /// services.
        /// </summary>
        private void NetworkState_SetFalse_Helper(bool clearP1s = false, bool fromNetworkOnStop = false)
        {
            // On the network stop path, the APS, DBWM and audio-detection switches are left as
            // they are in the service object.
            if (!fromNetworkOnStop)
            {
                this._Logger?.Info($@"{nameof(NetworkState_SetFalse_Helper)}: APSEnableValue = false");
                this.APSEnableValue = false;

                this._Logger?.Info($@"{nameof(NetworkState_SetFalse_Helper)}: DBWMEnableValue = false");
                this.DBWMEnableValue = false;

                this._Logger?.Info($@"{nameof(NetworkState_SetFalse_Helper)}: RTAudioDetectValue = false");
                this.RTAudioDetectValue = false;
            }
            else
            {
                this._Logger?.Info($@"{nameof(NetworkState_SetFalse_Helper)}: skip setting APSEnableValue/DBWMEnableValue/RTAudioDetectValue to false");
            }

            // In this class only DisableAndStopServices passes true; the NetworkStateValue setter
            // leaves priority rules in place.
            if (clearP1s)
            {
                this.ClearPriorityApplicationBWC();
            }

            this._Logger?.Info($@"{nameof(NetworkState_SetFalse_Helper)}: BWCEnableValue = false");
            // Bandwidth control is switched off before the services stop, while the configuration
            // manager is still held; StopOurServices releases it first thing.
            this.BWCEnableValue = false;

            this.StopOurServices(this._SET_SERVICES_TO_MANUAL);
        }

        /// <summary>
        /// The getter reads only the cached setting. The setter acts only on a change: it runs the
        /// on or off helper, then updates and saves the cache.
        /// </summary>
        private bool NetworkStateValue
        {
            get
            {
                return Settings.Settings.CacheOfNetworkState.Value;
            }
            set
            {
                if (Settings.Settings.CacheOfNetworkState.Value != value)
                {
                    // The helper runs before the cache flips. During the on path NetworkStateValue
                    // therefore still reads false, and CheckAndStartBWC_and_InitializeBWC will not
                    // start the network service itself; StartupOurServices inside the helper has
                    // already started it.
                    if (value)
                    {
                        this.NetworkState_SetTrue_Helper();
                    }
                    else
                    {
                        // The off helper also stops the services; priority rules stay because
                        // clearP1s defaults to false.
                        this.NetworkState_SetFalse_Helper();
                    }
                    Settings.Settings.CacheOfNetworkState.Value = value;
                    Persist.PullAndSaveSettings();
                }
            }
        }

        /// <summary>
        /// The getter reports the live DBWM switch, not the cached setting. The setter compares
        /// against the cache and, on a change, swaps audio detection in or out so the two features
        /// are never on together.
        /// </summary>
        private bool OptimizeTrafficValue
        {
            // GET
            get
            {
                return (this.DBWMEnableValue);
            }

            // SET
            set
            {
                // Comparing with the cache rather than the live value means writing the
                // already-cached value does nothing, even if the live service disagrees.
                if (Settings.Settings.CacheOfOptimizeTraffic.Value != value)
                {
                    if (value)
                    {
                        this.DBWMEnableValue = true;
                        // Saves the current audio detection state in the conference cache before
                        // forcing it off. Example: with conference on, turning Optimize Traffic on
                        // stores true in the cache and switches audio detection off; turning it
                        // off again restores audio detection to true.
                        Settings.Settings.CacheOfConferenceBandwidthPerformance.Value = this.RTAudioDetectValue;
                        this.RTAudioDetectValue = false;
                    }
                    else
                    {
                        this.DBWMEnableValue = false;
                        // Restores audio detection from the value saved when Optimize Traffic was
                        // turned on.
                        this.RTAudioDetectValue = Settings.Settings.CacheOfConferenceBandwidthPerformance.Value;
                    }
                    Settings.Settings.CacheOfOptimizeTraffic.Value = value;
                    Persist.PullAndSaveSettings();
                }
            }
        }

        /// <summary>
        /// Live getter over APSEnableValue; the setter writes the live switch and the cache only
        /// when the cached value differs.
        /// </summary>
        private bool NetworkAutoSwitchValue
        {
            // GET
            get
            {
                return (this.APSEnableValue);
            }

            // SET
            set
            {
                if (Settings.Settings.CacheOfNetworkAutoSwitch.Value != value)
                {
                    this.APSEnableValue = value;
                    Settings.Settings.CacheOfNetworkAutoSwitch.Value = value;
                    Persist.PullAndSaveSettings();
                }
            }
        }

        /// <summary>
        /// CBT is treated as the source of truth. The getter realigns multi-interface mode to it
        /// whenever they differ before returning; the setter writes both, multi-interface first. No
        /// cached Settings value is involved.
        /// </summary>
        private bool SimultaneousDataTransferValue
        {
            get
            {
                if(this.CBTEnableValue != this.LBEnableValue)
                {
                    this.LBEnableValue = this.CBTEnableValue;
                    this._Logger?.Warn($@"{nameof(ExternalService.SimultaneousDataTransferValue)}: Forcing CBTEnableValue to {CBTEnableValue}");
                }
                return this.CBTEnableValue;
            }
            set
            {
                // Compared against the live CBT value; an equal value leaves multi-interface mode
                // untouched even if it is out of step.
                if (this.CBTEnableValue != value)
                {
                    this.LBEnableValue = value;
                    this.CBTEnableValue = value;
                }
            }
        }

        /// <summary>
        /// Live getter over RTAudioDetectValue; the setter changes the live switch and the cache
        /// only when the cached value differs. SetSettingValue refuses this write while Optimize
        /// Traffic is on.
        /// </summary>
        private bool ConferenceBandwidthPerformanceValue
        {
            // GET
            get
            {
                return (this.RTAudioDetectValue);
            }

            // SET
            set
            {
                if (Settings.Settings.CacheOfConferenceBandwidthPerformance.Value != value)
                {
                    this.RTAudioDetectValue = value;
                    Settings.Settings.CacheOfConferenceBandwidthPerformance.Value = value;
                    Persist.PullAndSaveSettings();
                }
            }
        }

        /// <summary>
        /// Maps the service object's numeric ServiceEnable to a bool, where any nonzero value reads
        /// as true. Reads return false and writes do nothing in ICM mode, when the object is null,
        /// or on an exception.
        /// </summary>
        private bool APSEnableValue
        {
            // GET
            get
            {
                // ret stays false on every path except the direct return inside the try.
                bool ret = false;

                // GET 
                try
                {
                    if (!Network._ICMMode)
                    {
                        if (Network._IntelConnect != null)
                        {
                            return (Network._IntelConnect.ServiceEnable == 0) ? false : true;
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.APSEnableValue)}: Network._IntelConnect is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExternalService.APSEnableValue)} - exception: " + ex.Message);
                }

                return ret;
            }
            // SET
            set
            {
                try
                {
                    if (!Network._ICMMode)
                    {
                        if (Network._IntelConnect != null)
                        {
                            Network._IntelConnect.UpdateArt = Art.Make();
                            // true is written as 1 and false as 0.
                            Network._IntelConnect.ServiceEnable = (ulong)((value == true) ? 1 : 0);
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.APSEnableValue)}: Network._IntelConnect is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"APSEnableValue: IntelConnect Service SET failed - exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Same mapping as APSEnableValue over the CBTEnable field: nonzero reads true and writes
        /// are 1 or 0. ICM mode, a null object or an exception give false or no write.
        /// </summary>
        private bool CBTEnableValue
        {
            // GET
            get
            {
                bool ret = false;

                // GET 
                try
                {
                    if (!Network._ICMMode)
                    {
                        if (Network._IntelConnect != null)
                        {
                            return (Network._IntelConnect.CBTEnable == 0) ? false : true;
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.CBTEnableValue)}: Network._IntelConnect is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExternalService.CBTEnableValue)} - exception: " + ex.Message);
                }

                return ret;
            }
            // SET
            set
            {
                try
                {
                    if (!Network._ICMMode)
                    {
                        if (Network._IntelConnect != null)
                        {
                            Network._IntelConnect.UpdateArt = Art.Make();
                            Network._IntelConnect.CBTEnable = (ulong)((value == true) ? 1 : 0);
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.CBTEnableValue)}: Network._IntelConnect is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"CBTEnableValue: IntelConnect CBTEnable Service SET failed - exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads or writes BandwidthControlMode on the configuration manager, where 1 means on and
        /// any other value reads as off. A missing manager triggers a service start and rebuild
        /// attempt. An exception releases the whole chain so the next access rebuilds it from
        /// scratch.
        /// </summary>
        private bool BWCEnableValue
        {
            // GET service status
            get
            {
                try
                {
                    // If the feature is off, this attempt will not start the service, so only a
                    // service that is already running can supply the manager.
                    if(this._pConfigManager == null)
                    {
                        this.CheckAndStartBWC_and_InitializeBWC();
                    }

                    if (this._pConfigManager != null)
                    {
                        // Only the exact value 1 counts as enabled.
                        return this._pConfigManager.BandwidthControlMode == 1;
                    }
                    else
                    {
                        this._Logger?.Error($@"{nameof(ExternalService.BWCEnableValue)}:[get] _pConfigManager is null");
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"BWCEnableValue: BWC Service GET failed. " + ex.Message);
                    // Dropping all references after a failure forces the next access through
                    // CheckAndStartBWC_and_InitializeBWC instead of reusing an object that just
                    // failed.
                    this.ReleaseBWC();
                }
                return false;
            }
            // SET service status
            set
            {
                try
                {
                    if (this._pConfigManager == null)
                    {
                        this.CheckAndStartBWC_and_InitializeBWC();
                    }

                    if (this._pConfigManager != null)
                    {
                        this._pConfigManager.BandwidthControlMode = ((value == true) ? 1 : 0);
                    }
                    else
                    {
                        this._Logger?.Error($@"{nameof(ExternalService.BWCEnableValue)}:[set] _pConfigManager is null. [value = {value}]");
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"BWCEnableValue: BWC Service SET failed. " + ex.Message);
                    this.ReleaseBWC();
                }
            }
        }

        /// <summary>
        /// Same pattern as BWCEnableValue over MultiInterfaceMode on the multi-interface manager: 1
        /// means on, a missing manager triggers a rebuild attempt, and an exception releases the
        /// chain.
        /// </summary>
        private bool LBEnableValue
        {
            // GET service status
            get
            {
                try
                {
                    if (this._pIMultiInterfaceManager == null)
                    {
                        this.CheckAndStartBWC_and_InitializeBWC();
                    }

                    if (this._pIMultiInterfaceManager != null)
                    {
                        return this._pIMultiInterfaceManager.MultiInterfaceMode == 1;
                    }
                    else
                    {
                        this._Logger?.Error($@"{nameof(ExternalService.LBEnableValue)}:[get] _pIMultiInterfaceManager is null");
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"LBEnableValue: BWC Service GET failed. " + ex.Message);
                    this.ReleaseBWC();
                }
                return false;
            }
            // SET service status
            set
            {
                try
                {
                    if (this._pIMultiInterfaceManager == null)
                    {
                        this.CheckAndStartBWC_and_InitializeBWC();
                    }
                    if (this._pIMultiInterfaceManager != null)
                    {
                        this._pIMultiInterfaceManager.MultiInterfaceMode = ((value == true) ? 1 : 0);
                    }
                    else
                    {
                        this._Logger?.Error($@"{nameof(ExternalService.LBEnableValue)}:[set] _pIMultiInterfaceManager is null. [value = {value}]");
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"LBEnableValue: BWC Service SET failed. " + ex.Message);
                    this.ReleaseBWC();
                }
            }
        }

        /// <summary>
        /// In ICM mode the audio detection switch is kept by ProxySettings instead of the service
        /// object; both directions pass the logger along.
        /// </summary>
        private bool RTAudioDetectValueForICM
        {
            get
            {
                return ProxySettings.GetRTAudioDetectValueForICM(this._Logger);
            }
            set
            {
                ProxySettings.SetRTAudioDetectValueForICM(value, this._Logger);
            }
        }

        /// <summary>
        /// Routes to ProxySettings in ICM mode and to the service object's RTAudioMode otherwise;
        /// false when the object is null or a read throws.
        /// </summary>
        private bool RTAudioDetectValue
        {
            // GET service status
            get
            {
                bool ret = false;

                // GET 
                try
                {
                    if (Network._ICMMode)
                    {
                        ret = this.RTAudioDetectValueForICM;
                    }
                    else
                    {
                        if (Network._IntelConnect != null)
                        {
                            return Network._IntelConnect.RTAudioMode;
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.RTAudioDetectValue)}: Network._IntelConnect is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExternalService.RTAudioDetectValue)} - exception: " + ex.Message);
                }

                return ret;
            }

            // SET service status
            set
            {
                try
                {
                    if (Network._ICMMode)
                    {
                        this.RTAudioDetectValueForICM = value;
                    }
                    else
                    {
                        if (Network._IntelConnect != null)
                        {
                            Network._IntelConnect.UpdateArt = Art.Make();
                            Network._IntelConnect.RTAudioMode = value;
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.RTAudioDetectValue)}: Network._IntelConnect is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"ExternalService.RTAudioDetectValue: IntelConnect Service SET failed - exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Bandwidth limit for non-conference apps. ICM mode reads a fixed 15 and refuses writes
        /// with an error log; otherwise the value maps to RTAudioModeMbps. A null object or a
        /// failed read returns UInt32.MaxValue rather than 0.
        /// </summary>
        private uint RTAudioDetectBWSetValue
        {
            // GET service status
            get
            {
                uint ret = System.UInt32.MaxValue;

                // GET 
                try
                {
                    if (Network._ICMMode)
                    {
                        // A fixed value in ICM mode, not read from any service.
                        return 15;
                    }
                    else
                    {
                        if (Network._IntelConnect != null)
                        {
                            // The service value is cast to uint for this property's type.
                            return (uint)Network._IntelConnect.RTAudioModeMbps;
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.RTAudioDetectBWSetValue)}: Network._IntelConnect is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExternalService.RTAudioDetectBWSetValue)} - exception: " + ex.Message);
                }

                return ret;
            }

            // SET service status
            set
            {
                try
                {
                    if (Network._ICMMode)
                    {
                        this._Logger?.Error($@"{nameof(ExternalService.RTAudioDetectBWSetValue)}: cannot change from 15 for ICM");
                    }
                    else
                    {
                        if (Network._IntelConnect != null)
                        {
                            Network._IntelConnect.UpdateArt = Art.Make();
                            Network._IntelConnect.RTAudioModeMbps = value;
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.RTAudioDetectBWSetValue)}: Network._IntelConnect is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"ExternalService.RTAudioDetectBWSetValue: IntelConnect Service SET failed - exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// ICM-mode storage for the DBWM switch, kept by ProxySettings like the audio detection
        /// switch.
        /// </summary>
        private bool DBWMEnableValueForICM
        {
            get
            {
                return ProxySettings.GetDBWMEnableValueForICM(this._Logger);
            }
            set
            {
                ProxySettings.SetDBWMEnableValueForICM(value, this._Logger);
            }
        }


        /// <summary>
        /// ICM mode uses ProxySettings and other modes use the service object's DBWMEnable. The ICM
        /// branches sit outside the try blocks, so an exception from ProxySettings reaches the
        /// caller, while service-object failures are logged and read as false.
        /// </summary>
        private bool DBWMEnableValue
        {
            // GET service status
            get
            {
                if (Network._ICMMode)
                {
                    return this.DBWMEnableValueForICM;
                }
                else
                {
                    try
                    {
                        if (Network._IntelConnect != null)
                        {
                            return Network._IntelConnect.DBWMEnable;
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.DBWMEnableValue)}: Network._IntelConnect is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error($@"{nameof(ExternalService.DBWMEnableValue)} - exception: " + ex.Message);
                    }
                }

                return false;
            }

            // SET service status
            set
            {
                if (Network._ICMMode)
                {
                    this.DBWMEnableValueForICM = value;
                }
                else
                {
                    try
                    {
                        if (Network._IntelConnect != null)
                        {
                            Network._IntelConnect.UpdateArt = Art.Make();
                            Network._IntelConnect.DBWMEnable = value;
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.DBWMEnableValue)}: Network._IntelConnect is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error(@"ExternalService.DBWMEnableValue: IntelConnect Service SET failed - exception: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Monthly probe budget in MB on the service object: 0 in ICM mode, for a null object or
        /// after a failed read. Writes are ignored in ICM mode.
        /// </summary>
        private uint DBWMProbeMonthBudgetMBValue
        {
            // GET service status
            get
            {
                try
                {
                    if (!Network._ICMMode)
                    {
                        if (Network._IntelConnect != null)
                        {
                            return (uint)Network._IntelConnect.DBWMProbeMonthBudgetMB;
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.DBWMProbeMonthBudgetMBValue)}: Network._IntelConnect is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExternalService.DBWMProbeMonthBudgetMBValue)} - exception: " + ex.Message);
                }

                return 0;
            }

            // SET service status
            set
            {
                try
                {
                    if (!Network._ICMMode)
                    {
                        if (Network._IntelConnect != null)
                        {
                            Network._IntelConnect.UpdateArt = Art.Make();
                            Network._IntelConnect.DBWMProbeMonthBudgetMB = value;
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.DBWMProbeMonthBudgetMBValue)}: Network._IntelConnect is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"ExternalService.DBWMProbeMonthBudgetMBValue: IntelConnect Service SET failed - exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads any public property of the service interface by name through reflection and
        /// converts it to T with Convert.ChangeType. The name must match the service's spelling
        /// exactly, as in "TelemtrySummaryStatsJson". In ICM mode, for a null object or on any
        /// failure, the result is Convert.ChangeType(0, T): 0 for numbers, false for bool, and "0"
        /// for string.
        /// </summary>
        private T GetECSvc_simpletype<T>(string ValueName)
        {
            try
            {
                if (!Network._ICMMode)
                {
                    if (Network._IntelConnect != null)
                    {
                        // An unknown property name or a value that cannot be converted throws; the
                        // catch below turns either into the fallback value.
                        return (T)Convert.ChangeType(typeof(IIntelConnect).InvokeMember(ValueName,
                            BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty,
                            null, Network._IntelConnect, null), typeof(T));
                    }
                    else
                    {
                        this._Logger?.Error(@"GetECSvc_simpletype: Network._IntelConnect is null");
                    }
                }
            }
            catch (Exception ex)
            {
                this._Logger?.Error(@"GetECSvc_simpletype - exception: " + ex.Message + " [ValueName = " + ValueName + @"]");
            }
            // For T = string this yields the text "0", not an empty string.
            return (T)Convert.ChangeType(0, typeof(T));
        }

        /// <summary>
        /// Writes a public property of the service interface by name through reflection, but only
        /// while the service reports IsRunning; otherwise it logs and writes nothing. ICM mode, a
        /// null object and any exception also leave the service unchanged.
        /// </summary>
        private void SetECSvc_simpletype<T>(string ValueName, T simple)
        {
            try
            {
                if (!Network._ICMMode)
                {
                    if (Network._IntelConnect != null)
                    {
                        // UpdateArt is set once before the IsRunning read and again just before
                        // the write.
                        Network._IntelConnect.UpdateArt = Art.Make();

                        if (Network._IntelConnect.IsRunning)
                        {
                            Network._IntelConnect.UpdateArt = Art.Make();

                            // SetProperty passes the boxed value unchanged, so T must match the
                            // property's type; callers in this class pass ulong for the numeric
                            // ones.
                            typeof(IIntelConnect).InvokeMember(ValueName,
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty,
                                null, Network._IntelConnect, new object[] { simple });
                        }
                        else
                        {
                            this._Logger?.Error(@"SetECSvc_simpletype: Abort due to IntelConnect Service not running");
                        }
                    }
                    else
                    {
                        this._Logger?.Error(@"SetECSvc_simpletype: Network._IntelConnect is null");
                    }
                }
            }
            catch (Exception ex)
            {
                this._Logger?.Error(@"SetECSvc_simpletype - exception: " + ex.Message + " [ValueName = " + ValueName + @"]");
            }
        }

        /// <summary>
        /// In ICM mode a constant GUID string is returned without contacting the service; otherwise
        /// the service's SystemGuid is read, falling back to "0" on failure.
        /// </summary>
        internal string SystemGuidValue
        {
            get
            {
                if (Network._ICMMode)
                {
                    return @"{00000000-0000-0000-0000-000000000000}";
                }
                return GetECSvc_simpletype<string>("SystemGuid");
            }
        }

        /// <summary>
        /// Raw JSON array of profiled network names from the service object, or "[]" in ICM mode.
        /// </summary>
        private string ProfiledNetworksJsonValue
        {
            get
            {
                if (Network._ICMMode)
                {
                    return @"[]";
                }
                return GetECSvc_simpletype<string>("ProfiledNetworksJson");
            }
        }

        /// <summary>
        /// The getter returns allow-list names filtered to profiled networks, as a JSON array
        /// string. The setter takes a JSON array of names and rejects it with
        /// PluginSettingException unless every name is a profiled network. Accepted input is then
        /// stored through AllowlistValue.
        /// </summary>
        private string SSIDPreferredListValue
        {
            get
            {
                if (Network._ICMMode)
                {
                    // ICM mode has no allow list, so the getter returns an empty JSON array.
                    return @"[]";
                }
                int count = 0;
                // count is required by the helper's signature and is not read here.
                return GetAllowListJsonAsSimple(ref count, true);
            }

            set
            {
                if (!this.ValidateSetProfiledNetworksJson(value))
                {
                    string errorstr1 = @"Cannot Set " + value + @" into SSIDPreferredList (all names in json array must be valid profiled AP names)";
                    this._Logger?.Error(errorstr1);
                    // Rejected input throws, so SetSettingValue's caller sees the failure and
                    // nothing is stored.
                    throw new PluginSettingException(FailCode.OperationNotSupported, errorstr1);
                }
                this.AllowlistValue = value;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match; a null list makes foreach throw, which the callers' try
        /// blocks catch.
        /// </summary>
        private bool FoundNetworkInList(List<String> networks, string networkname)
        {
            foreach (string targetname in networks)
            {
                if (networkname == targetname)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same exact, case-sensitive check as FoundNetworkInList, used by the profiled-name
        /// validation.
        /// </summary>
        private bool IsInListOfString(List<string> list, string targetname)
        {
            foreach (string n in list)
            {
                if (n == targetname)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when every name in the input array is also in the service's profiled list.
        /// Example: profiled ["A","B"] accepts ["B"] and rejects ["C"]. An empty input array passes
        /// because the loop never finds a missing name; any read or parse failure returns false.
        /// </summary>
        private bool ValidateSetProfiledNetworksJson(string newjsonarraystring)
        {
            try
            {
                // The profiled list is read fresh from the service on every validation.
                List<string> profiledlist = Json.Deserialize<List<string>>(GetECSvc_simpletype<string>("ProfiledNetworksJson"));

                List<string> inputlist = Json.Deserialize<List<string>>(newjsonarraystring);
                foreach (string inputnetwork in inputlist)
                {
                    if (!this.IsInListOfString(profiledlist, inputnetwork))
                    {
                        return false;
                    }
                }
                return true; // all good
            }
            catch (Exception ex)
            {
                this._Logger?.Error(@"ValidateSetProfiledNetworksJson - exception: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Gets the SSIDs that are within range of probed data
        /// </summary>
        /// <returns>empty string array if response data is empty and a tott blank string</returns>
        internal string[] GetNetworkSSIDWithinRangeList()
        {
            // Returns the profiled networks that adapter 0 currently sees, ordered by their
            // position in the in-range list. Example: profiled ["A","B","C"] and in-range
            // ["C","A"] give sort keys A=1, B=-1, C=0, so the order becomes B, C, A and the result
            // is ["C","A"]. ICM mode and any failure return an empty array.
            string[] ret = new string[] { };
            if (!Network._ICMMode)
            {
                string profiledlist = @"";
                string inrangelist = @"";
                // GET input string check 
                try
                {
                    // access local dictionary
                    profiledlist = GetECSvc_simpletype<string>("ProfiledNetworksJson");
                    List<string> ProfiledNetworksList = Json.Deserialize<List<string>>(profiledlist);

                    // Only adapter 0 is consulted; a null service object throws here and the catch
                    // leaves the empty array in place.
                    inrangelist = Network._IntelConnect.APS[0].ProfiledNetworksInRangeJson;
                    List<string> ProfiledNetworksInRangeList = Json.Deserialize<List<string>>(inrangelist);

                    // sort 
                    ProfiledNetworksList.Sort(
                        delegate (string a, string b)
                        {
                            // Names missing from the in-range list get index -1 and sort first,
                            // but they are filtered out below, so their order does not matter.
                            return ProfiledNetworksInRangeList.IndexOf(a).CompareTo(ProfiledNetworksInRangeList.IndexOf(b));
                        }
                    );
                    // Two passes over the sorted list: this one counts in-range names to size the
                    // array, and the next fills it in the same order.
                    int found = 0;

                    foreach (string network in ProfiledNetworksList)
                    {
                        bool foundin = FoundNetworkInList(ProfiledNetworksInRangeList, network);
                        if (foundin)
                        {
                            found++;
                        }
                    }
                    if (found > 0)
                    {
                        ret = new string[found];
                        int retix = 0;
                        foreach (string network in ProfiledNetworksList)
                        {
                            bool foundin = FoundNetworkInList(ProfiledNetworksInRangeList, network);
                            if (foundin)
                            {
                                ret[retix++] = network;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"GetNetworkSSIDWithinRangeList - exception: " + ex.Message + @". lists: '" + profiledlist + @"' and '" + inrangelist + @"'");
                }
            }
            return ret;
        }

        /// <summary>
        /// Gets the SSIDs that are within range of probed data.
        /// </summary>
        /// <value>
        /// empty string array if response data is empty and a tott blank string
        /// </value>
        private string ProfiledNetworksJson_InRangeValue
        {
            // Same selection and order as GetNetworkSSIDWithinRangeList, written out as a JSON
            // array string by hand. ICM mode yields "[]"; after a failure, whatever was written so
            // far is closed with "]".
            get
            {
                string response = @"[";
                try
                {
                    if (!Network._ICMMode)
                    {
                        List<string> ProfiledNetworksList = Json.Deserialize<List<string>>(GetECSvc_simpletype<string>("ProfiledNetworksJson"));

                        string inrangelist = Network._IntelConnect.APS[0].ProfiledNetworksInRangeJson;
                        List<string> ProfiledNetworksInRangeList =
                            Json.Deserialize<List<string>>(inrangelist);

                        // sort 
                        ProfiledNetworksList.Sort(
                            delegate (string a, string b)
                            {
                                return ProfiledNetworksInRangeList
                                    .IndexOf(a).CompareTo(ProfiledNetworksInRangeList.IndexOf(b));
                            }
                        );
                        // first stays false until a name has been written; after that a comma
                        // precedes each later name.
                        bool first = false;
                        foreach (string network in ProfiledNetworksList)
                        {
                            bool foundin = FoundNetworkInList(ProfiledNetworksInRangeList, network);

                            if (foundin)
                            {
                                if (first)
                                {
                                    response += @",";
                                }
                                // Example output for in-range C and A: ["C","A"].
                                response = response + @"""" + network + @"""";
                                first = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"ProfiledNetworksJson_InRangeValue - exception: " + ex.Message);
                }
                // The array is always closed, so even after a failure the result has both
                // brackets.
                response += @"]";
                return response;
            }
        }

        /// <summary>
        /// Gets the SSIDs that are out of range of probed data
        /// </summary>
        /// <returns>empty string array if response data is empty and a tott blank string</returns>
        internal string[] GetNetworkSSIDOutOfRangeList()
        {
            // Returns the profiled networks that adapter 0 does not see, in profiled-list order
            // with no sorting. With profiled ["A","B","C"] and in-range ["C","A"] the result is
            // ["B"]. ICM mode and any failure return an empty array.
            string[] ret = new string[] { };
            if (!Network._ICMMode)
            {
                // GET input string check 
                try
                {
                    // access local dictionary
                    List<string> ProfiledNetworksList = Json.Deserialize<List<string>>(GetECSvc_simpletype<string>("ProfiledNetworksJson"));

                    string inrangelist = Network._IntelConnect.APS[0].ProfiledNetworksInRangeJson;
                    List<string> ProfiledNetworksInRangeList = Json.Deserialize<List<string>>(inrangelist);

                    // Counted first so the array can be allocated at its exact size before the
                    // second pass fills it.
                    int found = 0;
                    foreach (string network in ProfiledNetworksList)
                    {
                        bool foundin = FoundNetworkInList(ProfiledNetworksInRangeList, network);
                        if (!foundin)
                        {
                            found++;
                        }
                    }

                    if (found > 0)
                    {
                        ret = new string[found];
                        int retix = 0;
                        foreach (string network in ProfiledNetworksList)
                        {
                            bool foundin = FoundNetworkInList(ProfiledNetworksInRangeList, network);
                            if (!foundin)
                            {
                                ret[retix++] = network;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"GetNetworkSSIDOutOfRangeList - exception: " + ex.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// JSON string form of GetNetworkSSIDOutOfRangeList, for example ["B"] for the case shown
        /// there. ICM mode gives "[]", and after a failure whatever was written is closed with "]".
        /// </summary>
        private string ProfiledNetworksJson_OutOfRangeValue
        {
            get
            {
                string response = @"[";
                if (!Network._ICMMode)
                {
                    try
                    {
                        // access local dictionary

                        List<string> ProfiledNetworksList = Json.Deserialize<List<string>>(GetECSvc_simpletype<string>("ProfiledNetworksJson"));
                        List<string> ProfiledNetworksInRangeList = Json.Deserialize<List<string>>(Network._IntelConnect.APS[0].ProfiledNetworksInRangeJson);
                        bool first = false;
                        foreach (string network in ProfiledNetworksList)
                        {
                            bool foundin = FoundNetworkInList(ProfiledNetworksInRangeList, network);
                            if (!foundin)
                            {
                                if (first)
                                {
                                    response += @",";
                                }
                                response = response + @"""" + network + @"""";
                                first = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error(@"ProfiledNetworksJson_InRangeValue - exception: " + ex.Message);
                    }
                }
                response += @"]";
                return response;
            }
        }

        /// <summary>
        /// Per-adapter version of GetECSvc_simpletype: reads a named IAPS property of the adapter
        /// at the given index by reflection. The index must be below NumberWifiAdapters and the
        /// adapter entry must be non-null. Otherwise, in ICM mode, or on any failure, it returns
        /// Convert.ChangeType(0, T), which is "0" for strings.
        /// </summary>
        private T GetECSvcAPS_simpletype<T>(ulong index, string ValueName)
        {
            if (!Network._ICMMode)
            {
                try
                {
                    if (Network._IntelConnect != null)
                    {
                        // Index 0 with no adapters fails this test, so the adapter-0 accessors
                        // return the fallback when no Wi-Fi adapter is present.
                        if (index < Network._IntelConnect.NumberWifiAdapters)
                        {
                            // A null adapter entry is logged and gives the fallback value.
                            IAPS sv = Network._IntelConnect.APS[index];
                            if (sv != null)
                            {
                                return (T)Convert.ChangeType(typeof(IAPS).InvokeMember(ValueName,
                                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty,
                                    null, sv, null), typeof(T));
                            }
                            else
                            {
                                this._Logger?.Error(@"" + nameof(ExternalService.GetECSvcAPS_simpletype) + @": Network._IntelConnect.APS[" + index + @"] is null");
                            }
                        }
                        else
                        {
                            this._Logger?.Error(@"" + nameof(ExternalService.GetECSvcAPS_simpletype) + @": index " + index + @" >= NumberWifiAdapters " + Network._IntelConnect.NumberWifiAdapters);
                        }
                    }
                    else
                    {
                        this._Logger?.Error(@"" + nameof(ExternalService.GetECSvcAPS_simpletype) + @": Network._IntelConnect is null");
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"" + nameof(ExternalService.GetECSvcAPS_simpletype) + @" - exception: " + ex.Message + " [index = " + index + @", ValueName = " + ValueName + @"]");
                }
            }
            return (T)Convert.ChangeType(0, typeof(T));
        }

        /// <summary>
        /// Per-adapter write by reflection, with the same index and null checks as the getter. As
        /// in SetECSvc_simpletype, nothing is written unless the service reports IsRunning.
        /// </summary>
        private void SetECSvcAPS_simpletype<T>(ulong index, string ValueName, T simple)
        {
            if (!Network._ICMMode)
            {
                try
                {
                    if (Network._IntelConnect != null)
                    {
                        if (index < Network._IntelConnect.NumberWifiAdapters)
                        {
                            IAPS sv = Network._IntelConnect.APS[index];
                            if (sv != null)
                            {
                                Network._IntelConnect.UpdateArt = Art.Make();

                                // Writes are refused while the service is not running, even though
                                // the adapter entry exists.
                                if (Network._IntelConnect.IsRunning)
                                {
                                    Network._IntelConnect.UpdateArt = Art.Make();

                                    typeof(IAPS).InvokeMember(ValueName,
                                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty,
                                        null, sv, new object[] { simple });
                                }
                                else
                                {
                                    this._Logger?.Error(@"SetECSvc_simpletype: Abort due to IntelConnect Service not running");
                                }
                            }
                            else
                            {
                                this._Logger?.Error(@"" + nameof(ExternalService.SetECSvcAPS_simpletype) + @": Network._IntelConnect.APS[" + index + @"] is null");
                            }
                        }
                        else
                        {
                            this._Logger?.Error(@"" + nameof(ExternalService.SetECSvcAPS_simpletype) + @": index " + index + @" >= NumberWifiAdapters " + Network._IntelConnect.NumberWifiAdapters);
                        }
                    }
                    else
                    {
                        this._Logger?.Error(@"" + nameof(ExternalService.SetECSvcAPS_simpletype) + @": Network._IntelConnect is null");
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"" + nameof(ExternalService.SetECSvcAPS_simpletype) + @" - exception: " + ex.Message + " [index = " + index + @", ValueName = " + ValueName + @"]");
                }
            }
        }

        /// <summary>
        /// Like the other adapter accessors below, this reads adapter 0 only and, on any failure,
        /// returns the string "0" from the generic fallback rather than an empty string.
        /// </summary>
        private string AdapterNameValue
        {
            // GET adapter name
            get
            {
                return GetECSvcAPS_simpletype<string>(0, "AdapterName");
            }
        }

        private string AdapterDescriptionValue
        {
            get
            {
                return GetECSvcAPS_simpletype<string>(0, "AdapterDescription");
            }
        }

        private string AdapterMacValue
        {
            get
            {
                return GetECSvcAPS_simpletype<string>(0, "AdapterMac");
            }
        }

        private string CurrentConnctionStatusValue
        {
            get
            {
                // The service property is named CurrentConnectStatus; the string here must match
                // it, not this accessor's name.
                return GetECSvcAPS_simpletype<string>(0, "CurrentConnectStatus");
            }
        }
        private string CurrentNetworkValue
        {
            get
            {
                return GetECSvcAPS_simpletype<string>(0, "CurrentNetwork");
            }
        }
        private string CurrentNetworkSsidValue
        {
            get
            {
                return GetECSvcAPS_simpletype<string>(0, "CurrentNetworkSsid");
            }
        }

        private string CurrentNetworkBssidValue
        {
            get
            {
                return GetECSvcAPS_simpletype<string>(0, "CurrentNetworkBssid");
            }
        }

        /// <summary>
        /// Concatenates the description of every saved hardware-upgrade event, each followed by a
        /// newline; the result is empty when there are none. HaveUpgradeAP takes the same lock
        /// object while it scans this list.
        /// </summary>
        private string HardwareUpgradeListValue
        {
            get
            {
                string ret = "";
                lock (Network._Saved_EC_Hardware_Upgrade_Lock)
                {
                    foreach (SavedIntelConnectEvent phupgrade in Network._Saved_EC_Hardware_Upgrade)
                    {
                        // Example: events with descriptions D1 and D2 yield D1, newline, D2,
                        // newline, using Environment.NewLine.
                        ret = ret + phupgrade.Description + Environment.NewLine;
                    }
                }
                return ret;
            }
        }

        private string SuggestedNetworkSsidValue
        {
            get
            {
                // The service property name uses upper-case SSID, unlike CurrentNetworkSsid.
                return GetECSvcAPS_simpletype<string>(0, "SuggestedNetworkSSID");
            }
        }
        private string SuggestedNetworkBssidValue
        {
            get
            {
                return GetECSvcAPS_simpletype<string>(0, "SuggestedNetworkBSSID");
            }
        }

        /// <summary>
        /// Link rates are returned as read from the adapter; DoDiag1b divides the same fields by
        /// 1000.0 when it fills InspectWifiLinkResult.
        /// </summary>
        private ulong ConnectedLinkRateTXValue
        {
            // GET 
            get
            {
                return GetECSvcAPS_simpletype<ulong>(0, "ConnectedLinkRateTX");
            }
        }
        private ulong ConnectedLinkRateRXValue
        {
            // GET 
            get
            {
                return GetECSvcAPS_simpletype<ulong>(0, "ConnectedLinkRateRX");
            }
        }

        /// <summary>
        /// Per-adapter value named ScoreThreshold on the service side; writes only take effect
        /// while the service is running.
        /// </summary>
        private ulong ScoreDifferentialThresholdValue
        {
            // GET 
            get
            {
                return GetECSvcAPS_simpletype<ulong>(0, "ScoreThreshold");
            }

            // SET 
            set
            {
                SetECSvcAPS_simpletype<ulong>(0, "ScoreThreshold", value);
            }
        }

        private bool LatchToPrivateValue
        {
            // GET 
            get
            {
                // A failed read gives Convert.ChangeType(0, bool), which is false.
                return GetECSvcAPS_simpletype<bool>(0, "LatchToPrivateEnabled");
            }

            // SET 
            set
            {
                SetECSvcAPS_simpletype<bool>(0, "LatchToPrivateEnabled", value);
            }
        }

        /// <summary>
        /// Maps to the top-level BT1MKbps property, read as ulong and narrowed to uint; the setter
        /// widens the uint back to ulong for the reflection write.
        /// </summary>
        private uint BTDLThresholdKbpsValue
        {
            // GET 
            get
            {
                return (uint)GetECSvc_simpletype<ulong>("BT1MKbps");
            }

            // SET 
            set
            {
                this.SetECSvc_simpletype<ulong>("BT1MKbps", value);
            }
        }

        /// <summary>
        /// Adapter 0 scan interval, read and written through the per-adapter reflection helpers.
        /// </summary>
        private ulong ScanIntervalValue
        {
            // GET 
            get
            {
                return GetECSvcAPS_simpletype<ulong>(0, "ScanInterval");
            }

            // SET 
            set
            {
                SetECSvcAPS_simpletype<ulong>(0, "ScanInterval", value);
            }
        }
        /// <summary>
        /// Exposed as int, while the helpers read and write it as ulong; both directions use direct
        /// casts.
        /// </summary>
        private int ScoreDiffPercentageValue
        {
            // GET 
            get
            {
                return (int)GetECSvc_simpletype<ulong>("ScoreDiffPercentage");
            }

            // SET 
            set
            {
                this.SetECSvc_simpletype<ulong>("ScoreDiffPercentage", (ulong)value);
            }
        }

        /// <summary>
        /// Length limit applied by CandidatesListJsonValue and NonCandidatesListJsonValue before
        /// returning a list string.
        /// </summary>
        private readonly int MAX_DO_STRING_LENGTH = 8189;

        /// <summary>
        /// Returns adapter 0's candidate list JSON when it is at most MAX_DO_STRING_LENGTH
        /// characters. A longer list is replaced by a small JSON error object, e.g.
        /// {"error":"result string length 9000 is too big"}. There is no ICM check here, so ICM
        /// mode gets the "0" fallback from the helper.
        /// </summary>
        private string CandidatesListJsonValue
        {
            get
            {
                string ret = GetECSvcAPS_simpletype<string>(0, "CandidatesListJson");

                if (ret.Length <= MAX_DO_STRING_LENGTH)
                {
                    return ret;
                }
                else
                {
                    return @"{""error"":""" + @"result string length " + ret.Length.ToString() + @" is too big" + @"""}";
                }
            }
        }

        /// <summary>
        /// Same length rule as CandidatesListJsonValue over the no-profile candidate list, with
        /// "[]" in ICM mode.
        /// </summary>
        private string NonCandidatesListJsonValue
        {
            get
            {
                if (Network._ICMMode)
                {
                    return @"[]";
                }
                string ret = GetECSvcAPS_simpletype<string>(0, "NoProfileCandidatesListJson");

                if (ret.Length <= MAX_DO_STRING_LENGTH)
                {
                    return ret;
                }
                else
                {
                    return @"{""error"":""" + @"result string length " + ret.Length.ToString() + @" is too big" + @"""}";
                }
            }
        }

        /// <summary>
        /// The getter returns adapter 0's raw deny-list JSON. The setter passes the string to the
        /// service unchecked and logs any failure, such as a null service object. ICM mode reads
        /// "[]" and ignores writes.
        /// </summary>
        private string DenylistValue
        {
            // GET denylist array
            get
            {
                if (Network._ICMMode)
                {
                    return @"[]";
                }
                return GetECSvcAPS_simpletype<string>(0, "DenylistJson");
            }
            // SET 
            set
            {
                if (!Network._ICMMode)
                {
                    try
                    {
                        Network._IntelConnect.UpdateArt = Art.Make();
                        Network._IntelConnect.APS[0].DenylistJson = value;
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error(@"DenylistValue: IntelConnect Service SET failed - exception: " + ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Parses JSON of the form [["a","b"],...] into a jagged string array, returning null on
        /// any failure. The text is encoded as UTF-16, which DataContractJsonSerializer detects on
        /// its own.
        /// </summary>
        private string[][] DeserializeJson_arrayofarrayofstring(string listjsonstr)
        {
            try
            {
                DataContractJsonSerializer arrayofarrayofstringobj = new DataContractJsonSerializer(typeof(string[][]));
                MemoryStream myWriteStreamAllowlist = new MemoryStream(Encoding.Unicode.GetBytes(listjsonstr));
                // A JSON shape that does not match string[][] makes ReadObject throw, which gives
                // the null result below.
                return (string[][])arrayofarrayofstringobj.ReadObject(myWriteStreamAllowlist);
            }
            catch (Exception ex)
            {
                this._Logger?.Error(@"DeserializeJson_arrayofarrayofstring: EXCEPTION - " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Parses a flat JSON string array. Unlike the jagged variant it logs and rethrows, so the
        /// caller's catch decides what happens.
        /// </summary>
        private string[] DeserializeJson_arrayofstring(string listjsonstr)
        {
            try
            {
                DataContractJsonSerializer familyobj = new DataContractJsonSerializer(typeof(string[]));
                MemoryStream myWriteStreamFamily = new MemoryStream(Encoding.Unicode.GetBytes(listjsonstr));
                return (string[])familyobj.ReadObject(myWriteStreamFamily);
            }
            catch (Exception ex)
            {
                this._Logger?.Error(@"DeserializeJson_arrayofstring: EXCEPTION - " + ex.Message);
                // The bare throw keeps the original stack trace for the caller's catch.
                throw;
            }
        }

        /// <summary>
        /// Allow-list names filtered to profiled networks, as an array; the total count is
        /// discarded, and any failure yields an empty array.
        /// </summary>
        internal string[] GetNetworkSSIDPreferredList()
        {
            try
            {
                int count = 0;
                return GetAllowListJsonAsSimpleArray(ref count, true);
            }
            catch (Exception ex)
            {
                this._Logger?.Error($@"{nameof(GetNetworkSSIDPreferredList)}:[get] EXCEPTION - {ex.Message}");
            }
            return new string[] { };
        }

        /// <summary>
        /// Reads adapter 0's allow list, whose entries are arrays with the SSID first, and returns
        /// those SSIDs, optionally only the profiled ones. count receives the number of entries
        /// before filtering, and the array is trimmed to the kept names. Example: allow list
        /// [["A","any"],["X","any"]] with profiled ["A"] gives count 2 and ["A"]. In ICM mode count
        /// is not touched.
        /// </summary>
        internal string[] GetAllowListJsonAsSimpleArray(ref int count, bool FilterAgainstProfiled)
        {
            string[] ret = new string[] { };
            if (!Network._ICMMode)
            {
                // count is reset to 0 so a failed read reports zero entries.
                count = 0;
                try
                {
                    List<string> ProfiledNetworksList = Json.Deserialize<List<string>>(GetECSvc_simpletype<string>("ProfiledNetworksJson"));
                    string allowjson = GetECSvcAPS_simpletype<string>(0, "AllowlistJson");

                    // A null result from the lenient parser skips everything and returns the empty
                    // array.
                    string[][] strarrayofarray = DeserializeJson_arrayofarrayofstring(allowjson);
                    if (strarrayofarray != null)
                    {
                        count = strarrayofarray.Length;
                        if (count > 0)
                        {
                            ret = new string[count];
                            int retix = 0;
                            foreach (string[] arrofarr in strarrayofarray)
                            {
                                // Only the first element of each entry, the SSID, is used; any
                                // further elements are ignored.
                                if (!FilterAgainstProfiled || (FoundNetworkInList(ProfiledNetworksList, arrofarr[0])))
                                {
                                    ret[retix++] = arrofarr[0];
                                }
                            }
                            // Shrinks the array to the number of names actually kept.
                            Array.Resize(ref ret, retix);
                            return ret;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(GetAllowListJsonAsSimpleArray)}:[get] EXCEPTION - {ex.Message}");
                }
            }
            return ret;
        }

        /// <summary>
        /// JSON string form of GetAllowListJsonAsSimpleArray with the same filter and count rule.
        /// Example: the same allow list with profiled ["A"] gives ["A"] and count 2. ICM mode
        /// returns "[]" and leaves count untouched.
        /// </summary>
        private string GetAllowListJsonAsSimple(ref int count, bool FilterAgainstProfiled)
        {
            if (Network._ICMMode)
            {
                return @"[]";
            }
            count = 0;
            string response = @"[";
            try
            {
                List<string> ProfiledNetworksList = Json.Deserialize<List<string>>(GetECSvc_simpletype<string>("ProfiledNetworksJson"));
                string allowjson = GetECSvcAPS_simpletype<string>(0, "AllowlistJson");

                string[][] strarrayofarray = DeserializeJson_arrayofarrayofstring(allowjson);
                if (strarrayofarray != null)
                {
                    // count is the total before filtering, so it can exceed the number of names
                    // written.
                    count = strarrayofarray.Length;
                    bool firsttime = true;

                    foreach (string[] arrofarr in strarrayofarray)
                    {
                        if ((!FilterAgainstProfiled) || (FoundNetworkInList(ProfiledNetworksList, arrofarr[0])))
                        {
                            if (!firsttime)
                            {
                                response += @",";
                            }
                            response = response + @"""" + arrofarr[0] + @"""";
                            firsttime = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._Logger?.Error($@"{nameof(GetAllowListJsonAsSimple)}:[get] EXCEPTION - {ex.Message}");
            }
            // Closed with "]" even after a failure.
            response += @"]";
            return response;
        }

        /// <summary>
        /// Writes adapter 0's allow list from plain SSIDs, wrapping each as ["ssid","any"], e.g.
        /// ["A","B"] becomes [["A","any"],["B","any"]]. An empty array clears the list with "[]".
        /// Returns true after a write, and false in ICM mode or when anything throws, including for
        /// a null array.
        /// </summary>
        internal bool SetNetworkSSIDPreferredList(string[] preferredSSIDList)
        {
            try
            {
                if (!Network._ICMMode)
                {
                    int count = preferredSSIDList.Length;
                    // A zero-length array clears the list.
                    if (count <= 0)
                    {
                        Network._IntelConnect.UpdateArt = Art.Make();
                        Network._IntelConnect.APS[0].AllowlistJson = @"[]";
                        this._Logger?.Info($@"{nameof(SetNetworkSSIDPreferredList)}: AllowlistJson cleared");
                        // Each allow-list change is also recorded in the telemetry log.
                        Network.WriteTelemetryLog(@"AllowlistJson cleared", true, true);
                        return true;
                    }

                    string request = @"[";
                    bool firsttime = true;

                    foreach (string ssid in preferredSSIDList)
                    {
                        if (!firsttime)
                        {
                            request += @",";
                        }
                        request = request + @"[""" + ssid + @""",""any""]";
                        firsttime = false;
                    }
                    request += @"]";
                    Network._IntelConnect.UpdateArt = Art.Make();
                    // The new list replaces adapter 0's whole allow list; entries missing from the
                    // input are dropped.
                    Network._IntelConnect.APS[0].AllowlistJson = request;
                    this._Logger?.Info($@"{nameof(SetNetworkSSIDPreferredList)}: AllowlistJson Set using input: " + request);
                    Network.WriteTelemetryLog(@"AllowlistJson Set using " + request, true, true);
                    return true;
                }

            }
            catch (Exception ex)
            {
                this._Logger?.Error($@"{nameof(SetNetworkSSIDPreferredList)}:[set] EXCEPTION - {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// The getter returns profiled allow-list names as a JSON string. The setter takes a flat
        /// JSON array of SSIDs and stores it on adapter 0 in the ["ssid","any"] pair form. ICM mode
        /// ignores writes.
        /// </summary>
        private string AllowlistValue
        {
            // GET allowlist array
            get
            {
                int count = 0;
                return GetAllowListJsonAsSimple(ref count, true);
            }

            // SET allowlist array
            set
            {
                if (!Network._ICMMode)
                {
                    try
                    {
                        // Empty text, "[]" and "[ ]" clear the list directly; other spellings of
                        // an empty array reach the deserializer and still produce "[]" below.
                        if ((value.Length <= 0) || (value == @"") || (value == @"[]") || (value == @"[ ]"))
                        {
                            Network._IntelConnect.UpdateArt = Art.Make();
                            Network._IntelConnect.APS[0].AllowlistJson = @"[]";
                            this._Logger?.Info(@"AllowlistJson cleared");
                            Network.WriteTelemetryLog(@"AllowlistJson cleared", true, true);
                            return;
                        }

                        string request = @"[";
                        // A parse failure rethrows into the catch below, which logs it, so nothing
                        // is written for malformed input.
                        string[] strarray = DeserializeJson_arrayofstring(value);
                        bool firsttime = true;
                        foreach (string str in strarray)
                        {
                            if (!firsttime)
                            {
                                request += @",";
                            }
                            // Example: ["A","B"] is written as [["A","any"],["B","any"]].
                            request = request + @"[""" + str + @""",""any""]";
                            firsttime = false;
                        }
                        request += @"]";
                        Network._IntelConnect.UpdateArt = Art.Make();
                        Network._IntelConnect.APS[0].AllowlistJson = request;
                        this._Logger?.Info(@"AllowlistJson Set to " + value);
                        Network.WriteTelemetryLog(@"AllowlistJson Set to " + value, true, true);
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error($@"{nameof(AllowlistValue)}:[set] EXCEPTION - {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        ///  Discover Gateway
        /// </summary>
        private void DiscoverGateways(bool forced_reinit)
        {
            // Records one Isp per network name from the network manager in _dictSsid2Isp,
            // replacing any entry already held under that name. A failure on one entry is logged
            // and the loop moves on. On forced re-initializations the begin, per-entry and end log
            // lines are skipped.
            try
            {
                if (!forced_reinit)
                {
                    this._Logger?.Warn($@"{nameof(ExternalService.DiscoverGateways)}: --------------- BEGIN ------------------");
                }
                // Parallel arrays, one element per network; strArrayName's length bounds the loop.
                this._pINetworkManager.GetNetworkInfoList(out string[] strAddrName, out string[] strArrayName, out int[] iArrayID, out bool[] bArrayConn, out string[] strArrayCategory, out string[] strArrayClass, out long[] lArrayBandwidthUp, out long[] lArrayBandwidthDown, out long[] lArrayPriority);

                for (int i = 0; i < strArrayName.Length; i++)
                {
                    try
                    {
                        // The nine parallel values at index i become one Isp record.
                        Isp isp = new Isp(strAddrName[i], strArrayName[i], iArrayID[i], bArrayConn[i], strArrayCategory[i], strArrayClass[i], lArrayBandwidthUp[i], lArrayBandwidthDown[i], lArrayPriority[i]);

                        if (isp == null)
                        {
                            if (!forced_reinit)
                            {
                                this._Logger.Warn($@"{nameof(ExternalService.DiscoverGateways)}: iteration {i}, strArrayName.Length={strArrayName.Length} - {strArrayName[i]} - failed to create Isp");
                            }
                            continue;
                        }

                        // set
                        Isp ispinner = null;
                        // An existing entry is always replaced, and a differing gateway address,
                        // name or id is only logged. When one report holds two entries with the
                        // same name, the later one stays in the map.
                        if (this._dictSsid2Isp.TryGetValue(strArrayName[i], out ispinner))
                        {
                            if ((strAddrName[i] != ispinner.strGatewayMACAddress) ||
                                 (strArrayName[i] != ispinner.strNetworkName) ||
                                 (iArrayID[i] != ispinner.iGatewayID))
                            {
                                if (!forced_reinit)
                                {
                                    this._Logger?.Warn($@"{nameof(ExternalService.DiscoverGateways)}: MISMATCH: id {iArrayID[i]}, {strArrayName[i]}, {strAddrName[i]} != id {ispinner.iGatewayID}, {ispinner.strNetworkName}, {ispinner.strGatewayMACAddress}");
                                }
                            }
                            try
                            {
                                this._dictSsid2Isp[strArrayName[i]] = isp;
                            }
                            catch (Exception ex3)
                            {
                                this._Logger?.Error($@"{nameof(ExternalService.DiscoverGateways)}: iteration {i}, strArrayName.Length={strArrayName.Length} -_dictSsid2Isp[] update EXCEPTION - {ex3.Message}");
                            }
                        }
                        else
                        {
                            try
                            {
                                // New names are added; the key was just found missing.
                                this._dictSsid2Isp.Add(strArrayName[i], isp);
                            }
                            catch (Exception ex2)
                            {
                                this._Logger?.Error($@"{nameof(ExternalService.DiscoverGateways)}:iteration {i}, strArrayName.Length={strArrayName.Length} - _dictSsid2Isp.Add() EXCEPTION - {ex2.Message}");
                            }
                        }
                        if (!forced_reinit)
                        {
                            this._Logger?.Warn($@"{nameof(ExternalService.DiscoverGateways)}: FOUND: id {isp.iGatewayID}, {isp.strNetworkName}, {isp.strGatewayMACAddress}, DLBW {isp.lBandwidthDown}, conn {isp.bCurrentlyConnected}");
                        }
                    }
                    catch (Exception ex1)
                    {
                        this._Logger?.Error($@"{nameof(ExternalService.DiscoverGateways)}:iteration {i} - loop EXCEPTION - {ex1.Message}");
                    }

                }
            }
            catch (Exception ex)
            {
                this._Logger?.Error($@"{nameof(ExternalService.DiscoverGateways)} - exception: " + ex.Message);
            }
            // The closing line reports how many names the map holds after this run.
            if (!forced_reinit)
            {
                this._Logger?.Warn($@"{nameof(ExternalService.DiscoverGateways)}: --------------- END -------------------- [found {this._dictSsid2Isp.Count}]");
            }
        }

        /// <summary>
        /// Sets the category rule.
        /// </summary>
        /// <param name="CategoryName"></param>
        /// <param name="iPriority"></param>
        internal void SetCategoryRule(string CategoryName, int iPriority)
        {
            // Sets one category's priority through the categories manager, first attempting a
            // service start and rebuild if the manager is missing; if it is still missing, nothing
            // happens. Unlike the property setters, a failure is logged and rethrown to the
            // caller.
            try
            {
                if (this._pICategoriesManager == null)
                {
                    this.CheckAndStartBWC_and_InitializeBWC();
                }

                if (this._pICategoriesManager != null)
                {
                    // Same argument pattern as the CategoryBWCJsonValue setter, with the priority
                    // as the only varying number.
                    this._pICategoriesManager.SetCategoryRule(CategoryName, false, true, iPriority, -1, -1);
                }
            }
            catch (Exception ex)
            {
                this._Logger?.Error($@"{nameof(ExternalService.CategoryBWCJsonValue)}: EXCEPTION - {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Gets the category rule.
        /// </summary>
        private string CategoryListBWCJsonValue
        {
            // GET json array of Get the category rule.
            get
            {
                // Reads every category's priority and returns them sorted lowest number first as
                // [["name","priority"],...], with the priority written as a string. Example: A at
                // 2 and B at 1 give [["B","1"],["A","2"]]. A failure releases the manager chain
                // and returns what was built so far, closed with "]".
                string result = @"[";
                try
                {
                    if (this._pICategoriesManager == null)
                    {
                        this.CheckAndStartBWC_and_InitializeBWC();
                    }

                    if (this._pICategoriesManager != null)
                    {
                        this._pICategoriesManager.GetCategoryList(out string[] strArrayName);
                        // A null name array is logged and gives "[]".
                        if (strArrayName != null)
                        {
                            List<BWCCategory> sortlist = new List<BWCCategory>();

                            for (int ix = 0; ix < strArrayName.Length; ix++)
                            {
                                // Only the priority is taken from each rule; the other outputs are
                                // discarded with _.
                                this._pICategoriesManager.GetCategoryRule(strArrayName[ix],
                                                                out _, out _, out int priority,
                                                                out _, out _);
                                sortlist.Add(new BWCCategory(strArrayName[ix], priority));
                            }
                            sortlist.Sort((a, b) => a.Priority.CompareTo(b.Priority)); // low numbers appear first
                            bool firstitem = true;
                            foreach (BWCCategory item in sortlist)
                            {
                                if (!firstitem)
                                {
                                    result += @",";
                                }
                                // Each entry is written as a two-string array, e.g. ["B","1"].
                                result = result + @"[""" + item.Category + @""",""" + item.Priority.ToString() + @"""]";
                                firstitem = false;
                            }
                        }
                        else
                        {
                            this._Logger?.Info($@"{nameof(ExternalService.CategoryListBWCJsonValue)}:[get] result strArrayName is null");
                        }
                    }
                    else
                    {
                        this._Logger?.Error($@"{nameof(ExternalService.CategoryListBWCJsonValue)}:[get] _pICategoriesManager is null");
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"CategoryListBWCJsonValue: BWC get priority application failed. " + ex.Message);
                    // A failure drops the manager chain so the next access rebuilds it.
                    this.ReleaseBWC();
                }
                result += @"]";
                return result;
            }
        }

        /// <summary>
        /// Category order kept only in the cached Settings value; nothing is sent to a service
        /// here. The setter accepts either one category name, moved to the front, or a full JSON
        /// array of exactly three distinct default category names. Anything else throws
        /// PluginSettingException.
        /// </summary>
        private string TrafficPriorityValue
        {
            // Returns the cached string as last stored, without validation.
            get
            {
                // get
                // expecting json array as input, of strings
                return Settings.Settings.CacheOfTrafficPriority.Value;

            }
            set
            {
                // set
                // expecting json array as input, of strings
                string result = value;

                // Input without both '[' and ']' is treated as a single category name.
                if ((result.IndexOf('[') < 0) || (result.IndexOf(']') < 0))
                {
                    // not a json array input
                    // simple input string
                    if (!Network.IsInDefaultTorritixCategoryArray(result))
                    {
                        string errstr = @"TrafficPriorityValue: invalid input string: " + value;
                        this._Logger?.Error(errstr);
                        // A single name that is not a default category is rejected with
                        // ValueRejected.
                        throw new PluginSettingException(FailCode.ValueRejected, errstr);
                    }

                    // The named category goes first, followed by the remaining default categories
                    // in their default order. Example: with defaults X, Y, Z, the input Y is
                    // stored as ["Y","X","Z"].
                    string diskstr = @"[""" + result + @"""";

                    foreach (string existingcategory in Network._DefaultNetworkTrafficCategoriesByPriorityList)
                    {
                        if (existingcategory != result)
                        {
                            diskstr = diskstr + @",""" + existingcategory + @"""";
                        }
                    }
                    diskstr += @"]";
                    Settings.Settings.CacheOfTrafficPriority.Value = diskstr;
                    Persist.PullAndSaveSettings();
                }
                else
                {
                    // input is json array input - usual
                    DataContractJsonSerializer familyobj = new DataContractJsonSerializer(typeof(string[]));

                    // UTF-16 bytes, which DataContractJsonSerializer detects on its own. A
                    // malformed array makes ReadObject throw, and nothing here catches it, so the
                    // exception reaches SetSettingValue's caller.
                    MemoryStream myWriteStreamFamily = new MemoryStream(Encoding.Unicode.GetBytes(value));

                    if (myWriteStreamFamily != null)
                    {
                        string[] result1 = (string[])familyobj.ReadObject(myWriteStreamFamily);
                        if (result1 != null)
                        {
                            // Exactly three entries are required, so "[]" fails here with
                            // ValueOutOfRange rather than in the null branch.
                            if (result1.Length != 3)
                            {
                                // length of valid array must be 3
                                string errstr = @"TrafficPriorityValue: invalid input string: " + value;
                                this._Logger?.Error(errstr);
                                throw new PluginSettingException(FailCode.ValueOutOfRange, errstr);
                            }

                            List<string> checkdups = new List<string>();
                            foreach(string category in result1)
                            {
                                // Every entry must be a default category name.
                                if (!Network.IsInDefaultTorritixCategoryArray(category))
                                {
                                    string errstr = @"TrafficPriorityValue: invalid input string: " + value;
                                    this._Logger?.Error(errstr);
                                    throw new PluginSettingException(FailCode.ValueRejected, errstr);
                                }
                                // Duplicates are rejected, so each category appears once; e.g.
                                // ["X","X","Y"] throws.
                                if (checkdups.Contains(category))
                                {
                                    string errstr = @"TrafficPriorityValue: invalid duplicate input string: " + value;
                                    this._Logger?.Error(errstr);
                                    throw new PluginSettingException(FailCode.ValueRejected, errstr);
                                }
                                else
                                {
                                    checkdups.Add(category);
                                }
                            }
                        }
                        else
                        {
                            // empty json array is invalid
                            string errstr = @"TrafficPriorityValue: invalid input string: " + value;
                            this._Logger?.Error(errstr);
                            // A JSON null gives a null array and is rejected with
                            // OperationNotSupported.
                            throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                        }
                        // The validated text is stored as given, not rebuilt, so its spacing is
                        // kept.
                        Settings.Settings.CacheOfTrafficPriority.Value = value;
                        Persist.PullAndSaveSettings();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the category rule.
        /// </summary>
        private string CategoryBWCJsonValue
        {
            // SET json array of categoryname,int priority
            set
            {
                // Takes a two-element JSON array ["category","priority"] and applies it through
                // the categories manager, ignoring any extra elements; e.g. ["A","3"] sets
                // category A to priority 3. A short array or a null result is logged. An
                // unparsable priority throws, and the exception is logged without being rethrown.
                try
                {
                    if (this._pICategoriesManager == null)
                    {
                        this.CheckAndStartBWC_and_InitializeBWC();
                    }

                    if (this._pICategoriesManager != null)
                    {
                        DataContractJsonSerializer familyobj = new DataContractJsonSerializer(typeof(string[]));

                        // UTF-16 bytes again; ReadObject throws on malformed text, and the catch
                        // below logs it.
                        MemoryStream myWriteStreamFamily = new MemoryStream(Encoding.Unicode.GetBytes(value));

                        string[] result = (string[])familyobj.ReadObject(myWriteStreamFamily);

                        if (result != null)
                        {
                            if (result.Length >= 2)
                            {
                                string categoryname = result[0];
                                // Int32.Parse uses the current culture and throws on non-numeric
                                // text, which the catch below handles.
                                int iPriority = Int32.Parse(result[1]);
                                this._pICategoriesManager.SetCategoryRule(categoryname, false, true, iPriority, -1, -1);
                            }
                            else
                            {
                                this._Logger?.Error($@"{nameof(ExternalService.CategoryBWCJsonValue)}: Error: result.Length {result.Length} < 2");
                            }
                        }
                        else
                        {
                            this._Logger?.Error($@"{nameof(ExternalService.CategoryBWCJsonValue)}: Error: result is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExternalService.CategoryBWCJsonValue)}: EXCEPTION - {ex.Message}");
                }
            }
        }

        /// <summary>
        /// The getter lists the paths of all process rules whose category is 1, joined by commas
        /// with no brackets or spaces; it is empty when there are none. The setter clears every
        /// process and domain rule for empty text, "''" or "0"; otherwise it adds a rule for the
        /// given path, named after it with the suffix _Rule. Any failure releases the manager
        /// chain.
        /// </summary>
        private string PriorityApplicationBWCValue
        {
            // GET
            get
            {
                string strPA = @"";
                try
                {
                    if (this._pIRulesManager == null)
                    {
                        this.CheckAndStartBWC_and_InitializeBWC();
                    }

                    if (this._pIRulesManager != null)
                    {
                        // get info
                        this._pIRulesManager.GetProcessList(false, out string[] strArrayPath, out string[] strArrayArguments, out string[] strArrayName, out bool[] bArrayState, out int[] iArrayType, out int[] iArrayProt, out long[] lArrayUpLimit, out long[] lArrayDownLimit, out long[] lArrayPriorityUp, out long[] lArrayPriorityDown, out int[] iArrayDirection, out int[] iArrayCategory, out long[] lArrayIcon);

                        bool bFirst = false;
                        for (int i = 0; i < strArrayPath.Length; i++)
                        {
                            this._pIRulesManager.GetProcessRule(strArrayPath[i], out string strName, out bool bEnable, out bool bRuleState, out int iCategory, out int iPriorityDown, out int iPriorityUp);

                            if (iCategory == 1)
                            {
                                if (bFirst)
                                {
                                    strPA += @",";
                                }

                                // Example: category-1 rules for P and Q give "P,Q".
                                strPA += strArrayPath[i];
                                bFirst = true;
                            }
                        }
                    }
                    else
                    {
                        this._Logger?.Error($@"{nameof(ExternalService.PriorityApplicationBWCValue)}:[get] _pIRulesManager is null");
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"PriorityApplicationBWCValue: BWC get priority application failed. " + ex.Message);
                    this.ReleaseBWC();
                }
                return strPA;
            }

            // SET
            set
            {
                try
                {
                    if (this._pIRulesManager == null)
                    {
                        this.CheckAndStartBWC_and_InitializeBWC();
                    }

                    if (this._pIRulesManager != null)
                    {
                        // These three spellings all mean clear everything, rather than add a rule
                        // for that text.
                        if (value.Length <= 0 || value == @"''" || value == @"0")
                        {
                            this._Logger?.Info(@"PriorityApplicationBWCValue: [SET] clearing all rules [value=" + value + @"]");
                            // Clearing removes every process and domain rule, not just the ones
                            // this setter added.
                            this._pIRulesManager.ClearProcessDomainRules();
                        }
                        else
                        {
                            this._Logger?.Info(@"PriorityApplicationBWCValue: [SET] setting rule for " + value);
                            // Example: the value P gets a rule named P_Rule with an empty third
                            // argument.
                            this._pIRulesManager.SetProcessRule(value, value + @"_Rule", @"", false, true, 1, -1, -1);
                        }
                    }
                    else
                    {
                        this._Logger?.Error($@"{nameof(ExternalService.PriorityApplicationBWCValue)}:[set] _pIRulesManager is null. [value = {value}]");
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"PriorityApplicationBWCValue: BWC set priority application " + value + " failed. " + ex.Message);
                    this.ReleaseBWC();
                }
            }
        }

        /// <summary>
        /// Write-only in practice: the getter always returns an empty string. The setter rewrites
        /// the rule for the given path with the same call as PriorityApplicationBWCValue, but with
        /// false in place of true and -1 in place of 1.
        /// </summary>
        private string UnsetPriorityApplicationBWCValue
        {
            // GET
            get
            {
                // please do not call
                return "";
            }

            // SET
            set
            {
                try
                {
                    if (this._pIRulesManager == null)
                    {
                        this.CheckAndStartBWC_and_InitializeBWC();
                    }

                    if (this._pIRulesManager != null)
                    {
                        this._pIRulesManager.SetProcessRule(value, value + @"_Rule", @"", false, false, -1, -1, -1);
                    }
                    else
                    {
                        this._Logger?.Error($@"{nameof(ExternalService.UnsetPriorityApplicationBWCValue)}:[set] _pIRulesManager is null. [value = {value}]");
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"UnsetPriorityApplicationBWCValue: BWC unset priority for application " + value + " failed. " + ex.Message);
                    // A failure drops the manager chain, as in the other rule writes.
                    this.ReleaseBWC();
                }
            }
        }

        /// <summary>
        /// Raw summary JSON from the service, read by the property name as the service spells it;
        /// "0" on failure or in ICM mode.
        /// </summary>
        private string TelemetryDataSummaryJsonValue
        {
            get
            {
                return GetECSvc_simpletype<string>("TelemtrySummaryStatsJson");
            }
        }

        /// <summary>
        /// Builds a text summary of one day's counters. It looks for an entry dated yesterday in
        /// local time and, when found, copies it into result_stats if one was passed, then returns.
        /// With searchOlder and more than one entry, it then tries two to six days back, first
        /// match wins, without filling result_stats. Otherwise it reports yesterday's date with
        /// 'Data unavailable'. Parse failures are not caught here.
        /// </summary>
        private string GetTelemetryDataSummary(ref IntelConnectApi.TelemtrySummaryStats result_stats, bool searchOlder = false)
        {
            string response = "\nTelemetry Key Data Statistics\n\n";

            DateTime yesterday = DateTime.Now.AddDays(-1);
            string yesterdayFull = yesterday.ToString(@"o");

            if (Network._ICMMode)
            {
                // ICM mode has no service data, so only the fallback text is returned.
                response = response + @"Stats date:" + "\t\t" + yesterdayFull.Substring(0, 10) + "\n";
                response += @"Data unavailable" + "\n";
                return response;
            }

            string str = GetECSvc_simpletype<string>("TelemtrySummaryStatsJson");
            DataContractJsonSerializer familyobj = new DataContractJsonSerializer(typeof(IntelConnectApi.TelemtrySummaryStats));
            // ASCII encoding turns any non-ASCII character into '?' before parsing.
            MemoryStream myWriteStreamFamily =
                new MemoryStream(Encoding.ASCII.GetBytes(str));
            IntelConnectApi.TelemtrySummaryStats responseObj =
                (IntelConnectApi.TelemtrySummaryStats)familyobj.ReadObject(myWriteStreamFamily);

            // A reply without data_array skips both searches and reports no data.
            if ((responseObj != null) && (responseObj.data_array != null))
            {
                foreach (IntelConnectApi.TelemtrySummaryStatsPerDay perdaytelemetry in responseObj.data_array)
                {
                    // Only the first ten characters of each timestamp are compared, so the time
                    // part is ignored; shorter timestamps are skipped.
                    if ((perdaytelemetry.Timestamp.Length >= 10) && (perdaytelemetry.Timestamp.Substring(0, 10) == yesterdayFull.Substring(0, 10)))
                    {
                        if (result_stats != null)
                        {
                            // The caller's object gets a one-element array holding only
                            // yesterday's entry, which PollSendECNS_Telemetry then processes.
                            result_stats.data_array = new IntelConnectApi.TelemtrySummaryStatsPerDay[1];
                            result_stats.data_array[0] = perdaytelemetry;
                        }
                        response += @"Stats date:" + "\t\t\t\t\t\t\t\t\t\t" + perdaytelemetry.Timestamp.Substring(0, 10) + "\n";
                        response += @"Number of times ExpressConnect prioritized data:" + "\t\t\t\t\t" + perdaytelemetry.NumberOfTimes_TrafficShapedData.ToString() + "\n";
                        response += @"Number of times Bandwidth usage is over 90% with Optimize Network Traffic enabled:" + "\t" + perdaytelemetry.NumberOfTimes_PrioritizedData.ToString() + "\n";
                        response += @"Number of times ExpressConnect entered voice mode when other traffic was present:" + "\t" + perdaytelemetry.NumberOfTimes_VoiceModeWithData.ToString() + "\n";
                        response += @"Number of times ExpressConnect AP Selection service switched to a better AP:" + "\t\t" + perdaytelemetry.NumberOfTimes_SwitchedToBetterAP.ToString() + "\n";
                        response += @"Number of times ExpressConnect AP Selection service switched to a better Network:" + "\t" + perdaytelemetry.NumberOfTimes_SwitchedToBetterNetwork.ToString() + "\n";
                        // The first entry matching yesterday wins; later duplicates are ignored.
                        return response;
                    }
                }
                // Older days are searched only when requested and only when the data holds more
                // than one day.
                if (searchOlder && (responseObj.data_array.Length > 1))
                {
                    // daysback runs -2, -3, -4, -5, -6: five older days, nearest first.
                    for (int daysback = -2 ; daysback >= -6 ; daysback--)
                    {
                        DateTime olderday = DateTime.Now.AddDays(daysback);
                        string olderdayFull = olderday.ToString(@"o");

                        foreach (IntelConnectApi.TelemtrySummaryStatsPerDay perdaytelemetry in responseObj.data_array)
                        {
                            if ((perdaytelemetry.Timestamp.Length >= 10) && (perdaytelemetry.Timestamp.Substring(0, 10) == olderdayFull.Substring(0, 10)))
                            {
                                response += @"Stats date:" + "\t\t\t\t\t\t\t\t\t\t" + perdaytelemetry.Timestamp.Substring(0, 10) + "\n";
                                response += @"Number of times ExpressConnect prioritized data:" + "\t\t\t\t\t" + perdaytelemetry.NumberOfTimes_TrafficShapedData.ToString() + "\n";
                                response += @"Number of times Bandwidth usage is over 90% with Optimize Network Traffic enabled:" + "\t" + perdaytelemetry.NumberOfTimes_PrioritizedData.ToString() + "\n";
                                response += @"Number of times ExpressConnect entered voice mode when other traffic was present:" + "\t" + perdaytelemetry.NumberOfTimes_VoiceModeWithData.ToString() + "\n";
                                response += @"Number of times ExpressConnect AP Selection service switched to a better AP:" + "\t\t" + perdaytelemetry.NumberOfTimes_SwitchedToBetterAP.ToString() + "\n";
                                response += @"Number of times ExpressConnect AP Selection service switched to a better Network:" + "\t" + perdaytelemetry.NumberOfTimes_SwitchedToBetterNetwork.ToString() + "\n";
                                return response;
                            }
                        }
                    }
                }
            }

            response += @"Stats date:" + "\t\t" + yesterdayFull.Substring(0, 10) + "\n";
            response += @"Data unavailable" + "\n";
            return response;
        }

        /// <summary>
        /// After the post-midnight window, detects that the calendar day has moved on since the
        /// last check or send. If yesterday's summary has not been processed, it calls
        /// PollSendECNS_Telemetry with the flush flag set. Returns true only when that catch-up
        /// call was made.
        /// </summary>
        private bool CheckIfTimeSkippedAndTelemetryMissed()
        {
            // check if the system time was skipped forward beyond midnight

            bool ret = false;

            DateTime now6 = DateTime.Now;
            // Seconds since local midnight from hour, minute and second; fractions of a second are
            // dropped.
            TimeSpan SinceMidnight = new TimeSpan(now6.Hour, now6.Minute, now6.Second);

            this._Logger?.Info($@"{nameof(CheckIfTimeSkippedAndTelemetryMissed)}: SinceMidnight.TotalSeconds {SinceMidnight.TotalSeconds} > {Network.TelemetryWindowSecsAfterMidnight+1} ?");

            // Example: if TelemetryWindowSecsAfterMidnight is 600, the check is skipped at
            // 00:05:00 (300 s) and runs at 00:20:00 (1200 > 601).
            if (SinceMidnight.TotalSeconds > (Network.TelemetryWindowSecsAfterMidnight+1))
            {
                DateTime yesterday = DateTime.Now.AddDays(-1);
                string yesterdayString = yesterday.ToString(@"o").Substring(0, 10);

                this._Logger?.Info($@"{nameof(CheckIfTimeSkippedAndTelemetryMissed)}: _yesterdayStringForTimeJumpDetection [" + this._yesterdayStringForTimeJumpDetection + @"] != [" + yesterdayString + @"] ?");

                // A differing reference means the date has changed at least once since it was last
                // set; an equal one means this day has already been handled.
                if (this._yesterdayStringForTimeJumpDetection != yesterdayString)
                {
                    this._Logger?.Info($@"{nameof(CheckIfTimeSkippedAndTelemetryMissed)}: _LastPerformanceSummaryStatsDate [" + this._LastPerformanceSummaryStatsDate + @"] != [" + yesterdayString + @"] ?");

                    // detected faster than 24 hour day, so if we missed any, go grab yesterday value

                    if (this._LastPerformanceSummaryStatsDate != yesterdayString)
                    {
                        this._Logger?.Info($@"{nameof(CheckIfTimeSkippedAndTelemetryMissed)}: calling {nameof(this.PollSendECNS_Telemetry)}");

                        // Called with the flush flag set, so the summary event and gains entry are
                        // also sent when their conditions allow; the call skips a day it has
                        // already processed.
                        this.PollSendECNS_Telemetry(false, true);

                        ret = true; // we had to call PollSendECNS_Telemetry
                    }

                    // update the date combo 
                    this._yesterdayStringForTimeJumpDetection = yesterdayString;
                }
            }

            return ret;
        }

        /// <summary>
        /// Summary text including the older-day search; the parsed stats are not kept.
        /// </summary>
        private string TelemetryDataSummaryValue
        {
            get
            {
                IntelConnectApi.TelemtrySummaryStats cachedtempresultinfo = null;

                return GetTelemetryDataSummary(ref cachedtempresultinfo, true);
            }
        }

        /// <summary>
        /// Runs the link test without throwing. success reflects the last adapter, since DoDiag1b
        /// resets it at the start of each test, and result holds the last result any adapter
        /// produced.
        /// </summary>
        public bool InspectWifiLink(ref InspectWifiLinkResult result)
        {
            bool success = false;
            DoDiag1(ref result, ref success, false);
            return success;
        }

        /// <summary>
        /// Runs the link test on up to six adapters and returns the combined text. A missing
        /// service (-1) and no adapters (-2) are reported before the loop, by exception when
        /// throwinstead is set. Inside the loop, any exception from DoDiag1b, including those it
        /// throws on purpose, is caught and turned into text for that adapter.
        /// </summary>
        internal string DoDiag1(ref InspectWifiLinkResult result, ref bool success, bool throwinstead = false)
        {
            // check if service is running
            bool serviceavail = false;
            if (Network._IntelConnect != null)
            {
                try
                {
                    // IsRunning is read in its own try, so a failing read counts as unavailable.
                    serviceavail = Network._IntelConnect.IsRunning;
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"DoDiag1:[IsRunning] EXCEPTION - " + ex.Message);
                }
            }
            if (((Network._IntelConnect == null) || (!serviceavail)))
            {
                success = false;
                string retstr1 = @"Service not available";

                if (throwinstead)
                {
                    this._Logger?.Error(retstr1);
                    // With throwinstead, these two pre-loop failures throw PluginSettingException
                    // to the caller instead of returning text.
                    throw new PluginSettingException(FailCode.LogicalExceptionOrInconsistencyDetected, retstr1);
                }

                // Failure result with unknown classes and fail code -1.
                result = new InspectWifiLinkResult(@"", @"", -1, -1, 0.0, 0.0, 0.0, @"unknown", @"unknown",
                                -1, retstr1);
                return "\n" + retstr1;
            }

            Network._IntelConnect.UpdateArt = Art.Make();

            // No adapters gives fail code -2 with 'No Wifi found'.
            if (Network._IntelConnect.NumberWifiAdapters == 0)
            {
                string retstr = "No Wifi found";

                if (throwinstead)
                {
                    this._Logger?.Error(retstr);
                    throw new PluginSettingException(FailCode.LogicalExceptionOrInconsistencyDetected, retstr);
                }
                result = new InspectWifiLinkResult(@"", @"", -1, -1, 0.0, 0.0, 0.0, @"unknown", @"unknown",
                                -2, retstr);
                return "\n" + retstr;
            }
            string response = "";

            // With more than one adapter, each result block is numbered, e.g. 'Test Result #2'.
            bool multiwifi = Network._IntelConnect.NumberWifiAdapters > 1;

            // The count is copied once, so a change during the loop does not alter how many
            // adapters are tested.
            int NumberWifiAdapters_local = (int)Network._IntelConnect.NumberWifiAdapters;
            for (int adapnum = 0; adapnum < NumberWifiAdapters_local; adapnum++)
            {
                // Indexes 0 to 5 are tested, so at most six adapters appear in the output.
                if (adapnum > 5)
                {
                    break;
                }
                // Blocks after the first are separated by an extra newline.
                if (adapnum > 0)
                {
                    response += "\n";
                }
                try
                {
                    response += DoDiag1b(adapnum, ref result, ref success, multiwifi, throwinstead);
                }
                catch(Exception ex)
                {
                    if (multiwifi)
                    {
                        response += $"\nTest Result #{adapnum + 1}\n";
                    }
                    else
                    {
                        response += "\nTest Result\n";
                    }

                    if ((ex != null) && (ex.Message != null))
                    {
                        response += ex.Message;
                    }
                    else
                    {
                        response += "Diagnostic on interface failed.";
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Tests one adapter and returns its text block, filling result and success. A disabled
        /// adapter or radio gives -2. Otherwise it collects the candidate score range and parses
        /// the service's Diag1 JSON reply. Status "ok" or "scan" produces a full report: -3 for a
        /// scan, -4 for a VPN, -5 for under 0.05 Mbps, else success. No SSID or "error, not
        /// connected" gives -6, anything else -7.
        /// </summary>
        internal string DoDiag1b(int APS_Index, ref InspectWifiLinkResult result, ref bool success, bool output_index_number, bool throwinstead = false)
        {
            int FinalFailCode = 0;
            string FinalErrMsg = @"Successfully, completed test";
            string response = "";
            // success starts false for each adapter and becomes true only on the full-success
            // branch.
            success = false;

            // A disabled adapter or a switched-off radio is reported as 'No Wifi found' with code
            // -2.
            if ((!Network._IntelConnect.APS[APS_Index].Enabled) || (!Network._IntelConnect.APS[APS_Index].RadioEnabled))
            {
                if (output_index_number)
                {
                    response = $"Test Result #{APS_Index + 1}\nNo Wifi found";
                }
                else
                {
                    response = "No Wifi found";
                }

                // When called from DoDiag1, this throw lands in its loop catch, which turns the
                // message into text.
                if (throwinstead)
                {
                    this._Logger?.Error(response);
                    throw new PluginSettingException(FailCode.LogicalExceptionOrInconsistencyDetected, response);
                }

                FinalFailCode = -2;
                FinalErrMsg = response;

                result = new InspectWifiLinkResult(
                    @"",
                    @"",
                    -1, -1, 0.0, 0.0, 0.0, @"unknown", @"unknown",
                    FinalFailCode, FinalErrMsg);
                return "\n" + response;
            }

            // get score depth 
            int min_score = -1, // lowest score log value
                max_score = -1; // highest score log value

            try
            {
                if (Network._IntelConnect != null)
                {
                    System.Collections.Generic.List<IntelConnectApi.Candidate> candidates =
                        Network._IntelConnect.APS[APS_Index].CandidatesList;

                    if ((candidates != null) && (candidates.Count > 0))
                    {
                        foreach (IntelConnectApi.Candidate candidate in candidates)
                        {
                            try
                            {
                                int score = Int32.Parse(candidate.score);
                                // Example: candidate scores "40", "75" and "60" give min_score 40
                                // and max_score 75; an unparsable score is logged and skipped.
                                if ((min_score == -1) || (score < min_score))
                                {
                                    min_score = score;
                                }
                                if (score > max_score)
                                {
                                    max_score = score;
                                }
                            }
                            catch (Exception ex1)
                            {
                                this._Logger?.Error(@"DoDiag1b: Candidates Score Parse EXCEPTION - " + ex1.Message);
                            }
                        }
                    }

                    System.Collections.Generic.List<IntelConnectApi.Candidate> noncandidates =
                        Network._IntelConnect.APS[APS_Index].NoProfileCandidatesList;

                    // Unprofiled candidates extend the same range, so max_score is the best score
                    // seen across both lists.
                    if ((noncandidates != null) && (noncandidates.Count > 0))
                    {
                        foreach (IntelConnectApi.Candidate noncandidate in noncandidates)
                        {
                            try
                            {
                                int score = Int32.Parse(noncandidate.score);
                                if (score < min_score)
                                {
                                    min_score = score;
                                }
                                if (score > max_score)
                                {
                                    max_score = score;
                                }
                            }
                            catch (Exception ex1)
                            {
                                this._Logger?.Error(@"DoDiag1b: Non-Candidates Score Parse EXCEPTION - " + ex1.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // When no score is read, max_score stays -1, and the display score later becomes
                // 98.
                this._Logger?.Error(@"DoDiag1b: Candidates EXCEPTION - " + ex.Message);
            }

            // dependent on driver 
            int score_ac = -1,
                score_mid = -1,
                score_slow = -1;
            // Default used when the PHY class cannot be read.
            string AdapterHighestPHYClass = @"802.11";

            IntelConnectApi.Diag1 diag1 = null;
            try
            {
                _ = Network._IntelConnect.APScoreMaxDefault;
                // Driver-dependent maxima; a reported 0 is stored as -1.
                score_ac = (int)Network._IntelConnect.APScoreMaxDefault_AC;
                if (score_ac == 0)
                {
                    score_ac = -1;
                }
                score_mid = (int)Network._IntelConnect.APScoreMaxDefault_Mid_AC;
                if (score_mid == 0)
                {
                    score_mid = -1;
                }
                score_slow = (int)Network._IntelConnect.APScoreMaxDefault_Low_AC;
                if (score_slow == 0)
                {
                    score_slow = -1;
                }

                AdapterHighestPHYClass = Network._IntelConnect.APS[APS_Index].AdapterHighestPHYClass;
                // The PHY class gets the 802.11 prefix unless it is already exactly "802.11"; e.g.
                // "ac" becomes "802.11ac".
                if (AdapterHighestPHYClass != @"802.11")
                {
                    AdapterHighestPHYClass = @"802.11" + AdapterHighestPHYClass;
                }

                Network._IntelConnect.UpdateArt = Art.Make();
                // The diagnostic's JSON reply is decoded as ASCII and parsed into Diag1. Any
                // failure leaves diag1 null and falls through to the disconnected or service-error
                // result.
                string str = Network._IntelConnect.Diag1(0, APS_Index, @"");
                DataContractJsonSerializer responseobj = new DataContractJsonSerializer(typeof(IntelConnectApi.Diag1));
                MemoryStream myWriteStreamResponse =
                    new MemoryStream(Encoding.ASCII.GetBytes(str));
                diag1 = (IntelConnectApi.Diag1)responseobj.ReadObject(myWriteStreamResponse);
            }
            catch (Exception ex)
            {
                this._Logger?.Error(@"DoDiag1b:[Service Diag] EXCEPTION - " + ex.Message);
            }

            // Both "ok" and "scan" produce a full report; "scan" is then marked as incomplete
            // below.
            if (diag1 != null && ((diag1.status == "ok") || (diag1.status == "scan")))
            {
                string response1 = "";
                if (output_index_number)
                {
                    response1 = $"\nTest Result #{APS_Index + 1}\n";
                }
                else
                {
                    response1 = "\nTest Result\n";
                }

                double bwup_mbps = 0.0;
                // These stay -1 when the score cannot be parsed or normalized.
                int finaldisplayscore = -1;
                int rawconnscore = -1;
                try
                {
                    // Double.Parse uses the current culture. If it fails, bwup_mbps stays 0.0,
                    // which lands in the under-0.05 branch below with fail code -5 unless a VPN is
                    // found.
                    bwup_mbps = System.Double.Parse(diag1.blast);
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"DoDiag1b: failed to parse diag1.blast=" + diag1.blast + @" - " + ex.Message);
                }

                try
                {
                    rawconnscore = Int32.Parse(diag1.apscore);
                    // The raw score is normalized against the best score seen in the candidate
                    // lists; when none was read, the display score is a fixed 98.
                    if (max_score != -1)
                    {
                        bool usingdriverscoring = Network._IntelConnect.UsingDriverScoring;

                        // Whether the driver does the scoring is passed along to the
                        // normalization.
                        finaldisplayscore = APScoreNormalization.NormalizeScore(rawconnscore, max_score, usingdriverscoring);
                    }
                    else
                    {
                        finaldisplayscore = 98;
                    }
                }
                catch (Exception exparse)
                {
                    this._Logger?.Error(@"DoDiag1b: Failed to parse int from: '" + diag1.apscore + @"' - Exception " + exparse.Message);
                }

                response1 = response1 + @"Adapter:" + "\t\t\t" + Network._IntelConnect.APS[APS_Index].AdapterDescription + "\n";
                response1 = response1 + @"Network:" + "\t\t\t" + Network._IntelConnect.APS[APS_Index].CurrentNetworkSsid + "\n";
                // A failed parse leaves finaldisplayscore at -1, which is shown as '-1 out of
                // 100'.
                response1 = response1 + @"AP Score:" + "\t\t\t" + finaldisplayscore.ToString() + @" out of 100" + "\n";
                // Shown with up to two decimals and no trailing zeros; e.g. 3.0 is shown as 3 and
                // 12.5 as 12.5.
                response1 = response1 + @"Speed to router:" + "\t\t" + bwup_mbps.ToString(@"0.##") + @" mbps" + "\n";
                response1 = response1 + @"router class:" + "\t\t\t" + diag1.apclass + "\n";
                response1 = response1 + @"adapter class:" + "\t\t\t" + diag1.adapterclass + "\n";

                // A scan in progress still returns the report, but with fail code -3 and success
                // left false.
                if (diag1.status == @"scan")
                {
                    FinalErrMsg = @"Unable to complete link test due Wifi scan in progress";
                    FinalFailCode = -3;
                    response = FinalErrMsg;

                    if (throwinstead)
                    {
                        this._Logger?.Error(response);
                        throw new PluginSettingException(FailCode.LogicalExceptionOrInconsistencyDetected, response);
                    }
                }
                else if ((bwup_mbps < 0.05) || (Network._IntelConnect.VPNFound))
                {
                    // A VPN takes precedence: with VPNFound the code is -4 whatever the bandwidth;
                    // otherwise the low bandwidth gives -5.
                    if (Network._IntelConnect.VPNFound)
                    {
                        FinalFailCode = -4;
                        FinalErrMsg = @"Unable to complete link test due to presence of VPN";
                    }
                    else
                    {
                        FinalFailCode = -5;
                        FinalErrMsg = @"Unable to complete link test due to network error";
                    }
                    response = FinalErrMsg;

                    if (throwinstead)
                    {
                        this._Logger?.Error(response);
                        throw new PluginSettingException(FailCode.LogicalExceptionOrInconsistencyDetected, response);
                    }
                }
                else
                {
                    success = true;
                }
                // The final message ends the block, e.g. 'Successfully, completed test.' on
                // success.
                response1 = response1 + "\n" + FinalErrMsg + ".";
                // Link rates are divided by 1000.0; e.g. 866000 becomes 866.0.
                result = new InspectWifiLinkResult(Network._IntelConnect.APS[APS_Index].AdapterDescription,
                    Network._IntelConnect.APS[APS_Index].CurrentNetworkSsid,
                    rawconnscore,
                    finaldisplayscore,
                    bwup_mbps,
                    Network._IntelConnect.APS[APS_Index].ConnectedLinkRateTX / 1000.0,
                    Network._IntelConnect.APS[APS_Index].ConnectedLinkRateRX / 1000.0,
                    diag1.apclass,
                    diag1.adapterclass,
                    FinalFailCode,
                    FinalErrMsg);
                return response1;
            }

            // Reached when diag1 is null or its status is anything else. An empty SSID or an
            // explicit not-connected status is reported as -6; everything else is -7.
            if (Network._IntelConnect.APS[APS_Index].CurrentNetworkSsid == "" ||
                ((diag1 != null) && (diag1.status == "error, not connected")))
            {
                FinalFailCode = -6;
                FinalErrMsg = @"Unable to perform test due to Wifi being disconnected";
                if (output_index_number)
                {
                    response = $"Test Result #{APS_Index + 1}\n{FinalErrMsg}";
                }
                else
                {
                    response = FinalErrMsg;
                }

                if (throwinstead)
                {
                    this._Logger?.Error(response);
                    throw new PluginSettingException(FailCode.LogicalExceptionOrInconsistencyDetected, response);
                }

                // The not-connected result still carries the adapter's PHY class in the adapter
                // class field.
                result = new InspectWifiLinkResult("", @"", -1, -1, 0.0, 0.0, 0.0, @"unknown", AdapterHighestPHYClass,
                                FinalFailCode, FinalErrMsg);
                return "\n" + response;
            }

            // FAILED
            FinalFailCode = -7;
            // Catch-all for a failed or unrecognized diagnostic reply.
            FinalErrMsg = @"Unable to perform test due service error";

            if (output_index_number)
            {
                response = $"Test Result #{APS_Index + 1}\n{FinalErrMsg}";
            }
            else
            {
                response = FinalErrMsg;
            }

            if (throwinstead)
            {
                this._Logger?.Error(response);
                throw new PluginSettingException(FailCode.LogicalExceptionOrInconsistencyDetected, response);
            }

            result = new InspectWifiLinkResult("", @"", -1, -1, 0.0, 0.0, 0.0, @"unknown", AdapterHighestPHYClass,
                            FinalFailCode, FinalErrMsg);
            return "\n" + response;
        }

        /// <summary>
        /// Current SSID of each adapter, in adapter order; empty in ICM mode. Outside ICM mode,
        /// exceptions from the service object reach the caller.
        /// </summary>
        public List<string> GetConnectedNetworkSSID()
        {
            List<string> ret = new List<string>();
            if (!Network._ICMMode)
            {
                for (ulong adaptercount = 0; adaptercount < Network._IntelConnect.NumberWifiAdapters; adaptercount++)
                {
                    ret.Add(Network._IntelConnect.APS[adaptercount].CurrentNetworkSsid);
                }
            }
            return ret;
        }

        /// <summary>
        /// Capable means the service reports a non-empty primary adapter GUID; always false in ICM
        /// mode.
        /// </summary>
        public bool IsDBSCapable()
        {
            if (Network._ICMMode)
            {
                return false;
            }

            return (Network._IntelConnect.DBSPrimaryAdapterGuid.Length > 0);
        }

        /// <summary>
        /// Returns the service's list object for adapter 0 directly; ICM mode gets a new empty
        /// list.
        /// </summary>
        public List<Candidate> GetCandidatesList()
        {
            if (Network._ICMMode)
            {
                return new List<Candidate>();
            }

            return (Network._IntelConnect.APS[0].CandidatesList);
        }

        /// <summary>
        /// Same as GetCandidatesList for the no-profile candidates.
        /// </summary>
        public List<Candidate> GetNonCandidatesList()
        {
            if (Network._ICMMode)
            {
                return new List<Candidate>();
            }

            return (Network._IntelConnect.APS[0].NoProfileCandidatesList);
        }

        /// <summary>
        /// Adapter 0 deny list as entries, rather than the JSON text returned by DenylistValue.
        /// </summary>
        public List<DenylistEntry> GetDenyList()
        {
            if (Network._ICMMode)
            {
                return new List<DenylistEntry>();
            }

            return (Network._IntelConnect.APS[0].Denylist);
        }

        /// <summary>
        /// Assigns the caller's list to adapter 0 after setting UpdateArt. ref lets callers pass
        /// their variable, but the method does not reassign it. Failures are logged, and ICM mode
        /// does nothing.
        /// </summary>
        public void SetDenylist(ref List<DenylistEntry> list)
        {
            if (!Network._ICMMode)
            {
                try
                {
                    Network._IntelConnect.UpdateArt = Art.Make();
                    Network._IntelConnect.APS[0].Denylist = list;
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"SetDenylist:[set] failed " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Adapter 0 allow list as entries; the JSON form is handled by AllowlistValue.
        /// </summary>
        public List<AllowlistEntry> GetAllowList()
        {
            if (Network._ICMMode)
            {
                return new List<AllowlistEntry>();
            }

            return (Network._IntelConnect.APS[0].Allowlist);
        }

        /// <summary>
        /// Entry-list counterpart of the AllowlistValue setter, with the same UpdateArt step and
        /// logged failures.
        /// </summary>
        public void SetAllowlist(ref List<AllowlistEntry> list)
        {
            if (!Network._ICMMode)
            {
                try
                {
                    Network._IntelConnect.UpdateArt = Art.Make();
                    Network._IntelConnect.APS[0].Allowlist = list;
                }
                catch (Exception ex)
                {
                    this._Logger?.Error(@"SetAllowlist:[set] failed " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets the value of the specified property
        /// </summary>
        /// <param name="propertyName">the name of the property to get</param>
        /// <returns>
        /// the property value 
        /// </returns>
        public T GetSettingValue<T>(string propertyName)
        {
            // Every read while the feature is on first runs StartupOurServices, so even a simple
            // read can wait on service starts and always rebuilds the manager chain.
            if (this.NetworkStateValue)
            {
                this._Logger?.Info($@"-->{nameof(ExternalService)}:{nameof(this.GetSettingValue)}: " + propertyName + @" - calling StartupOurServices");
                this.StartupOurServices();
            }
            else
            {
                this._Logger?.Info($@"-->{nameof(ExternalService)}:{nameof(this.GetSettingValue)}: " + propertyName + @" - NetworkStateValue is false");
            }

            object result;

            // Each case stores its value boxed in result; the cast at the end must match that
            // exact type.
            switch (propertyName)
            {
                case "State":
                    {
                        result = this.NetworkStateValue;
                        break;
                    }
                case "IsLocationServicesEnabled":
                    {
                        result = this.IsLocationServicesEnabledValue;
                        break;
                    }
                case "IsDBSCapable":
                    {
                        result = this.IsDBSCapableValue;
                        break;
                    }
                case "ServiceAvailable":
                    {
                        // ServiceAvailable may itself drop and rebuild the manager chain.
                        result = this.ServiceAvailableValue;
                        break;
                    }
                case "NumberWifiAdapters":
                    {
                        result = this.NumberWifiAdaptersValue;
                        break;
                    }
                case "SystemGuid":
                    {
                        result = this.SystemGuidValue;
                        break;
                    }
                case "SSIDPreferredList":
                    {
                        result = this.SSIDPreferredListValue;
                        break;
                    }
                case "SSIDWithinRangeList":
                    {
                        result = this.ProfiledNetworksJson_InRangeValue;
                        break;
                    }
                case "SSIDOutOfRangeList":
                    {
                        result = this.ProfiledNetworksJson_OutOfRangeValue;
                        break;
                    }
                case "AdapterName":
                    {
                        result = this.AdapterNameValue;
                        break;
                    }
                case "AdapterDescription":
                    {
                        result = this.AdapterDescriptionValue;
                        break;
                    }
                case "AdapterMac":
                    {
                        result = this.AdapterMacValue;
                        break;
                    }
                case "AutoSwitch":
                    {
                        result = this.NetworkAutoSwitchValue;
                        break;
                    }
                case "SimultaneousDataTransfer":
                    {
                        // With the feature off this reports false without touching the service
                        // object, and the getter's realignment of multi-interface mode is skipped.
                        if (this.NetworkStateValue)
                        {
                            result = this.SimultaneousDataTransferValue;
                        }
                        else
                        {
                            result = false;
                        }
                        break;
                    }
                case "OptimizeTraffic":
                    {
                        result = this.OptimizeTrafficValue;
                        break;
                    }
                case "LBEnable":
                    {
                        result = this.LBEnableValue;
                        break;
                    }
                case "ICMMode":
                    {
                        // Reports the mode flag directly.
                        result = Network._ICMMode;
                        break;
                    }
                case "BWCEnable":
                    {
                        result = this.BWCEnableValue;
                        break;
                    }
                case "RTAudioDetect":
                    {
                        result = this.RTAudioDetectValue;
                        break;
                    }
                case "APSEnable":
                    {
                        result = this.APSEnableValue;
                        break;
                    }
               case "ConferenceBandwidthPerformance":
                    {
                        result = this.ConferenceBandwidthPerformanceValue;
                        break;
                    }
                case "NonConferenceAppsBandwidthLimit":
                    {
                        result = this.RTAudioDetectBWSetValue;
                        break;
                    }
                case "DBWMEnable":
                    {
                        result = this.DBWMEnableValue;
                        break;
                    }
                case "DBWMProbeMonthBudgetMB":
                    {
                        result = this.DBWMProbeMonthBudgetMBValue;
                        break;
                    }
                case "CurrentConnctionStatus":
                    {
                        result = this.CurrentConnctionStatusValue;
                        break;
                    }
                case "CurrentNetwork":
                    {
                        result = this.CurrentNetworkValue;
                        break;
                    }
                case "CurrentNetworkSsid":
                    {
                        result = this.CurrentNetworkSsidValue;
                        break;
                    }
                case "CurrentNetworkBssid":
                    {
                        result = this.CurrentNetworkBssidValue;
                        break;
                    }
                case "SuggestedNetworkSsid":
                    {
                        result = this.SuggestedNetworkSsidValue;
                        break;
                    }
                case "SuggestedNetworkBssid":
                    {
                        result = this.SuggestedNetworkBssidValue;
                        break;
                    }
                case "ScoreDifferentialThreshold":
                    {
                        result = this.ScoreDifferentialThresholdValue;
                        break;
                    }
                case "ConnectedLinkRateTX":
                    {
                        result = this.ConnectedLinkRateTXValue;
                        break;
                    }
                case "ConnectedLinkRateRX":
                    {
                        result = this.ConnectedLinkRateRXValue;
                        break;
                    }
                case "LatchToPrivate":
                    {
                        result = this.LatchToPrivateValue;
                        break;
                    }
                case "BTDLThresholdKbps":
                    {
                        result = this.BTDLThresholdKbpsValue;
                        break;
                    }
                case "ScanInterval":
                    {
                        result = this.ScanIntervalValue;
                        break;
                    }
                case "ScoreDiffPercentage":
                    {
                        result = this.ScoreDiffPercentageValue;
                        break;
                    }
                case "HardwareUpgradeList":
                    {
                        result = this.HardwareUpgradeListValue;
                        break;
                    }
                case "CandidatesList":
                    {
                        result = this.CandidatesListJsonValue;
                        break;
                    }
                case "NonCandidatesList":
                    {
                        result = this.NonCandidatesListJsonValue;
                        break;
                    }
                case "Denylist":
                    {
                        result = this.DenylistValue;
                        break;
                    }
                case "Allowlist":
                    {
                        result = this.AllowlistValue;
                        break;
                    }
                case "TrafficPriority":
                    {
                        result = this.TrafficPriorityValue;
                        break;
                    }
                case "CategoryListBWCJson":
                    {
                        result = this.CategoryListBWCJsonValue;
                        break;
                    }
                case "CategoryBWCJson":
                    {
                        result = null; // strings are input only
                        break;
                    }
                case "ReportBWC":
                    {
                        // Returns the text table or its 'None' fallback.
                        result = this.GetBWCReport();
                        break;
                    }
                case "PriorityApplicationBWC":
                    {
                        result = this.PriorityApplicationBWCValue;
                        break;
                    }
                case "UnsetPriorityApplicationBWC":
                    {
                        // Always an empty string.
                        result = this.UnsetPriorityApplicationBWCValue;
                        break;
                    }
                // HaveUpgradeAP calls GetSettingValue again for the current SSID, so
                // StartupOurServices runs a second time on this read.
                case "OutdatedRouterWiFi":
                    {
                        result = this.HaveUpgradeAP();
                        break;
                    }
                case "TelemetryDataSummaryJson":
                    {
                        result = this.TelemetryDataSummaryJsonValue;
                        break;
                    }
                // Besides returning the summary text, this read may send a missed daily summary;
                // when it does, the timer recalibration flag is raised.
                case "TelemetryDataSummary":
                    {
                        // time to take a look
                        result = this.TelemetryDataSummaryValue;

                        if (!Network._ICMMode)
                        {
                            if (this.CheckIfTimeSkippedAndTelemetryMissed()) // we have to recalibrate our timer
                            {
                                this._NeedTimerRecalibration = true;
                            }
                        }
                        break;
                    }
                // Only the text is returned; the structured result and success flag are discarded.
                case "TestWifiLink":
                    {
                        InspectWifiLinkResult tempresultinfo = null;
                        bool tempresultsuccess = false;
                        result = this.DoDiag1(ref tempresultinfo, ref tempresultsuccess, false);
                        break;
                    }
                default:
                    {
                        result = null;

                        string errstr = @"-->" + nameof(ExternalService) + @":" + nameof(this.GetSettingValue) + @": " + propertyName + @" is not recognized";
                        this._Logger?.Error(errstr);
                        // Unknown names always throw; no value is returned.
                        throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                    }
            }
            // Unboxing requires the exact type. NumberWifiAdapters is a ulong, so
            // GetSettingValue<int>("NumberWifiAdapters") throws InvalidCastException, and the null
            // returned for CategoryBWCJson only works when T is a reference type.
            return (T)result;
        }

        /// <summary>
        /// Guard used before writable settings: throws OperationNotSupported when the cached
        /// network state is off.
        /// </summary>
        private void CheckNetworkStateAndThrow(string propertyName)
        {
            if (!this.NetworkStateValue)
            {
                string errstr = @"Cannot change network setting when Network State is false";
                this._Logger?.Error(errstr);
                throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
            }
        }

        /// <summary>
        /// Sets the value of the specified property.
        /// </summary>
        /// <param name="propertyName">the name of the property to set</param>
        /// <param name="propertyValue">the value to set the property to</param>
        public void SetSettingValue(string propertyName, object propertyValue)
        {
            // Writes a setting by name. Unless the property is State, the services are started
            // first while the feature is on. Read-only and unknown names throw
            // PluginSettingException, and most writable values also require the feature to be on,
            // checked per case.
            this._Logger?.Info($@"-->{nameof(ExternalService)}:{nameof(this.SetSettingValue)}: {propertyName} {propertyValue}");

            // State is excluded because its setter runs the full on or off helper itself.
            if (this.NetworkStateValue && (propertyName != "State"))
            {
                this.StartupOurServices();
            }
            switch (propertyName)
            {
                case "State":
                    {
                        // Convert.ToBoolean accepts a bool, a number, or the text "true"/"false"
                        // in any case; other text throws FormatException, which is not caught
                        // here.
                        this.NetworkStateValue = Convert.ToBoolean(propertyValue);
                        break;
                    }
                case "IsLocationServicesEnabled":
                case "IsDBSCapable":
                case "ServiceAvailable":
                case "NumberWifiAdapters":
                    {
                        // Read-only properties reject writes with OperationNotSupported.
                        string errstr = propertyName + @" is read-only";
                        this._Logger?.Error(errstr);
                        throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                    }
                case "AutoSwitch":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        this.NetworkAutoSwitchValue = Convert.ToBoolean(propertyValue);
                        break;
                    }
                case "SimultaneousDataTransfer":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        this.SimultaneousDataTransferValue = Convert.ToBoolean(propertyValue);

                        break;
                    }
                case "OptimizeTraffic":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        // The setter also swaps audio detection; see OptimizeTrafficValue.
                        this.OptimizeTrafficValue = Convert.ToBoolean(propertyValue);
                        break;
                    }
                case "LBEnable":
                    {
                        // Switches derived from other settings are read-only here; the messages
                        // name the setting to use instead.
                        string errstr = propertyName + @" is read-only and for debug purposes only";
                        this._Logger?.Error(errstr);
                        throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                    }
                case "ICMMode":
                    {
                        string errstr = propertyName + @" is read-only";
                        this._Logger?.Error(errstr);
                        throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                    }
                case "BWCEnable":
                    {
                        string errstr = propertyName + @" is read-only and for debug purposes only";
                        this._Logger?.Error(errstr);
                        throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                    }
                case "RTAudioDetect":
                    {
                        string errstr = propertyName + @" is read-only and for debug purposes only (try setting ConferenceBandwidthPerformance)";
                        this._Logger?.Error(errstr);
                        throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                    }
                case "APSEnable":
                    {
                        string errstr = propertyName + @" is read-only and for debug purposes only (try setting AutoSwitch)";
                        this._Logger?.Error(errstr);
                        throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                    }
                case "ConferenceBandwidthPerformance":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);

                        // Conference performance cannot be changed while Optimize Traffic is on,
                        // because Optimize Traffic keeps audio detection forced off.
                        if (this.OptimizeTrafficValue)
                        {
                            string errstr = @"Cannot change network setting when Network OptimizeTraffic is true";
                            this._Logger?.Error(errstr);
                            throw new PluginSettingException(FailCode.OptimizeTrafficOptionIsOn, errstr);
                        }
                        this.ConferenceBandwidthPerformanceValue = Convert.ToBoolean(propertyValue);
                        break;
                    }
                case "NonConferenceAppsBandwidthLimit":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        // Convert.ToUInt32 throws OverflowException for negative numbers or values
                        // above UInt32.MaxValue.
                        this.RTAudioDetectBWSetValue = Convert.ToUInt32(propertyValue);
                        break;
                    }
                case "DBWMEnable":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        // Writes the live switch directly, bypassing the cached Optimize Traffic
                        // setting and the audio detection swap.
                        this.DBWMEnableValue = Convert.ToBoolean(propertyValue);
                        break;
                    }
                case "DBWMProbeMonthBudgetMB":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        this.DBWMProbeMonthBudgetMBValue = Convert.ToUInt32(propertyValue);
                        break;
                    }
                case "SSIDPreferredList":
                    {
                        // Unlike the other list writes, this one does not require the feature to
                        // be on; validation against profiled networks happens in the property
                        // setter.
                        this.SSIDPreferredListValue = Convert.ToString(propertyValue);
                        break;
                    }
                case "SSIDOutOfRangeList":
                case "AdapterDescription":
                case "CurrentNetworkSsid":
                case "SystemGuid":
                case "AdapterMac":
                case "CurrentConnctionStatus":
                case "SSIDWithinRangeList":
                case "CurrentNetworkBssid":
                case "ConnectedLinkRateTX":
                case "ConnectedLinkRateRX":
                case "AdapterName":
                case "CurrentNetwork":
                case "SuggestedNetworkSsid":
                case "SuggestedNetworkBssid":
                    {
                        string errstr = propertyName + @" is read-only";
                        this._Logger?.Error(errstr);
                        throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                    }
                case "ScoreDifferentialThreshold":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        // Convert.ToUInt64 rejects negative numbers with OverflowException.
                        this.ScoreDifferentialThresholdValue = Convert.ToUInt64(propertyValue);
                        break;
                    }
                case "LatchToPrivate":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        this.LatchToPrivateValue = Convert.ToBoolean(propertyValue);
                        break;
                    }
                case "BTDLThresholdKbps":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        this.BTDLThresholdKbpsValue = Convert.ToUInt32(propertyValue);
                        break;
                    }
                case "ScanInterval":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);

                        this.ScanIntervalValue = Convert.ToUInt64(propertyValue);
                        break;
                    }
                case "ScoreDiffPercentage":
                    {
                        // This tuning value is written without the network state check applied to
                        // the others.
                        this.ScoreDiffPercentageValue = Convert.ToInt32(propertyValue);
                        break;
                    }
                case "NonCandidatesList":
                case "HardwareUpgradeList":
                case "CandidatesList":
                    {
                        string errstr = propertyName + @" is read-only";
                        this._Logger?.Error(errstr);
                        throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                    }
                case "Denylist":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        // The deny-list JSON is passed through as text without validation.
                        this.DenylistValue = Convert.ToString(propertyValue);
                        break;
                    }
                case "Allowlist":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        // Unlike SSIDPreferredList, these names are not checked against profiled
                        // networks.
                        this.AllowlistValue = Convert.ToString(propertyValue);
                        break;
                    }
                case "TrafficPriority":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        // Traffic priority is only accepted while Optimize Traffic is on.
                        if (!this.OptimizeTrafficValue)
                        {
                            this._Logger?.Error($@"-->{nameof(ExternalService)}: {nameof(this.SetSettingValue)}: {propertyName} {propertyValue} OptimizeTrafficValue is false");
                            string errstr = @"Cannot change network setting when Network OptimizeTraffic is false";
                            string errlog = errstr + @" [Throwing Exception]";
                            this._Logger?.Error(errlog);
                            // Uses its own fail code, TrafficPriorityOptionIsOff, distinct from
                            // the generic OperationNotSupported.
                            throw new PluginSettingException(FailCode.TrafficPriorityOptionIsOff, errstr);
                        }
                        this.TrafficPriorityValue = Convert.ToString(propertyValue);
                        break;
                    }
                case "CategoryListBWCJson":
                    {
                        string errstr = propertyName + @" is read-only";
                        this._Logger?.Error(errstr);
                        throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                    }
                case "CategoryBWCJson":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        this.CategoryBWCJsonValue = Convert.ToString(propertyValue);
                        break;
                    }
                case "PriorityApplicationBWC":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        this.PriorityApplicationBWCValue = Convert.ToString(propertyValue);
                        break;
                    }
                case "UnsetPriorityApplicationBWC":
                    {
                        this.CheckNetworkStateAndThrow(propertyName);
                        this.UnsetPriorityApplicationBWCValue = Convert.ToString(propertyValue);
                        break;
                    }
                case "TestWifiLink":
                case "OutdatedRouterWiFi":
                case "TelemetryDataSummaryJson":
                case "TelemetryDataSummary":
                    {
                        string errstr = propertyName + @" is read-only";
                        this._Logger?.Error(errstr);
                        throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                    }
                default:
                    {
                        string errstr = @"-->" + nameof(ExternalService) + @":" + nameof(this.SetSettingValue) + @": " + propertyName + @" is not recognized";
                        this._Logger?.Error(errstr);
                        throw new PluginSettingException(FailCode.OperationNotSupported, errstr);
                    }
            }
        }

        /// <summary>
        /// Sends Telemetry performance stats
        /// </summary>
        public void PollSendECNS_Telemetry(bool writeSystem, bool FlushToTorritix = false)
        {
            // Writes yesterday's summary to the telemetry log. Once per day, when the flush flag
            // is set, it also turns yesterday's counters into a telemetry event and a gains entry.
            // ICM mode and a missing telemetry sink return at once, and any exception is logged
            // and ends the call.
            if (Network._ICMMode)
            {
                return;
            }

            try
            {
                // A missing telemetry sink stops the call before anything is logged or recorded.
                if (Network._Telemetry == null)
                {
                    this._Logger.Error($@"{nameof(PollSendECNS_Telemetry)}: Network.{nameof(Network._Telemetry)} == null");
                    return;
                }

                // A non-null holder is passed so GetTelemetryDataSummary copies yesterday's entry
                // into it; searchOlder is left false, so older days never reach the processing
                // below.
                IntelConnectApi.TelemtrySummaryStats cachedtempresultinfo = new IntelConnectApi.TelemtrySummaryStats();
                string summarydata = this.GetTelemetryDataSummary(ref cachedtempresultinfo);
                // The text summary is logged on every call, even when the day was already
                // processed.
                Network.WriteTelemetryLog("\n" + summarydata + "\n", true, true);

                // data_array stays null when no entry for yesterday was found, and nothing more is
                // done.
                if (cachedtempresultinfo.data_array != null)
                {
                    // only process yesterday
                    DateTime yesterday = DateTime.Now.AddDays(-1);
                    string yesterdayFull = yesterday.ToString(@"o");

                    foreach (IntelConnectApi.TelemtrySummaryStatsPerDay perdaytelemetry in cachedtempresultinfo.data_array)
                    {
                        if ((perdaytelemetry.Timestamp.Length >= 10) && (perdaytelemetry.Timestamp.Substring(0, 10) == yesterdayFull.Substring(0, 10)))
                        {
                            // This day was already processed: stop without sending anything again.
                            if (this._LastPerformanceSummaryStatsDate == yesterdayFull.Substring(0, 10))
                            {
                                break;
                            }

                            // The keys are counter descriptions paired with their values as
                            // strings, starting with the raw timestamp.
                            List<KeyValuePair<string, string>> PerformanceSummaryStatsKeyValuePairs = new List<KeyValuePair<string, string>>();
                            PerformanceSummaryStatsKeyValuePairs.Add(new KeyValuePair<string, string>("Timestamp", perdaytelemetry.Timestamp));
                            PerformanceSummaryStatsKeyValuePairs.Add(new KeyValuePair<string, string>("Number of times ExpressConnect prioritized data", perdaytelemetry.NumberOfTimes_TrafficShapedData.ToString()));
                            PerformanceSummaryStatsKeyValuePairs.Add(new KeyValuePair<string, string>("Number of times Bandwidth usage is over 90% with Optimize Network Traffic enabled", perdaytelemetry.NumberOfTimes_PrioritizedData.ToString()));
                            PerformanceSummaryStatsKeyValuePairs.Add(new KeyValuePair<string, string>("Number of times ExpressConnect entered voice mode when other traffic was present", perdaytelemetry.NumberOfTimes_VoiceModeWithData.ToString()));
                            PerformanceSummaryStatsKeyValuePairs.Add(new KeyValuePair<string, string>("Number of times ExpressConnect AP Selection service switched to a better AP", perdaytelemetry.NumberOfTimes_SwitchedToBetterAP.ToString()));
                            PerformanceSummaryStatsKeyValuePairs.Add(new KeyValuePair<string, string>("Number of times ExpressConnect AP Selection service switched to a better Network", perdaytelemetry.NumberOfTimes_SwitchedToBetterNetwork.ToString()));

                            if (FlushToTorritix)
                            {
                                // The event is sent only when the settings allow performance
                                // events, even with the flush flag set.
                                if(Settings.Settings.TelemetrySendPerformanceDataEvents.Value)
                                {
                                    EventTag eventTag = new EventTag("Network-ComplexEvent-TelemetryPerformanceSummary");
                                    // Send's boolean result is only logged; the day is marked
                                    // processed either way.
                                    if (Network._Telemetry.Send(new ComplexEvent(eventTag, PerformanceSummaryStatsKeyValuePairs)))
                                    {
                                        this._Logger?.Info($@"{nameof(PollSendECNS_Telemetry)}: _Telemetry.Send: TelemetryPerformanceSummary succeeded");
                                    }
                                    else
                                    {
                                        this._Logger?.Info($@"{nameof(PollSendECNS_Telemetry)}: _Telemetry.Send: TelemetryPerformanceSummary, returned false! ");
                                    }
                                }
                            }

                            // A gains entry is sent only when the flush flag is set, a gains sink
                            // exists, and conference performance or Optimize Traffic is currently
                            // on.
                            if (FlushToTorritix && (Network._Gains != null))
                            {
                                // RTAudioDetectValue & "Optimize Traffic" Conflict
                                if (this.ConferenceBandwidthPerformanceValue || this.OptimizeTrafficValue)
                                {
                                    try
                                    {
                                        DateTime now = DateTime.Now;
                                        TimeSpan SinceMidnight = new TimeSpan(now.Hour, now.Minute, now.Second);
                                        // One second before today's local midnight, i.e. 23:59:59
                                        // on the day the counters describe. Example: at 08:30:15
                                        // the code subtracts 30615 + 1 seconds and lands on
                                        // 23:59:59 of the previous day, keeping the fraction of a
                                        // second.
                                        DateTime MidNightOfThatDay = now.AddSeconds(-SinceMidnight.TotalSeconds - 1.0);

                                        // Counter values are narrowed to int for the gains entry.
                                        Network._Gains.SendGainsData(new NetworkDailyEntry()
                                        {
                                            VoiceModeCount = (int)perdaytelemetry.NumberOfTimes_VoiceModeWithData,
                                            DataPrioritizationCount = (int)perdaytelemetry.NumberOfTimes_TrafficShapedData,
                                            Timestamp = MidNightOfThatDay
                                        });

                                        this._Logger?.Info($@"{nameof(PollSendECNS_Telemetry)}: Network.{nameof(Network._Gains)}.{nameof(Network._Gains.SendGainsData)} {nameof(NetworkDailyEntry)}" +
                                            $@" [{(int)perdaytelemetry.NumberOfTimes_VoiceModeWithData}, {(int)perdaytelemetry.NumberOfTimes_TrafficShapedData}] sent");

                                        Network.WriteTelemetryLog($@"{nameof(PollSendECNS_Telemetry)}: Network.{nameof(Network._Gains)}.{nameof(Network._Gains.SendGainsData)} {nameof(NetworkDailyEntry)}" +
                                            $@" [{(int)perdaytelemetry.NumberOfTimes_VoiceModeWithData}, {(int)perdaytelemetry.NumberOfTimes_TrafficShapedData}] sent", true, true);

                                    }
                                    catch (Exception ex)
                                    {
                                        this._Logger.Error($@"{nameof(PollSendECNS_Telemetry)}: Network.{nameof(Network._Gains)}.{nameof(Network._Gains.SendGainsData)}" +
                                            $@"({nameof(NetworkDailyEntry)}): EXCEPTION {ex.Message}");
                                    }
                                }
                            }
                            // The day is recorded whether or not anything was sent, so a later
                            // call for the same day stops at the date check above.
                            this._LastPerformanceSummaryStatsDate = yesterdayFull.Substring(0, 10);
                            // save the move to the next day for clock reset detection
                            this._yesterdayStringForTimeJumpDetection = this._LastPerformanceSummaryStatsDate;
                            // Only one entry is processed per call.
                            break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                this._Logger.Error($@"{nameof(PollSendECNS_Telemetry)}: EXCEPTION {ex.Message}");
                return;
            }
        }

        /// <summary>
        /// True when a saved event of type "UpgradeAP" names the SSID that adapter 0 is connected
        /// to. The list lock is held across the GetSettingValue call, which itself runs
        /// StartupOurServices while the feature is on. Any exception is logged and gives false.
        /// </summary>
        internal bool HaveUpgradeAP()
        {
            // UpgradeAP events
            try
            {
                lock (Network._Saved_EC_Hardware_Upgrade_Lock)
                {
                    string currentnetworkssid = this.GetSettingValue<string>("CurrentNetworkSsid");

                    // An empty SSID means not connected. A failed read gives the fallback string
                    // "0", not an empty one, so it passes this test and then matches only an event
                    // whose SSID is "0".
                    if (currentnetworkssid.Length == 0)
                    {
                        this._Logger?.Info($@"{nameof(HaveUpgradeAP)}: CurrentNetworkSsid [" + currentnetworkssid + @"] is empty, returning false");
                        return false;
                    }

                    foreach (SavedIntelConnectEvent phupgrade in Network._Saved_EC_Hardware_Upgrade)
                    {
                        // Only events of type "UpgradeAP" are considered; other saved events are
                        // ignored.
                        if (phupgrade.evtType == @"UpgradeAP")
                        {
                            if (currentnetworkssid == phupgrade.AP_ssid)
                            {
                                this._Logger?.Info($@"{nameof(HaveUpgradeAP)}: found UpgradeAP for [" + phupgrade.AP_ssid + @"], MATCHES current [" + currentnetworkssid + @"], returning true!");
                                return true; // in this case Torritix portal should display an advertisement
                            }
                            else
                            {
                                this._Logger?.Info($@"{nameof(HaveUpgradeAP)}: found UpgradeAP for [" + phupgrade.AP_ssid + @"], MISMATCHES current [" + currentnetworkssid + @"], skip");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._Logger.Error($@"{nameof(HaveUpgradeAP)}: Exception {ex.Message}");
            }
            this._Logger?.Info($@"{nameof(HaveUpgradeAP)}: returning false");
            return false;
        }

        /// <summary>
        /// Returns the trimmed item at index, or an empty string when the index is outside the
        /// array; the exception is logged.
        /// </summary>
        internal string GetCSVStringFromArray(string[] CSVItems, int index)
        {
            string item = "";
            try
            {
                // An out-of-range index throws IndexOutOfRangeException, which is caught below.
                item = CSVItems[index].Trim();
            }
            catch(Exception ex)
            {
                this._Logger?.Error($@"{nameof(GetCSVStringFromArray)}: extracting index {index}: EXCEPTION - {ex.Message}");
            }
            return item;
        }

        /// <summary>
        /// Parses a CSV of at least seven fields in the order adapter MAC, adapter GUID, interface
        /// type, network type, timestamp, secured, has internet. The fields are returned through
        /// the out parameters and used to build a NetworkContext. Fewer fields give empty strings
        /// and a default context.
        /// </summary>
        internal NetworkContext ExtractNetworkContext(string networkid, string csvstring,
            bool IsNew, out string AdapterMac, out string AdapterGuid, out string InterfaceType,
            out string NetworkType, out string Timestamp, out string IsSecured, out string HasInternet)
        {
            // Plain comma split with no quoting, so each field is exactly the text between two
            // commas.
            string[] CSVItems = csvstring.Split(',');
            this._Logger?.Error($@"{nameof(ExtractNetworkContext)}: Got CSV with {CSVItems.Length} items.");
            // Fields beyond the seventh are ignored.
            if (CSVItems.Length >= 7)
            {
                int index = 0;

                // index++ advances one field per call, in the fixed order of the out parameters.
                AdapterMac = GetCSVStringFromArray(CSVItems, index++);
                AdapterGuid = GetCSVStringFromArray(CSVItems, index++);
                InterfaceType = GetCSVStringFromArray(CSVItems, index++);
                NetworkType = GetCSVStringFromArray(CSVItems, index++);
                Timestamp = GetCSVStringFromArray(CSVItems, index++);
                IsSecured = GetCSVStringFromArray(CSVItems, index++);
                HasInternet = GetCSVStringFromArray(CSVItems, index++);

                // Network type text is mapped to the contract enum; only Public and Private carry
                // over.
                ContextualNetworkType ourType1 = MapOurNetworkTypeToTheirs(NetworkType);
                // DateTime.Parse uses the current culture and throws on an unparsable timestamp;
                // nothing here catches it.
                DateTime NetworkTimestamp = DateTime.Parse(Timestamp);

                // Secured only when the field is exactly "true" in lower case; "True" counts as
                // not secured.
                return new NetworkContext(networkid, ourType1, IsNew, (IsSecured == "true"), NetworkTimestamp);
            }

            AdapterMac = "";
            AdapterGuid = "";
            InterfaceType = "";
            NetworkType = "";
            Timestamp = "";
            IsSecured = "";
            HasInternet = "";
            // Fallback context: Public, not new, not secured, with timestamp DateTime.MinValue.
            return new NetworkContext(networkid, ContextualNetworkType.Public, false, false, new DateTime());
        }

        /// <summary>
        /// Sort rank for telemetry event keys: GUID and score keys first, then the new AP's fields,
        /// then the "(old)" fields of the previous AP. Keys not listed rank after all of them.
        /// </summary>
        private static Dictionary<string, int> _TelemetryKeySendOrder = new Dictionary<string, int>()
        {
            {"GUID", 0 },
            {"Network/AP Score", 1 },
            {"Network/AP Score Gain %", 2 },
            {"Adapter", 3 },
            {"SSID", 4 },
            {"BSSID", 5 },
            {"RSSI", 6 },
            {"Band", 7 },
            {"Channel Number", 8 },
            {"Channel Width", 9 },
            {"WiFi Standard", 10 },
            {"Station Count", 11 },
            {"MUMIMO", 12 },
            {"Uplink Rate", 13 },
            {"Downlink Rate", 14 },
            {"Max Data Rate", 15 },
            {"Signal Quality", 16 },
            {"QBSS Load", 17 },
            {"Network/AP Score (old)", 18 },
            {"SSID (old)", 19 },
            {"BSSID (old)", 20 },
            {"RSSI (old)", 21 },
            {"Band (old)", 22 },
            {"Channel Number (old)", 23 },
            {"Channel Width (old)", 24 },
            {"WiFi Standard (old)", 25 },
            {"Station Count (old)", 26 },
            {"MUMIMO (old)", 27 },
            {"Uplink Rate (old)", 28 },
            {"Downlink Rate (old)", 29 },
            {"Max Data Rate (old)", 30 },
            {"Signal Quality (old)", 31 },
            {"QBSS Load (old)", 31 }
        };

        /// <summary>
        /// Unlisted keys get the table's Count, which is higher than any listed rank; e.g. a key
        /// "Foo" ranks 33 and sorts after every listed key.
        /// </summary>
        private int GetTelemetryKeySendOrderForKey(string key)
        {
            string keyname = key;

            if (_TelemetryKeySendOrder.ContainsKey(keyname))
            {
                // Listed keys get their fixed rank.
                return _TelemetryKeySendOrder[keyname];
            }

            // default last
            return _TelemetryKeySendOrder.Count;
        }

        /// <summary>
        /// Sorts in place by rank, lowest first. List.Sort is not stable, so keys with equal rank,
        /// such as two unlisted ones, may change their relative order.
        /// </summary>
        private void SortTelemetryKVPList(ref List<KeyValuePair<string, string>> list)
        {
            // low to high - starting from zero
            list.Sort(delegate (KeyValuePair<string, string> a, KeyValuePair<string, string> b)
                        { return this.GetTelemetryKeySendOrderForKey(a.Key).CompareTo(this.GetTelemetryKeySendOrderForKey(b.Key)); }
                        );
        }

        /// <summary>
        /// Logs a header line with dbgstr, then each pair numbered, e.g. '[1 of 3] KVP: key=SSID,
        /// value=N'.
        /// </summary>
        private void DebugDumpKVPList(List<KeyValuePair<string, string>> kvplist, string dbgstr)
        {
            this._Logger?.Info(@"" + nameof(DebugDumpKVPList) + @": input dbgstr=" + dbgstr);

            int cnt = 1;
            foreach (KeyValuePair<string, string> kvp in kvplist)
            {
                this._Logger?.Info($@"{nameof(DebugDumpKVPList)}:[{cnt++} of {kvplist.Count}] KVP: key={kvp.Key}, value={kvp.Value}");
            }
        }

        /// <summary>
        /// Turns one AP's CSV into labeled key/value pairs, appending tagsuffix to each key: "" for
        /// the new AP, " (old)" for the previous one. Fewer than six fields add nothing. Score,
        /// BSSID, signal quality and channel come first; with 15 or more fields, nine link fields
        /// follow. Max data rate and SSID come last, so their positions shift with the format.
        /// </summary>
        private void ExtractAPInfo_CSV2KVP(string csvstring, string tagsuffix, ref List<KeyValuePair<string, string>> resultKVPList)
        {
            string[] CSVItems = csvstring.Split(',');
            // Short-form example: "Score 80,B,SQ 90,Channel 36,Max datarate 866 mbps,N" gives
            // score 80, BSSID B, signal quality 90, channel 36, max data rate 866 Mbps and SSID N.
            if (CSVItems.Length >= 6)
            {
                int index = 0;

                // Each field has its own default and try block, so one bad field keeps its default
                // without affecting the rest.
                string apScore = "-1";
                try
                {
                    apScore = CSVItems[index++].Trim();
                    // "Score " is six characters, so Substring(6) keeps only the number.
                    if (apScore.StartsWith(@"Score "))
                    {
                        apScore = apScore.Substring(6);
                    }
                }
                catch(Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: Score extracting EXCEPTION - {ex.Message}");
                }
                // Each value is added even when extraction failed, using its default such as -1 or
                // unknown.
                resultKVPList.Add(new KeyValuePair<string, string>("Network/AP Score" + tagsuffix, apScore));

                string bssid = "unknown";
                try
                {
                    bssid = CSVItems[index++].Trim();
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: Bssid extracting EXCEPTION - {ex.Message}");
                }
                resultKVPList.Add(new KeyValuePair<string, string>("BSSID" + tagsuffix, bssid));

                string signalQuality = "-1";
                try
                {
                    signalQuality = CSVItems[index++].Trim();
                    // The "SQ " prefix is three characters, so Substring(3) keeps the number.
                    if (signalQuality.StartsWith(@"SQ "))
                    {
                        signalQuality = signalQuality.Substring(3);
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: Score extracting EXCEPTION - {ex.Message}");
                }
                resultKVPList.Add(new KeyValuePair<string, string>("Signal Quality" + tagsuffix, signalQuality));

                string channelNumber = "-1";
                try
                {
                    channelNumber = CSVItems[index++].Trim();
                    // "Channel " is eight characters.
                    if (channelNumber.StartsWith(@"Channel "))
                    {
                        channelNumber = channelNumber.Substring(8);
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: Channel extracting EXCEPTION - {ex.Message}");
                }
                resultKVPList.Add(new KeyValuePair<string, string>("Channel Number" + tagsuffix, channelNumber));

                // Long form: from 15 fields on, uplink, downlink, band, RSSI, MU-MIMO, channel
                // width, standard, QBSS load and station count sit between channel and max data
                // rate.
                if (CSVItems.Length >= 15)
                {
                    string uplinkRate = "-1";
                    try
                    {
                        // Example: "Link rate Tx 866000 kbps" becomes "866000 Kbps"; " Kbps" is
                        // appended even when the field had no suffix.
                        uplinkRate = CSVItems[index++].Trim();
                        if (uplinkRate.StartsWith(@"Link rate Tx "))
                        {
                            uplinkRate = uplinkRate.Substring(13);
                        }
                        // The " kbps" suffix is five characters including the space.
                        if (uplinkRate.EndsWith(@" kbps"))
                        {
                            uplinkRate = uplinkRate.Substring(0, uplinkRate.Length - 5);
                        }
                        uplinkRate += @" Kbps";
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: LinkRateTx extracting EXCEPTION - {ex.Message}");
                    }
                    resultKVPList.Add(new KeyValuePair<string, string>("Uplink Rate" + tagsuffix, uplinkRate));

                    string downlinkRate = "-1";
                    try
                    {
                        downlinkRate = CSVItems[index++].Trim();
                        if (downlinkRate.StartsWith(@"Link rate Rx "))
                        {
                            downlinkRate = downlinkRate.Substring(13);
                        }
                        if (downlinkRate.EndsWith(@" kbps"))
                        {
                            downlinkRate = downlinkRate.Substring(0, downlinkRate.Length - 5);
                        }
                        downlinkRate += @" Kbps";
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: LinkRateRx extracting EXCEPTION - {ex.Message}");
                    }
                    resultKVPList.Add(new KeyValuePair<string, string>("Downlink Rate" + tagsuffix, downlinkRate));

                    string band = "unknown";
                    try
                    {
                        band = CSVItems[index++].Trim();
                        if (band.StartsWith(@"Band "))
                        {
                            band = band.Substring(5);
                        }
                        // A band reported as "2 Ghz" is shown as "2.4 Ghz"; other bands pass
                        // through unchanged.
                        if (band == @"2 Ghz")
                        {
                            band = @"2.4 Ghz";
                        }
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: Band extracting EXCEPTION - {ex.Message}");
                    }
                    resultKVPList.Add(new KeyValuePair<string, string>("Band" + tagsuffix, band));

                    string signal = "unknown";
                    try
                    {
                        signal = CSVItems[index++].Trim(); // Rssi
                        // Example: "Rssi -55" becomes "-55".
                        if (signal.StartsWith(@"Rssi "))
                        {
                            signal = signal.Substring(5);
                        }
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: Rssi extracting EXCEPTION - {ex.Message}");
                    }
                    resultKVPList.Add(new KeyValuePair<string, string>("RSSI" + tagsuffix, signal));

                    string muMimo = "unknown";
                    try
                    {
                        muMimo = CSVItems[index++].Trim();
                        if (muMimo.StartsWith(@"MUMIMO "))
                        {
                            muMimo = muMimo.Substring(7);
                        }
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: MUMIMO extracting EXCEPTION - {ex.Message}");
                    }
                    resultKVPList.Add(new KeyValuePair<string, string>("MUMIMO" + tagsuffix, muMimo));

                    string chanwidth = "unknown";
                    try
                    {
                        chanwidth = CSVItems[index++].Trim();
                        // "ChannelWidth " is thirteen characters.
                        if (chanwidth.StartsWith(@"ChannelWidth "))
                        {
                            chanwidth = chanwidth.Substring(13);
                        }
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: ChannelWidth extracting EXCEPTION - {ex.Message}");
                    }
                    resultKVPList.Add(new KeyValuePair<string, string>("Channel Width" + tagsuffix, chanwidth));

                    string wifiStandard = "unknown";
                    try
                    {
                        wifiStandard = CSVItems[index++].Trim();
                        if (wifiStandard.StartsWith(@"Standard "))
                        {
                            // "Standard " is nine characters.
                            wifiStandard = wifiStandard.Substring(9);
                        }
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: Standard extracting EXCEPTION - {ex.Message}");
                    }
                    resultKVPList.Add(new KeyValuePair<string, string>("WiFi Standard" + tagsuffix, wifiStandard));

                    string qbssLoad = "unknown";
                    try
                    {
                        qbssLoad = CSVItems[index++].Trim();
                        if (qbssLoad.StartsWith(@"QLoad "))
                        {
                            // "QLoad " is six characters.
                            qbssLoad = qbssLoad.Substring(6);
                        }
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: QLoad extracting EXCEPTION - {ex.Message}");
                    }

                    resultKVPList.Add(new KeyValuePair<string, string>("QBSS Load" + tagsuffix, qbssLoad));

                    string stationCount = "unknown";
                    try
                    {
                        stationCount = CSVItems[index++].Trim();
                        if (stationCount.StartsWith(@"StationCount "))
                        {
                            // "StationCount " is thirteen characters.
                            stationCount = stationCount.Substring(13);
                        }
                    }
                    catch (Exception ex)
                    {
                        this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: StationCount extracting EXCEPTION - {ex.Message}");
                    }
                    resultKVPList.Add(new KeyValuePair<string, string>("Station Count" + tagsuffix, stationCount));
                }

                string maxrate = "-1";
                try
                {
                    maxrate = CSVItems[index++].Trim();
                    // "Max datarate " is thirteen characters.
                    if (maxrate.StartsWith(@"Max datarate "))
                    {
                        maxrate = maxrate.Substring(13);
                    }
                    // Example: "Max datarate 866 mbps" becomes "866 Mbps"; the suffix is
                    // normalized the same way as the link rates.
                    if (maxrate.EndsWith(@" mbps"))
                    {
                        maxrate = maxrate.Substring(0, maxrate.Length - 5);
                    }
                    maxrate += @" Mbps";
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: MaxDatarate extracting EXCEPTION - {ex.Message}");
                }
                resultKVPList.Add(new KeyValuePair<string, string>("Max Data Rate" + tagsuffix, maxrate));

                string ssid = "unknown";
                try
                {
                    // SSID is the last field read: index 5 in the short form, 14 in the long form.
                    ssid = CSVItems[index++].Trim(); // SSID
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(ExtractAPInfo_CSV2KVP)}: Ssid extracting EXCEPTION - {ex.Message}");
                }
                resultKVPList.Add(new KeyValuePair<string, string>("SSID" + tagsuffix, ssid));
            }
        }

        /// <summary>
        /// Sends a Connected event with the adapter description and the new AP's fields, ordered by
        /// the telemetry key rank, and logs whether Send succeeded. Returns early when there is no
        /// telemetry sink.
        /// </summary>
        public void SendTelemetryConnectionStatus_Connected(string NewAPCSV, string AdapterDesc)
        {
            if (Network._Telemetry == null)
            {
                this._Logger.Error($@"{nameof(SendTelemetryConnectionStatus_Connected)}: Network.{nameof(Network._Telemetry)} == null");
                return;
            }

            List<KeyValuePair<string, string>> ConnectedKeys = new List<KeyValuePair<string, string>>();

            // The adapter description is added before the AP fields; sorting later places it at
            // rank 3 anyway.
            ConnectedKeys.Add(new KeyValuePair<string, string>("Adapter", AdapterDesc));

            // An empty suffix labels these as the current AP's fields.
            this.ExtractAPInfo_CSV2KVP(NewAPCSV, @"", ref ConnectedKeys);

            // Sorted into the fixed telemetry order before sending.
            this.SortTelemetryKVPList(ref ConnectedKeys);

            string tag = @"Network-ComplexEvent-Connected";

            EventTag eventTag = new EventTag(tag);
            // Send's result is only logged.
            if (Network._Telemetry.Send(new ComplexEvent(eventTag, ConnectedKeys)))
            {
                this._Logger?.Info($@"{nameof(SendTelemetryConnectionStatus_Connected)}: _Telemetry.Send: " + tag + @" succeeded");
            }
            else
            {
                this._Logger?.Error($@"{nameof(SendTelemetryConnectionStatus_Connected)}: _Telemetry.Send: " + tag + @" failed");
            }
        }


        /// <summary>
        /// Sends a Disconnected event carrying only the adapter description, and logs whether Send
        /// succeeded.
        /// </summary>
        public void SendTelemetryConnectionStatus_Disconnected(string AdapterDesc)
        {
            List<KeyValuePair<string, string>> ConnectedKeys = new List<KeyValuePair<string, string>>();

            ConnectedKeys.Add(new KeyValuePair<string, string>("Adapter", AdapterDesc));

            string tag = @"Network-ComplexEvent-Disconnected";

            EventTag eventTag = new EventTag(tag);
            if (Network._Telemetry.Send(new ComplexEvent(eventTag, ConnectedKeys)))
            {
                this._Logger?.Info($@"{nameof(SendTelemetryConnectionStatus_Disconnected)}: _Telemetry.Send: " + tag + @" succeeded");
            }
            else
            {
                this._Logger?.Error($@"{nameof(SendTelemetryConnectionStatus_Disconnected)}: _Telemetry.Send: " + tag + @" failed");
            }
        }

        /// <summary>
        /// Auto-switch events use the shared switch-or-suggest path with a fixed tag, which also
        /// tells the gain computation that this was a switch.
        /// </summary>
        public void SendTelemetryAutoswitch(string NewAPCSV, string oldAPCSV, string AdapterDesc)
        {
            this.SendTelemetryComplexSwitchOrSuggest(@"Network-ComplexEvent-Autoswitch", NewAPCSV, oldAPCSV, AdapterDesc);
        }

        /// <summary>
        /// Builds one event from the new AP's fields, the old AP's fields suffixed " (old)" and a
        /// score gain. It sends the event if auto-switch events are enabled and records the outcome
        /// in the telemetry log.
        /// </summary>
        public void SendTelemetryComplexSwitchOrSuggest(string tagstring, string NewAPCSV, string oldAPCSV, string AdapterDesc)
        {
            List<KeyValuePair<string, string>> AutoSwitchKeys = new List<KeyValuePair<string, string>>();

            AutoSwitchKeys.Add(new KeyValuePair<string, string>("Adapter", AdapterDesc));

            this.ExtractAPInfo_CSV2KVP(NewAPCSV, @"", ref AutoSwitchKeys);
            this.ExtractAPInfo_CSV2KVP(oldAPCSV, @" (old)", ref AutoSwitchKeys);

            bool validGain = false;
            bool NAGain = false;
            int percentGain = 0;
            try
            {
                // The raw CSV fields are passed to the gain computation separately from the parsed
                // pairs.
                string[] CSVItemsNew = NewAPCSV.Split(',');
                string[] CSVItemsOld = oldAPCSV.Split(',');

                // The first argument is true only for the auto-switch tag. On a valid result, the
                // gain is added as a whole-number percent.
                validGain = Network.ComputeAPSwitchPercentGainAndSave((tagstring == @"Network-ComplexEvent-Autoswitch"), CSVItemsNew, CSVItemsOld, ref NAGain, ref percentGain);
                if (validGain)
                {
                    AutoSwitchKeys.Add(new KeyValuePair<string, string>("Network/AP Score Gain %", percentGain.ToString()));
                }
            }
            catch (Exception ex)
            {
                this._Logger?.Error($@"{nameof(SendTelemetryComplexSwitchOrSuggest)}: Score Gain computation - Exception {ex.Message}");
            }
            // Without a valid gain the key still appears, as "na" when the computation flagged it
            // not applicable and "unknown" otherwise, so every event carries a gain key.
            if (!validGain)
            {
                if (NAGain)
                {
                    // -1 marks the na case for the log lines below.
                    AutoSwitchKeys.Add(new KeyValuePair<string, string>("Network/AP Score Gain %", @"na"));
                    percentGain = -1;
                }
                else
                {
                    AutoSwitchKeys.Add(new KeyValuePair<string, string>("Network/AP Score Gain %", @"unknown"));
                }
            }

            // The gain computation above runs even when this setting disables sending.
            if (Settings.Settings.TelemetrySendAutoSwitchEvents.Value)
            {
                this.SortTelemetryKVPList(ref AutoSwitchKeys);

                EventTag eventTag = new EventTag(tagstring);
                if (Network._Telemetry.Send(new ComplexEvent(eventTag, AutoSwitchKeys)))
                {
                    this._Logger?.Info($@"{nameof(SendTelemetryComplexSwitchOrSuggest)}: _Telemetry.Send: " + tagstring + @" succeeded");
                    // A negative gain, set for the na case, is logged as PercentGain=na.
                    if (percentGain >= 0)
                    {
                        Network.WriteTelemetryLog(tagstring + @":SUCCESS:" + @"New[" + NewAPCSV + @"], Old[" + oldAPCSV + @"], PercentGain=" + percentGain.ToString(), true, true);
                    }
                    else
                    {
                        Network.WriteTelemetryLog(tagstring + @":SUCCESS:" + @"New[" + NewAPCSV + @"], Old[" + oldAPCSV + @"], PercentGain=na", true, true);
                    }
                }
                else
                {
                    this._Logger?.Error($@"{nameof(SendTelemetryComplexSwitchOrSuggest)}: _Telemetry.Send: " + tagstring + @" failed");
                    if (percentGain >= 0)
                    {
                        Network.WriteTelemetryLog(tagstring + @":FAILED:" + @"New[" + NewAPCSV + @"], Old[" + oldAPCSV + @"], PercentGain=" + percentGain.ToString(), true, true);
                    }
                    else
                    {
                        Network.WriteTelemetryLog(tagstring + @":FAILED:" + @"New[" + NewAPCSV + @"], Old[" + oldAPCSV + @"], PercentGain=na", true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Maps each connected network context from the service object to the contract type.
        /// Returns null rather than an empty list when there are none, in ICM mode, or when the
        /// first entry fails. A failure later in the loop returns the entries mapped so far.
        /// </summary>
        public IReadOnlyList<NetworkContext> GetConnectedNetworks()
        {
            System.Collections.Generic.List<NetworkContext> networkContexts = new System.Collections.Generic.List<NetworkContext>();

            if (!Network._ICMMode)
            {
                try
                {
                    foreach (IntelConnectApi.NetworkContext context in Network._IntelConnect.ConnectedNetworkContext)
                    {
                        networkContexts.Add(MapNetworkContext(context));
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(GetConnectedNetworks)} - exception: " + ex.Message);
                }
            }

            // Callers must handle null for the empty case.
            if (networkContexts.Count <= 0)
            {
                return null;
            }
            return networkContexts;
        }

        /// <summary>
        /// Same mapping over the connection history, sorted by last connection time, newest first;
        /// null when empty or in ICM mode.
        /// </summary>
        public IReadOnlyList<NetworkContext> GetNetworkContextHistory()
        {
            System.Collections.Generic.List<NetworkContext> networkContexts = new System.Collections.Generic.List<NetworkContext>();

            if (!Network._ICMMode)
            {
                try
                {
                    foreach (IntelConnectApi.NetworkContext context in Network._IntelConnect.ConnectionHistory)
                    {
                        networkContexts.Add(MapNetworkContext(context));
                    }
                }
                catch (Exception ex)
                {
                    this._Logger?.Error($@"{nameof(GetNetworkContextHistory)} - exception: " + ex.Message);
                }
            }

            if (networkContexts.Count <= 0)
            {
                return null;
            }
            // OrderByDescending on TimeOfLastConnection puts the newest first and returns a new
            // list.
            return networkContexts.OrderByDescending(p => p.TimeOfLastConnection).ToList();
        }

        /// <summary>
        /// Clears the history on the service object; does nothing in ICM mode.
        /// </summary>
        public void ClearNetworkContextHistory()
        {
            if (!Network._ICMMode)
            {
                Network._IntelConnect.ClearNetworkContextHistory();
            }
        }

        /// <summary>
        /// ICM mode reports success without removing anything; otherwise the service's own result
        /// is returned.
        /// </summary>
        public bool RemoveNetworkContext(string NetworkID)
        {
            if (Network._ICMMode)
            {
                return true;
            }
            return Network._IntelConnect.RemoveNetworkContext(NetworkID);
        }

        /// <summary>
        /// Parses the type text into the local enum and maps Public and Private to the contract's
        /// values; any other parsed value becomes Undefined. This TryParse overload is
        /// case-sensitive and also accepts numeric text.
        /// </summary>
        internal static ContextualNetworkType MapOurNetworkTypeToTheirs(string NetworkType)
        {
            NetworkContextualPrivacy.ContextualNetworkType ourType;

            // The return value of TryParse is ignored; ourType holds whatever the parse left.
            System.Enum.TryParse(NetworkType, out ourType);

            // Undefined unless one of the two cases below matches.
            ContextualNetworkType theirType = ContextualNetworkType.Undefined;

            switch (ourType)
            {
                case NetworkContextualPrivacy.ContextualNetworkType.Public:
                    {
                        theirType = ContextualNetworkType.Public;
                        break;
                    }

                case NetworkContextualPrivacy.ContextualNetworkType.Private:
                    {
                        theirType = ContextualNetworkType.Private;
                        break;
                    }
            }

            return theirType;
        }

        /// <summary>
        /// Converts one service record. DateTime.Parse and Convert.ToBoolean throw on text they
        /// cannot read, and the exception goes to the caller's try block.
        /// </summary>
        internal static NetworkContext MapNetworkContext(IntelConnectApi.NetworkContext networkContext)
        {
            // Parsed with the current culture.
            System.DateTime NetworkTimestamp = System.DateTime.Parse(networkContext.TimeOfLastConnection);

            ContextualNetworkType theirType = MapOurNetworkTypeToTheirs(networkContext.NetworkType);

            // IsNew and IsSecured are converted from their stored form with Convert.ToBoolean.
            return new NetworkContext(networkContext.NetworkID, theirType, System.Convert.ToBoolean(networkContext.IsNew), System.Convert.ToBoolean(networkContext.IsSecured), NetworkTimestamp);
        }
    }
}

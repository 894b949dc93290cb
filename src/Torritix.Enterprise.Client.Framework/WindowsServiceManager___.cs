/*
 * Wraps an IWindowsServiceManager created for one service identity and controls that service:
 * status, install checks, enable and disable, start and stop, and start mode. Most members pass
 * the controller's ServiceName to the inner manager, while Status, IsInstalled, Start and Stop use
 * ServiceController directly. Every member logs its failures. Status, Start, Stop and GetStartMode
 * then rethrow; the others report false, or a completed false task for the async calls.
 */
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Helper;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework
{
    public class WindowsServiceManager___
    {
        private readonly ILog _Logger = LogManager.GetLogger(typeof(WindowsServiceManager___));

        private readonly IWindowsServiceManager _DcfServiceManager;

        /// <summary>
        /// Fetched from the inner manager on every access rather than stored here.
        /// </summary>
        private ServiceController Service
        {
            get { return _DcfServiceManager.Service; }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                // Any failure while reading the controller's status is logged and rethrown to the
                // caller.
                try
                {
                    return Service.Status;
                }
                catch (Exception ex)
                {
                    _Logger.Error("WindowsServiceManager___ - Error occurred while trying to get the current status of service.", ex);
                    throw;
                }
            }
        }

        public bool IsInstalled
        {
            get
            {
                try
                {
                    // Lists all installed services and matches the name exactly and
                    // case-sensitively; an error while listing is logged and reported as false,
                    // the same as not installed.
                    ServiceController[] scServices = ServiceController.GetServices();

                    ServiceController item =  scServices.FirstOrDefault(s => s.ServiceName == Service.ServiceName);

                    return item != null;
                }
                catch (Exception ex)
                {
                    _Logger.Error("IsInstalled: Failed to check if service is installed: " + Service.ServiceName, ex);
                }
                return false;
            }
        }
        /// <summary>
        /// The identity goes straight to the inner WindowsServiceManager, which supplies the
        /// ServiceController used throughout.
        /// </summary>
        public WindowsServiceManager___(string serviceIdentity)
        {
            _DcfServiceManager = new WindowsServiceManager(serviceIdentity);
        }

        /// <summary>
        /// Any exception from the inner check is logged and reported as false, so false covers both
        /// a missing service and a failed check.
        /// </summary>
        public bool Exists()
        {
            try
            {
                return _DcfServiceManager.Exists(Service.ServiceName);
            }
            catch (Exception ex)
            {
                _Logger.Error("WindowsServiceManager___ - Error occurred while validating IsServiceAvailable().", ex);
                return false;
            }
        }

        public bool Enable()
        {
            try
            {
                return _DcfServiceManager.EnableService(Service.ServiceName);
            }
            catch (Exception ex)
            {
                _Logger.Error("WindowsServiceManager___ - Error occurred while enabling the service.", ex);
                return false;
            }
        }

        public bool Disable()
        {
            try
            {
                return _DcfServiceManager.DisableService(Service.ServiceName);
            }
            catch (Exception ex)
            {
                _Logger.Error("WindowsServiceManager___ - Error occurred while disabling the service.", ex);
                return false;
            }
        }

        public bool Start(int maxSecondsToWait)
        {
            try
            {
                // maxSecondsToWait becomes the WaitForStatus timeout, e.g. 30 gives 00:00:30. If
                // Running is not reached in time, WaitForStatus throws, and the error is logged
                // and rethrown, so a true result means the service reached Running.
                TimeSpan waitTime = TimeSpan.FromSeconds(maxSecondsToWait);

                // The controller returned by Service is disposed at the end of this block.
                using (var serv = Service)
                {
                    serv.Start();
                    serv.WaitForStatus(ServiceControllerStatus.Running, waitTime);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("WindowsServiceManager___: Failed to start service: " + Service.ServiceName, ex);
                throw;
            }
        }

        /// <summary>
        /// The catch covers only errors raised before the inner task is returned, such as reading
        /// Service; an error inside the returned task reaches whoever awaits it instead of becoming
        /// false.
        /// </summary>
        public Task<bool> StartAsync(int maxSecondsToWait = 5)
        {
            try
            {
                return _DcfServiceManager.StartServiceAsync(Service.ServiceName, maxSecondsToWait);
            }
            catch (Exception ex)
            {
                _Logger.Error("WindowsServiceManager___ - Error occurred while starting the service.", ex);
                return Task.FromResult(false);
            }
        }

        public bool Stop(int maxSecondsToWait)
        {
            try
            {
                // Same contract as Start: true only once Stopped is reached within the timeout;
                // otherwise the exception is logged and rethrown.
                TimeSpan waitTime = TimeSpan.FromSeconds(maxSecondsToWait);

                using (var serv = Service)
                {
                    serv.Stop();
                    serv.WaitForStatus(ServiceControllerStatus.Stopped, waitTime);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("WindowsServiceManager___: Failed to stop service: " + Service.ServiceName, ex);
                throw;
            }
        }

        public Task<bool> StopAsync(int maxSecondsToWait = 10)
        {
            try
            {
                return _DcfServiceManager.StopServiceAsync(Service.ServiceName, maxSecondsToWait);
            }
            catch (Exception ex)
            {
                _Logger.Error("WindowsServiceManager___ - Error occurred while stopping the service.", ex);
                return Task.FromResult(false);
            }
        }

        public bool IsDisabled()
        {
            try
            {
                return _DcfServiceManager.IsServiceDisabled(Service.ServiceName);
            }
            catch (Exception ex)
            {
                _Logger.Error("WindowsServiceManager___ - Error occurred while validating if the service is disabled.", ex);
                return false;
            }
        }

        public bool IsRunning()
        {
            try
            {
                return _DcfServiceManager.IsServiceRunning(Service.ServiceName);
            }
            catch (Exception ex)
            {
                _Logger.Error("WindowsServiceManager___: Failed to check if service is running: " + Service.ServiceName, ex);
            }
            return false;            
        }
        
        /// <summary>
        /// Unlike IsDisabled and IsRunning, a failure here is rethrown after logging rather than
        /// reported as a value.
        /// </summary>
        public ServiceStartMode GetStartMode()
        {
            try
            {
                return _DcfServiceManager.GetServiceStartMode(Service.ServiceName);
            }
            catch (Exception ex)
            {
                _Logger.Error("WindowsServiceManager___ - Error occurred while trying to get the service start type.", ex);
                throw;
            }
        }

        /// <summary>
        /// With no argument the start mode is set to Automatic; errors are logged and reported as
        /// false.
        /// </summary>
        public bool SetStartMode(ServiceStartMode serviceStartMode = ServiceStartMode.Automatic)
        {
            try
            {
                return _DcfServiceManager.SetServiceStartMode(Service.ServiceName, serviceStartMode);
            }
            catch (Exception ex)
            {
                _Logger.Error("WindowsServiceManager___ - Error occurred while trying to set the service start type.", ex);
                return false;
            }
        }
    }

}

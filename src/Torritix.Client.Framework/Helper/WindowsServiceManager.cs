using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Torritix.Client.Framework.Helper
{
    /// <summary>
    /// Controls Windows services through the service control manager.
    /// </summary>
    public interface IWindowsServiceManager
    {
        /// <summary>A controller of the service this manager was made for.</summary>
        ServiceController Service { get; }

        bool Exists(string serviceName);

        bool EnableService(string serviceName);

        bool DisableService(string serviceName);

        Task<bool> StartServiceAsync(string serviceName, int maxSecondsToWait);

        Task<bool> StopServiceAsync(string serviceName, int maxSecondsToWait);

        bool IsServiceDisabled(string serviceName);

        bool IsServiceRunning(string serviceName);

        ServiceStartMode GetServiceStartMode(string serviceName);

        bool SetServiceStartMode(string serviceName, ServiceStartMode startMode);
    }

    /// <summary>
    /// Enabling a service sets it to start automatically; disabling it sets it to disabled.
    /// </summary>
    public sealed class WindowsServiceManager : IWindowsServiceManager
    {
        private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
        private const uint SC_MANAGER_CONNECT = 0x0001;
        private const uint SERVICE_CHANGE_CONFIG = 0x0002;

        private readonly string _ServiceName;

        public WindowsServiceManager(string serviceName)
        {
            _ServiceName = serviceName;
        }

        public ServiceController Service => new ServiceController(_ServiceName);

        public bool Exists(string serviceName) => ServiceController.GetServices().Any(service => service.ServiceName == serviceName);

        public bool EnableService(string serviceName) => SetServiceStartMode(serviceName, ServiceStartMode.Automatic);

        public bool DisableService(string serviceName) => SetServiceStartMode(serviceName, ServiceStartMode.Disabled);

        public Task<bool> StartServiceAsync(string serviceName, int maxSecondsToWait) => Task.Run(() => Change(serviceName, service => service.Start(), ServiceControllerStatus.Running, maxSecondsToWait));

        public Task<bool> StopServiceAsync(string serviceName, int maxSecondsToWait) => Task.Run(() => Change(serviceName, service => service.Stop(), ServiceControllerStatus.Stopped, maxSecondsToWait));

        public bool IsServiceDisabled(string serviceName) => GetServiceStartMode(serviceName) == ServiceStartMode.Disabled;

        public bool IsServiceRunning(string serviceName)
        {
            using (var service = new ServiceController(serviceName))
            {
                return service.Status == ServiceControllerStatus.Running;
            }
        }

        public ServiceStartMode GetServiceStartMode(string serviceName)
        {
            using (var service = new ServiceController(serviceName))
            {
                return service.StartType;
            }
        }

        public bool SetServiceStartMode(string serviceName, ServiceStartMode startMode)
        {
            IntPtr manager = OpenSCManager(null, null, SC_MANAGER_CONNECT);
            if (manager == IntPtr.Zero)
            {
                throw new Win32Exception();
            }

            try
            {
                IntPtr service = OpenService(manager, serviceName, SERVICE_CHANGE_CONFIG);
                if (service == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }

                try
                {
                    return ChangeServiceConfig(service, SERVICE_NO_CHANGE, (uint)startMode, SERVICE_NO_CHANGE, null, null, IntPtr.Zero, null, null, null, null);
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(manager);
            }
        }

        /// <summary>False when the service does not reach the status in time.</summary>
        private static bool Change(string serviceName, Action<ServiceController> action, ServiceControllerStatus status, int maxSecondsToWait)
        {
            using (var service = new ServiceController(serviceName))
            {
                if (service.Status != status)
                {
                    action(service);
                }

                try
                {
                    service.WaitForStatus(status, TimeSpan.FromSeconds(maxSecondsToWait));
                    return true;
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    return false;
                }
            }
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenService(IntPtr manager, string serviceName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ChangeServiceConfig(IntPtr service, uint serviceType, uint startType, uint errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password, string displayName);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr handle);
    }
}

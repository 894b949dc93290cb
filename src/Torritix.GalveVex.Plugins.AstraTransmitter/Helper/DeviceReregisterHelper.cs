/*
 * Re-registers the device through the device manager plugin, which is resolved and cached as in
 * AuthHelper, at most once per 24 hours as judged by the time the caller passes in. It returns
 * true only when the re-registration call finished, so the caller knows to persist the new time. A
 * missing plugin, a throttled call and an exception all return false.
 */
using System;
using System.Threading.Tasks;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.DeviceManager.Interfaces;

namespace Torritix.GalveVex.Plugins.Helper
{
	internal static class DeviceReregisterHelper
	{
		private static readonly object _dmLock = new();
		private static IEnhancedDeviceManagerSimple? _instanceEnhancedDeviceManager;
		private static IEnhancedDeviceManagerSimple? EnhancedDeviceManager
		{
			get
			{
				if (null != _instanceEnhancedDeviceManager)
				{
					return _instanceEnhancedDeviceManager;
				}

				lock (_dmLock)
				{
					if (null != _instanceEnhancedDeviceManager)
					{
						return _instanceEnhancedDeviceManager;
					}

					_instanceEnhancedDeviceManager = ((IPluginManagerExposer)Torritix.Client.Framework.Agent.AgentInstance.Current).PluginManager.FindPluginByType<IEnhancedDeviceManagerSimple>(PluginResolution.Started);
					return _instanceEnhancedDeviceManager;
				}
			}
		}

		public static async Task<bool> ReregisterAsync(DateTime deviceReregisteredTime)
		{
			try
			{
				if (null == EnhancedDeviceManager)
				{
					SDKLogger.Error($"DeviceRegistration error: Unable to find plugin");
					return false;
				}

				// Example: stored 08:00 yesterday UTC and now 09:00 today gives 25 hours, so it
				// re-registers; at 07:00 today it is 23 hours and is skipped. A stored time
				// exactly at midnight, which includes DateTime.MinValue, passes regardless of age.
				if (DateTime.UtcNow - deviceReregisteredTime > TimeSpan.FromHours(24) || TimeSpan.Zero == deviceReregisteredTime.TimeOfDay)
				{
					SDKLogger.Info($"DeviceRegistration: Transmitter performing device re-registration");
					await EnhancedDeviceManager.Reregister(ServerConfigHelper.GetDMFServerURL());
					return true;
				}
			}
			catch (Exception)
			{
				// The exception is logged without details and reported as false, so the caller
				// keeps the previous timestamp.
				SDKLogger.Error($"DeviceRegistration error: Exception occured while re-registration");
			}

			return false;
		}
	}
}

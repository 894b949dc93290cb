/*
 * Gets a device token for outgoing messages from the started device manager plugin. The plugin is
 * resolved lazily with double-checked locking and cached in a static field. When no plugin is
 * found, the lookup is repeated on the next call and an empty token is returned.
 */
using System.Threading.Tasks;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.DeviceManager.Interfaces;

namespace Torritix.GalveVex.Plugins.Helper
{
	internal static class AuthHelper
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

				// The second check under the lock stops concurrent first callers from each
				// resolving the plugin. A null result is not cached.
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

		public static async Task<string> GetTokenAsync()
		{
			if (null == EnhancedDeviceManager)
			{
				SDKLogger.Error($"DeviceRegistration error: Unable to find plugin");
				return string.Empty;
			}
			// The token is requested for the device-management server URL, not for the Astra
			// upload URL.
			return await EnhancedDeviceManager.GetJwt(ServerConfigHelper.GetDMFServerURL());
		}
	}
}

/*
 * Supplies the two server URLs from the loaded server-config plugin's GetServerUri tuple: the
 * first item is the Astra upload URL and the second the device-management URL. When no plugin is
 * found, fixed fallback URLs are returned. The plugin is looked up once with double-checked
 * locking and cached, and a failed lookup is repeated on every call.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Common.PluginInterfaces.Transmission.Interfaces;
using Microsoft.Win32;

namespace Torritix.GalveVex.Plugins.Helper
{
	internal static class ServerConfigHelper
	{
		private static readonly object _dmLock = new();
		private static IAstraServerConfig? _astraServerConfig;

		public static string GetDMFServerURL()
		{
			if (null != AstraServerConfig)
			{
				return (AstraServerConfig.GetServerUri()).Item2.ToString();
			}

			return "https://device-services.example";
		}

		public static string GetAstraServerURL()
		{
			if (null != AstraServerConfig)
			{
				return (AstraServerConfig.GetServerUri()).Item1.ToString();
			}

			return "https://telemetry-api.example/";
		}

		private static IAstraServerConfig? AstraServerConfig
		{
			get
			{
				if (null != _astraServerConfig)
				{
					return _astraServerConfig;
				}

				lock (_dmLock)
				{
					if (null != _astraServerConfig)
					{
						return _astraServerConfig;
					}

					// Unlike the device manager lookups, this one accepts a plugin that is only
					// loaded, not yet started.
					_astraServerConfig = ((IPluginManagerExposer)Torritix.Client.Framework.Agent.AgentInstance.Current).PluginManager.FindPluginByType<IAstraServerConfig>(PluginResolution.Loaded);
					return _astraServerConfig;
				}
			}
		}
	}
}

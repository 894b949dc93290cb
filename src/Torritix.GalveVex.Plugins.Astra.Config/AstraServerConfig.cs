using System;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Common.Attributes;
using Torritix.GalveVex.Common.PluginInterfaces.Transmission.Interfaces;
using Torritix.GalveVex.Common.Utilities.BaseClasses;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;

namespace Torritix.GalveVex.Plugins.Astra.Config
{
	/// <summary>
	/// The servers the Astra transmitter talks to, read on each call from the values AstraServerURL
	/// (the telemetry server, ending in '/') and DeviceServicesURL of the transmission's
	/// configuration key; the product's servers when a value is not set.
	/// </summary>
	[DtpPlugin("{9e3a6d14-2c7b-4f85-b0d9-6a1e4c8f2b73}", "Astra Server Configuration", "Names the servers of the Astra transmitter")]
	public sealed class AstraServerConfig : BaseDtpPlugin, IAstraServerConfig
	{
		private const string LogId = "AstraCfg";
		private const string ConfigurationKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\DTP.Transmission\Configuration";
		private const string DefaultServerUrl = "https://telemetry-api.example/";
		private const string DefaultDeviceServicesUrl = "https://device-services.example";

		private readonly IConfigurationManager _configurationManager = new ConfigurationManager();

		public AstraServerConfig(IAgent agent) : base(LogId)
		{
		}

		public (Uri, Uri) GetServerUri() =>
			(new Uri(Read("AstraServerURL", DefaultServerUrl)), new Uri(Read("DeviceServicesURL", DefaultDeviceServicesUrl)));

		protected override void OnPluginStart()
		{
			var (server, deviceServices) = GetServerUri();
			_log.Info($"Astra server {server}, device services {deviceServices}");
		}

		private string Read(string valueName, string defaultValue) =>
			_configurationManager.GetValue(ConfigurationKey, valueName, null) as string ?? defaultValue;
	}
}

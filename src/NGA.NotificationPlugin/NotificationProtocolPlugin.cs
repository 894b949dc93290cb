/*
 * Agent plugin that exposes two services. It reports installed protocol URIs found under a
 * local-machine registry key, and builds launch URIs for them. GetInstalledProtocolURIs reads each
 * product subkey's version, URI and localized names into ProtocolInformation objects.
 * BuildProtocolURI takes one of those objects plus launch parameters and produces "<uri>:<base64
 * JSON>". Both methods log failures and return a result rather than throwing. Dispose only records
 * a flag.
 */
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.Common.DataModel;
using Torritix.Client.Framework.UX.Common.Helpers;
using NGA.Manager.Interfaces;
using System;

namespace NGA.NotificationPlugin
{
	/// <summary>
	///     Notification Protocol URI Plugin
	/// </summary>
	/// <seealso cref="Torritix.Client.Framework.Interfaces.IAgentPlugin" />
	[PluginAttribute(PluginId,
		PluginName,
		PluginOrderGroupType.ListenerOrder,
		Version = PluginVersion)]
	[DescriptorAttribute(Description = PluginDescription)]
	[PublisherAttribute(Name = PublisherCompany,
		Website = PublisherWebsite,
		Support = PublisherSupport)]
	[PublishedInterfaceAttribute(typeof(INotificationProtocolURI))]
	[PublishedUnelevatedInterfaceAttribute(typeof(INotificationProtocolURI))]
    public class NotificationProtocolPlugin : IAgentPlugin, INotificationProtocolURI
    {
        /// <summary>
        /// Short tag passed to the agent's logger factory to label this plugin's log output.
        /// </summary>
        private const string LogId = "NtfPrtPn";
		private const string PluginName = "MyTorritix Notification Protocol URI Plugin";
		private const string PluginVersion = "1.0.0";
		private const string PluginId = "{8BF24F81-609A-4F77-BB18-7891B997FB0F}";
		private const string PluginDescription = "Notification Protocol URI";
		private const string PublisherCompany = "Torritix Inc";
		private const string PublisherWebsite = "https://torritix.com";
		private const string PublisherSupport = "Contact DCF Team.";
		private bool _disposedValue;
		private readonly ILog _log;
		/// <summary>
		/// Every registry read in this class goes through this local-machine wrapper.
		/// </summary>
		private readonly IRegistryLocalMachine registryWrapper = RegistryWrapper.LocalMachine;
		/// <summary>
		/// The logger comes from the host agent, so it exists only after construction.
		/// </summary>
		public NotificationProtocolPlugin(IAgent agent)
		{
			_log = agent.CreateLogger(LogId, typeof(NotificationProtocolPlugin));
        }

        #region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        #endregion

		#region Interface IAgentPlugin
		/// <summary>
		/// The Guid is parsed from the braced PluginId string. The API version reports the same
		/// value as the plugin version.
		/// </summary>
		public AgentPluginInfo GetAgentPluginInfo()
		{
			return new AgentPluginInfo
			{
				PluginName = PluginName,
				PluginGuid = new Guid(PluginId),
				PluginVersion = PluginVersion,
				PluginApiVersion = PluginVersion,
				PluginDescription = PluginDescription
			};
		}
		public void OnStartPlugin()
		{
			_log.Info("NotificationProtocolPlugin - OnStartPlugin started");            
		}
		public void OnStopPlugin()
		{
			_log.Trace("NotificationProtocolPlugin - OnStopPlugin started");
		}
		#endregion

		#region Interface INotificationProtocolURI

		/// <summary>
		/// Runs synchronously and wraps the list in a completed task. A missing key, an empty key
		/// or an error all yield an empty or partial list, never an exception.
		/// </summary>
		public Task<List<ProtocolInformation>> GetInstalledProtocolURIs()
		{
			_log?.Info($"GetInstalledProtocolURIs started");

			List<ProtocolInformation> protocolInformations = new List<ProtocolInformation>();
			// Path.Combine uses the Windows separator, which matches registry key syntax. The
			// result is "SOFTWARE\Torritix\Notification Manager\ProtocolURIs".
			string productRegistryKey = System.IO.Path.Combine("SOFTWARE\\Torritix\\Notification Manager", "ProtocolURIs");
			try
			{
				if (!registryWrapper.SubKeyExists(productRegistryKey))
				{
					_log?.Info($"GetInstalledProtocolURIs : Protocol URI registry entry not found");
					return Task.FromResult(protocolInformations);
				}

				var subKeys = registryWrapper.GetSubKeys(productRegistryKey);
				if (subKeys is null)
				{
					_log?.Info($"GetInstalledProtocolURIs : No installed product found");
					return Task.FromResult(protocolInformations);
				}

				// Each subkey is checked again before reading, so an entry removed during
				// enumeration is skipped.
				foreach (var subKey in subKeys)
				{
					string regKeyPath = System.IO.Path.Combine(productRegistryKey, subKey);
					if (registryWrapper.SubKeyExists(regKeyPath))
					{
						ProtocolInformation info = new ProtocolInformation();

						// A missing value reads as 0 and is cast to ProtocolVersion. A missing URI
						// becomes an empty string.
						info.SupportedProtocolVersion = (ProtocolVersion)registryWrapper.GetRegKeyInt(regKeyPath, "ProtocolVersion", 0);
						info.ProtocolUri = registryWrapper.GetRegKeyString(regKeyPath, "URI", string.Empty);
						ReadLocalizedNames(regKeyPath, info);

						_log?.Info($"GetInstalledProtocolURIs : Found " + subKey);
						protocolInformations.Add(info);
					}
				}
			}
			catch (System.Security.SecurityException)
			{
				_log?.Error($"GetInstalledProtocolURIs failed: No User privilege for reading protocol URI entries for installed products");
			}
			catch( System.Exception exception)
			{
				_log?.Error(exception,$"GetInstalledProtocolURIs failed: Error in reading protocol URI entries for installed products");
			}

			return Task.FromResult(protocolInformations);
		}

		/// <summary>
		/// Returns "&lt;ProtocolUri&gt;:&lt;data&gt;". For example, with an empty StartingPlugin
		/// and ProtocolUri "myapp", the result is "myapp:".
		/// </summary>
		public Task<string> BuildProtocolURI(ProtocolParameters protocolParameters, ProtocolInformation protocolInformation)
		{
			_log?.Info($"BuildProtocolURI started");
			string Data = string.Empty;
			try
			{
				if (protocolParameters.StartingPlugin != Guid.Empty)
				{
					var showPluginCommand = new ShowPluginCommand(protocolParameters.StartingPlugin, protocolParameters.PluginParamter, protocolParameters.PluginPriority);

					// Relaxed escaping leaves non-ASCII and HTML-sensitive characters unescaped in
					// the JSON.
					JsonSerializerOptions options = new()
					{
						Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
					};
					// The command is serialized to a string and embedded in ParamModel. ParamModel
					// is then serialized and embedded in Root, so each inner layer is an escaped
					// JSON string inside the outer one.
					var param = new ParamModel(CommandType.ShowPlugin, 2, JsonSerializer.Serialize(showPluginCommand, options));

					var topLevelData = new Root(1, JsonSerializer.Serialize(param, options));

					// Data is assigned only after every step succeeds, so any failure leaves it
					// empty.
					Data = Base64Helper.Base64Encode(JsonSerializer.Serialize(topLevelData, options));
				}
			}
			catch (Exception ex)
			{
				_log?.Error(ex, $"BuildProtocolURI failed: Error in building protocol URI string");
			}
			return Task.FromResult(protocolInformation.ProtocolUri + ":" + Data);
		}

		/// <summary>
		/// Reads the ProductNames subkey's values, where each value name is a culture key and its
		/// data is the display name. Exceptions propagate to the caller's catch.
		/// </summary>
		private void ReadLocalizedNames(string productKeyPath, ProtocolInformation info)
		{
			string productNamesKeyPath = System.IO.Path.Combine(productKeyPath, "ProductNames");
			if (registryWrapper.SubKeyExists(productNamesKeyPath))
			{
				var localizedNames = registryWrapper.GetEnumeratedValues(productNamesKeyPath, ExceptionCheckBehavior.DoNotThrow, this._log);
				foreach (var localizedName in localizedNames)
				{
					// An empty value name is the key's default value, which serves as the fallback
					// application name.
					if (string.Equals(localizedName.Key, string.Empty))
					{
						info.DefaultApplicationName = localizedName.Value.ToString();
					}
					else
					{
						info.LocalizedApplicationNames.Add(localizedName.Key, localizedName.Value.ToString());
					}
				}
			}
		}

		#endregion

		#region IDisposable Support
		/// <summary>
		/// Only flips the disposed flag. Repeated calls leave it set and do nothing else.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				this._disposedValue = true;
			}
		}

		#endregion

	}
}

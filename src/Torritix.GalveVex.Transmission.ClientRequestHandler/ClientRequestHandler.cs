using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.Attributes;
using Torritix.GalveVex.Common.PluginInterfaces.Transmission;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.GalveVex.Sdk.Common.Utilities.BaseClasses;
using Torritix.GalveVex.Sdk.Common.Utilities.Extensions;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;

namespace Torritix.GalveVex.Transmission
{
	/// <summary>
	/// Client Request Handler for Transmission that just routes rest of requests to its
	/// data manager using <see cref="ITransmissionManager"/> interface.
	/// </summary>
	[DtpPlugin("{1c7af1c7-95e9-4db4-b049-7350c2f82a2a}", Name, Description)]
	[PluginRequires(Id = "{f92f513c-78cd-46ca-88a3-8dca12e24ae0}", Version = "2.1.9.7434", AllowDynamicResolving = false)]
	[PluginRequires(Id = "{c073f24f-5935-4be4-a5ad-ae7233b8e554}", Version = "2.1.9.7434", AllowDynamicResolving = true)]
	[DependencyKnownTypes(typeof(ITransmissionManager), typeof(ISecureFileStorePlugin))]
	[PublishedInterface(typeof(IClientRequestHandler))]
	public class ClientRequestHandler : BaseClientRequestHandler<IDataManager>, IClientRequestHandler, IAppRegistration,
		IInitializationNotificationSupport
	{
		private const string Name = "Transmission Client Request Handler Plugin";
		private const string LogId = "Trns_CRH";
		private const string Description = "Routes transmission requests from clients";

		/// <summary>
		/// These version strings match the PluginRequires versions declared on the class, so they
		/// should be changed together.
		/// </summary>
		private readonly AgentPluginInfo AgentPluginInfo = new AgentPluginInfo()
		{
			PluginName        = Name,
			PluginGuid        = Common.PluginInformation.Transmission.ClientRequestHandler.Guid,
			PluginVersion     = "2.1.9.7434",
			PluginDescription = Description,
			PluginApiVersion  = "2.1.9.7434",
			PluginEnabled     = true,
		};

		private readonly PluginDependencyHelper              _pluginHelper;
		private readonly InitializationNotificationSupport   _notificationSupport;
		private          bool                                _baseInitialized;
		/// <summary>
		/// Resolved through the helper on every access rather than cached, so it reads null until
		/// the dependency is available. Callers must wait for start before using it.
		/// </summary>
		private          ITransmissionManager                _transmissionManager => _pluginHelper.GetPlugin<ITransmissionManager>();

		#region CONSTRUCTOR

		public ClientRequestHandler(IAgent agent) : base(LogId)
		{
			// Readiness needs both the base initialization flag and a resolved
			// ITransmissionManager. These lambdas run only when the conditions are checked, so
			// reading _pluginHelper through _transmissionManager is fine even though it is
			// assigned below. _notificationSupport must exist first because the helper callback
			// uses it.
			_notificationSupport = new InitializationNotificationSupport(this, _log, new Func<bool>[]
			{
				() => _baseInitialized,
				() => _transmissionManager != null
			});

			// Re-raises the helper's initialization notifications through this plugin's own public
			// event.
			_notificationSupport.InitializationStateNotification +=
				(s, e) => InitializationStateNotification.SafeInvoke(s, e);

			_pluginHelper =
				new PluginDependencyHelper(agent,
					_log,
					typeof(ITransmissionManager),
					e =>
					{
						// Only the Initialized state can complete readiness. Other dependency
						// states are ignored and never reset it.
						if (e.CurrentState != InitializationState.Initialized)
						{
							return;
						}

						// Both readiness paths (this callback and OnBaseInitialized) check every
						// condition, so whichever becomes ready last is the one that signals.
						if (_notificationSupport.InitializationConditionsMet())
						{
							_notificationSupport.SignalInitialization();
						}
					});

			// Subscribes to the base class event, not this class's event of the same name, which
			// only forwards _notificationSupport's notifications.
			base.InitializationStateNotification += OnBaseInitialized;
		}

		#endregion

		#region METHODS

		#region Private Methods

		/// <summary>
		/// Callback for base initialized
		/// </summary>
		private void OnBaseInitialized(object sender, InitializationStateEventArgs e)
		{
			// Other base states leave _baseInitialized unchanged.
			if (e.CurrentState != InitializationState.Initialized)
			{
				return;
			}
			// The flag must be set before the check below, or the base condition would still read
			// false.
			_baseInitialized = true;

			if (_notificationSupport.InitializationConditionsMet())
			{
				_notificationSupport.SignalInitialization();
			}
		}
		#endregion

		#region IAgentPlugin methods

		public AgentPluginInfo GetAgentPluginInfo() => AgentPluginInfo;

		/// <summary>
		/// Start and stop need no work. Readiness is driven by the initialization callbacks.
		/// </summary>
		public void OnStartPlugin() { }

		public void OnStopPlugin() { }

		#endregion

		#region IClientRequestHandler methods

		/// <summary>
		/// Starts the transmission.
		/// </summary>
		/// <param name="dataUnit">Transmission data object.</param>
		/// <param name="ct">Token to monitor for cancellation requests</param>
		/// <returns>The ID of the new Transmission Request.</returns>
		/// <exception cref="ArgumentNullException">if TransmissionData is null</exception>
		public async Task<TransmissionId> TransmitDataAsync(TransmissionData dataUnit, CancellationToken ct)
		{
			// Waiting guarantees both readiness conditions were met, so _transmissionManager is
			// resolved for the call below. The wait ends early if ct is cancelled.
			await _notificationSupport.WaitForStartAsync(ct);

			return await _transmissionManager.TransmitDataAsync(dataUnit, ct);
		}

		/// <summary>
		/// Subscribes to notifications about new Transmission status events.
		/// </summary>
		/// <param name="clientAppId">Client app GUID to associate to Observer.</param>
		/// <param name="observer">Caller's event stream handler where we pump events to.</param>
		/// <param name="ct">Token to monitor for cancellation requests.</param>
		/// <exception cref="ArgumentNullException">if either <paramref name="clientAppId"/> or <paramref name="observer"/> is null.</exception>
		/// <exception cref="InvalidOperationException">if <paramref name="clientAppId"/> is already subscribed.</exception>
		public async Task SubscribeForNotificationsAsync(ClientAppId clientAppId, IObserver<TransmissionStatus> observer, CancellationToken ct)
		{
			// The trace is written only after readiness, so requests cancelled while waiting are
			// not logged.
			await _notificationSupport.WaitForStartAsync(ct);

			_log.Trace($"Received {clientAppId} request to subscribe for transmission notifications");

			await _transmissionManager.SubscribeForNotificationsAsync(clientAppId, observer, ct);
		}

		/// <summary>
		/// Unsubscribes client application to notifications on new Transmission status events.
		/// </summary>
		/// <param name="clientAppId">Client app GUID to remove Observer for.</param>
		/// <param name="ct">Token to monitor for cancellation requests.</param>
		/// <exception cref="ArgumentNullException">if either <paramref name="clientAppId"/> is null.</exception>
		/// <exception cref="InvalidOperationException">if <paramref name="clientAppId"/> is not subscribed.</exception>
		public async Task UnsubscribeForNotificationsAsync(ClientAppId clientAppId, CancellationToken ct)
		{
			await _notificationSupport.WaitForStartAsync(ct);

			_log.Trace($"Received {clientAppId} request to unsubscribe for transmission notifications");
			
			await _transmissionManager.UnsubscribeForNotificationsAsync(clientAppId, ct);
		}

		/// <summary>
		/// Queries the given application's current transactions' statuses.
		/// </summary>
		/// <param name="clientAppId">The app's identifier.</param>
		/// <param name="ct">Token to monitor for cancellation requests.</param>
		/// <returns>A new collection of the application's transmission statuses</returns>
		/// <exception cref="ArgumentNullException">if <paramref name="clientAppId"/> is null.</exception>
		/// <exception cref="InvalidOperationException">if <paramref name="clientAppId"/> is not subscribed.</exception>
		public async Task<IEnumerable<TransmissionStatus>> GetCurrentTransmissionStatusAsync(ClientAppId clientAppId,
			CancellationToken ct)
		{
			await _notificationSupport.WaitForStartAsync(ct);

			return await _transmissionManager.GetCurrentTransmissionStatusAsync(clientAppId, ct);
		}

		/// <summary>
		/// Queries the given application's current transactions' statuses.
		/// </summary>
		/// <param name="clientAppId">The app's identifier.</param>
		/// <param name="transmissionId">The transaction's identifier.</param>
		/// <param name="ct">Token to monitor for cancellation requests.</param>
		/// <returns>The transmission's status</returns>
		/// <exception cref="ArgumentNullException">if <paramref name="clientAppId"/> or <paramref name="transmissionId"/> is null.</exception>
		/// <exception cref="InvalidOperationException">if <paramref name="clientAppId"/> is not subscribed.</exception>
		public async Task<TransmissionStatus> QueryCurrentTransmissionStatusAsync(ClientAppId clientAppId,
			TransmissionId transmissionId,
			CancellationToken ct)
		{
			await _notificationSupport.WaitForStartAsync(ct);

			return await _transmissionManager.QueryCurrentTransmissionStatusAsync(clientAppId, transmissionId, ct);
		}
		#endregion

		#region IInitializationNotificationSupport

		/// <summary>
		/// Notification event for initialization state changes
		/// </summary>
		public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

		/// <summary>
		/// Gets the current initialization state of this plugin
		/// </summary>
		public async ValueTask<InitializationState> GetCurrentInitializationStateAsync()
		{
			// Reports the combined state kept by _notificationSupport rather than the base class
			// state.
			return await _notificationSupport.GetCurrentInitializationStateAsync();
		}
		#endregion
		#endregion
	}
}

/*
 * Adapts the agent's transmission plugin contract to the Astra SDK. Construction hands a shared
 * time store to the heartbeat helper. Initialize builds the client from the system envelope's
 * device profile, and TransmitDataAsync turns each data unit into an SDK message and maps the
 * upload result to a transmission action. Initialize must run before TransmitDataAsync; until then
 * every call is answered with Ignore. A Reregister result starts a device re-registration,
 * throttled by a persisted timestamp, and then asks for a later retry.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Astra.Sdk.Transmitter;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;
using Torritix.Astra.Sdk.Transmitter.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.Attributes;
using Torritix.GalveVex.Common.PluginInterfaces.Transmission;
using Torritix.GalveVex.Common.PluginInterfaces.Transmission.Interfaces;
using Torritix.GalveVex.Common.Utilities.BaseClasses;
using Torritix.GalveVex.Common.Utilities.Helpers;
using Torritix.GalveVex.Plugins.Helper;
using Newtonsoft.Json;

namespace Torritix.GalveVex.Plugins
{
	[DtpPlugin("{fb4513d3-250b-461e-9df4-d4743b624b90}", "Astra Transmitter", "Transmits DTP data to Astra")]
	public class AstraTransmitter : BaseTransmitterPlugin
	{
		private AstraTransmitterClient astraTransmitterClient = null!;

		public override Transmitter TransmitterSupport => Transmitter.Astra;

		private const string Name = "Astra Transmitter";
		private const string LogId = "Astra_Tr";
		private const string DeviceReregisteredTimeKey = "DeviceReregisteredTime";
		private const string Description = "Transmits DTP data to Astra";
		/// <summary>
		/// Shared with HeartBeatHelper, which keeps its own key in the same store; this class reads
		/// and writes only the re-registration key.
		/// </summary>
		private readonly DateTimePersistentStore _dateTimePersistentStore;

		public AstraTransmitter(IAgent agent) : base(LogId)
		{
			_dateTimePersistentStore = new(_log, new Sdk.Common.Utilities.Helpers.PersistentStore(_log));

			// Set here, before Initialize, because Initialize starts the heartbeat scheduler and
			// its first send is skipped when no store has been set.
			HeartBeatHelper.PersistentStore = _dateTimePersistentStore;
		}

		public override void Initialize(SystemEnvelope envelope)
		{
			// The client's Initialize rethrows any failure, so the failure reaches the caller of
			// this method.
			astraTransmitterClient = new AstraTransmitterClient();
			astraTransmitterClient.Initialize(PayloadHelper.GetDeviceProfile(envelope), KnownFolders.Logs);
		}

		public override async Task<ITransmissionResultAction> TransmitDataAsync(TransmissionDataUnit dataUnit, IWebProxy? proxy, CancellationToken ct)
		{
			_log?.Debug($"Transmit request by app {dataUnit.ClientInfo} with configuration {dataUnit.Configuration}, from agent {GetTransmissionInfo()}");

			try
			{
				_log?.Info("AstraTransmitter: TransmitDataAsync");
				// Guards against calls that arrive before Initialize has created the client.
				if (null == astraTransmitterClient)
				{
					return new TransmissionAction.Ignore();
				}

				// The client fetches a token and uploads inside this call; any exception goes to
				// the catch below and becomes Ignore.
				UploadResult uploadResult = await astraTransmitterClient.SendMessageAsync(PayloadHelper.GetMessage(dataUnit), dataUnit.ClientInfo.ApplicationName, dataUnit.ClientInfo.ApplicationVersion);
				if (null != uploadResult)
				{
					_log?.Info($"AstraTransmitter: TransmitDataAsync: SendMessageAsync: Status: {uploadResult.Success}");
					if (uploadResult.Success)
					{
						return new TransmissionAction.Success();
					}
					else if (null != uploadResult.Exception)
					{
						_log?.Info($"AstraTransmitter: TransmitDataAsync: SendMessageAsync: Exception: {uploadResult.Exception}");
					}

					// A failed result that is neither RetryLater nor Reregister falls through to
					// Ignore and drops the data unit; a null result is handled the same way.
					if (TransmissionActionResult.RetryLater == uploadResult.TransmissionAction)
					{
						return new TransmissionAction.RetryLater() { RefreshProxy = uploadResult.RefreshPolicy };
					}

					if (TransmissionActionResult.Reregister == uploadResult.TransmissionAction)
					{
						// The helper re-registers only when the stored time is over 24 hours old.
						// The timestamp is written only when it actually did, so skipped or failed
						// attempts leave the window unchanged.
						if (await DeviceReregisterHelper.ReregisterAsync(_dateTimePersistentStore.GetTimeInfo(DeviceReregisteredTimeKey)))
						{
							_dateTimePersistentStore.SetTimeInfo(DeviceReregisteredTimeKey, DateTime.UtcNow);
						}

						// Retry is requested whether or not re-registration ran; the client
						// fetches a fresh token on every send.
						return new TransmissionAction.RetryLater();
					}
				}
				return new TransmissionAction.Ignore();
			}
			catch (Exception ex)
			{
				_log?.Warning(ex, $"TransmitDataAsync: An exception occurred while transiting the data.");
				return new TransmissionAction.Ignore();     // In unhandled exception ignore the data so that it is not continously tried.
			}
		}

		protected override void OnPluginStart()
		{
			base.OnPluginStart();
			_log?.Info("AstraTransmitter: OnPluginStart");
		}

		protected override void OnPluginStop()
		{
			base.OnPluginStop();
			_log?.Info("AstraTransmitter: OnPluginStop");
		}
	}
}

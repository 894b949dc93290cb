/*
 * Wraps the Astra SDK transmitter. Initialize stores the device profile, reads this assembly's
 * file version as the collecting version, builds and validates the SDK configuration, creates the
 * SDK message transmitter and starts the heartbeat scheduler with a fixed heartbeat profile.
 * SendMessageAsync stamps each message with a fresh token and sends it under a profile that names
 * the calling app as source and this collector as collecting agent. Initialize must succeed before
 * SendMessageAsync, which uses the transmitter it creates.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Torritix.Astra.Sdk.Transmitter;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Interfaces;
using Torritix.GalveVex.Plugins.Helper;

namespace Torritix.GalveVex.Plugins
{
	internal class AstraTransmitterClient
	{
		private ClientConfiguration _clientConfig;
        private DeviceProfile _deviceProfile;
		private string _collectorAppName = "DTP";
		private string _collectorAppVersion;
		private string _heartBeatSourceAppName = "Astra Transmitter HB";
		private string _heartBeatSourceAppVersion = "1.0.0.0";

		private IMessageTransmitter _msgTransmitter;

		public void Initialize(DeviceProfile deviceProfile, string logFilePath)
		{
			try
			{
                _deviceProfile = deviceProfile;
				// Read once here and reused in every application profile, for both data messages
				// and heartbeats.
				_collectorAppVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion!;

                InitMessageTransmitter(logFilePath);
				// Runs after InitMessageTransmitter so the scheduler receives the created
				// transmitter. The first heartbeat is sent synchronously inside this call.
				HeartBeatHelper.StartHeartBeatScheduler(_msgTransmitter, GetApplicationProfile(_heartBeatSourceAppName, _heartBeatSourceAppVersion));
			}
			catch
			{
				SDKLogger.Info("Failed to initialize transmitter client.");
				throw;
			}
		}

		public async Task<UploadResult> SendMessageAsync(Message message, string sourceName, string sourceVersion)
		{
			// A token is fetched for every message. When the device manager plugin is not found it
			// is an empty string and the send still goes ahead.
			message.Token = await AuthHelper.GetTokenAsync();

            return await _msgTransmitter.SendMessageAsync(message, GetApplicationProfile(sourceName, sourceVersion));
		}

		private void InitMessageTransmitter(string logFilePath)
		{
			//Update file path of logs to logFilePath
			_clientConfig = new ClientConfiguration()
			{
				FolderPath = System.IO.Path.Combine(logFilePath, "Astra.Transmission"),
				SDKLogConfig = new SDKLogConfiguration
				{
					LogLevel = SDKLogLevel.Info,
					FileSizeLimitInBytes = 999999
				},
                DeviceProfile = _deviceProfile,
                ServerURL = ServerConfigHelper.GetAstraServerURL()
            };

			// Throwing here skips logger setup and transmitter creation; the catch in Initialize
			// logs it and passes it on to the caller.
			if (!_clientConfig.IsValidConfiguration)
			{
				throw new Exception("Invalid Astra Transmitter Client Config");
			}

			// The logger is configured from the same validated configuration before the SDK
			// instance is obtained.
			SDKLogger.ConfigureLogger(_clientConfig);
			// Fully qualified because this class has the same name as the SDK client.
			_msgTransmitter = global::Torritix.Astra.Sdk.Transmitter.AstraTransmitterClient.GetInstance(_clientConfig);
		}

		/// <summary>
		/// The source fields describe the app whose data is sent. The collecting fields always name
		/// this collector and its file version.
		/// </summary>
		private ApplicationProfile GetApplicationProfile(string sourceName, string sourceVersion)
		{
			return new ApplicationProfile()
            {
                SourceVersion = sourceVersion,
                SourceAgent = sourceName,
                CollectingVersion = _collectorAppVersion,
                CollectingAgent = _collectorAppName
            };
        }
	}
}

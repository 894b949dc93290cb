/*
 * Builds the settings for the transmission sub-agent and hands control to the agent runtime. Main
 * derives the log location and fills an IUnifiedAgentConfig with identity, plugin file patterns,
 * plugins to publish and signature-checking settings. It then calls RunAgent, so every setting
 * must be in place before that call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Torritix.Client.Framework.Common;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Sdk.ClientCoreExtensions;
using Torritix.UnifiedAgent.Common;

namespace Torritix.GalveVex.Transmission.SubAgent;
class Program
{
    private const string ProductName = "DTP.Transmission.SubAgent";
    private const string ServiceName = "DTP.Transmission.Service";
    private static readonly Guid UniqueAgentGuid = new("{37af4985-4518-411f-8c2f-7a08e09ed351}");
    private static readonly Guid UserProcessMutexGuid = new("{8014b7ec-6f98-4d15-a875-bfe1611cd7da}");

    static void Main( string[] args )
    {
        // Log files and agent data share this one directory under the known logs folder, named
        // after the product.
        var logDirectory = Path.Combine( KnownFolders.Logs, ProductName );

        // ProductVersion comes from the running assembly's file version, and the ! only silences
        // the null warning. Unelevated runs are refused, and plugins are checked against the
        // listed certificate stores and hashes.
        IUnifiedAgentConfig unifiedAgentConfig = new UnifiedAgentConfig( UniqueAgentGuid, UserProcessMutexGuid )
        {
            ProductName = ProductName,
            ProductVersion = FileVersionInfo.GetVersionInfo( Assembly.GetExecutingAssembly().Location ).FileVersion!,
            ServiceName = ServiceName,
            LogPrefixName = ProductName,
            LogDirectory = logDirectory,
            AgentDataDirectory = logDirectory,
            PluginWildcards = [
                "Torritix.Client.Framework.Plugin.*dll",
                "Torritix.GalveVex.Transmission.TransmissionManager.dll",
                "Torritix.GalveVex.Transmission.ClientRequestHandler.dll",
                "Torritix.GalveVex.Transmission.DataManager.dll",
                "Torritix.GalveVex.Plugins.*Transmitter.dll",
                "Torritix.GalveVex.Plugins.Astra.Config.dll",
            ],
            PluginsToPublish =
            [
                PluginInformation.Transmission.TransmissionManager.Guid,
                PluginInformation.Transmission.ClientRequestHandler.Guid,
            ],
            AllowUnelevatedExecution = false,
            PluginValidationSchema = PluginValidationSchema.TrustedSigner,
            CertificateStores = [Torritix.GalveVex.Sdk.Common.CommonValues.TorritixTrustCertificateStore],
            ValidCertificateHashes = Torritix.GalveVex.Sdk.Common.CommonValues.ValidCertificateHashes
        };

        // Main ends only after RunAgent returns.
        unifiedAgentConfig.RunAgent( true );
    }
}

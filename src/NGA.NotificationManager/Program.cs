using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Common;
using Torritix.GalveVex.Sdk.ClientCoreExtensions;
using Torritix.UnifiedAgent.Common;

[assembly: InternalsVisibleTo("NGA.NotificationPlugin.Tests")]
[assembly: InternalsVisibleTo("NGA.Plugins.Tests")]
[assembly: InternalsVisibleTo("NGA.ThickClient.Tests")]

namespace NGA.NotificationManager;

class Program
{
    private const string ProductName = "NGA.NotificationManager";
    private const string ServiceName = "NGA.NotificationManager.Service";
    private static readonly Guid UniqueAgentGuid = new("{4c0f7d2e-9b13-4a8e-8f61-3d5a2c9e7b04}");
    private static readonly Guid UserProcessMutexGuid = new("{a7e3915b-2c6d-4f08-b94a-61d8c0f2e357}");

    /// <summary>
    /// Runs the notification manager until SIGINT/SIGTERM.
    /// </summary>
    static int Main( string[] args )
    {
        CreateConfig( Path.Combine( KnownFolders.Logs, ProductName ), Path.Combine( KnownFolders.Clients, ProductName ) ).RunAgent( true );
        return 0;
    }

    /// <summary>
    /// The manager's agent: the signed plugins beside the program whose names match the
    /// wildcards (the NGA agent plugins and the manager's own framework plugins).
    /// </summary>
    internal static IUnifiedAgentConfig CreateConfig( string logDirectory, string dataDirectory )
    {
        return new UnifiedAgentConfig( UniqueAgentGuid, UserProcessMutexGuid )
        {
            ProductName = ProductName,
            ProductVersion = FileVersionInfo.GetVersionInfo( Assembly.GetExecutingAssembly().Location ).FileVersion,
            ServiceName = ServiceName,
            LogPrefixName = ProductName,
            LogDirectory = logDirectory,
            AgentDataDirectory = dataDirectory,
            PluginWildcards = [
                "NGA.*Plugin.dll",
                "NGA.NotificationManager.Plugins.dll",
            ],
            PluginsToPublish = new List<Guid>
            {
                new( "{796becec-fd5a-450e-87e7-fad20cf2ea12}" ), // notification plugin
                new( "{8BF24F81-609A-4F77-BB18-7891B997FB0F}" ), // protocol URI plugin
                new( "{9DD6DE48-F652-4D1F-8B0D-964C5978B089}" ), // preference plugin
                new( "{896becec-fd5a-450e-87e7-fad20cf2ea34}" ), // discovery notification plugin
                new( "{3B0E026C-40B7-4914-9067-42BEDCE5609F}" ), // telemetry consent plugin
            },
            AllowUnelevatedExecution = false,
            PluginValidationSchema = PluginValidationSchema.CertificateHash,
            CertificateStores = [Torritix.GalveVex.Sdk.Common.CommonValues.TorritixTrustCertificateStore],
            ValidCertificateHashes = Torritix.GalveVex.Sdk.Common.CommonValues.ValidCertificateHashes
        };
    }
}

// Stands in for the collection manager, an agent program of the maker that answers the
// transmission manager (034) through the interface it publishes. This program is such an agent: it
// loads the plugin below from its own signed file and publishes it, answering the two datatypes the
// transmission manager asks for from this machine's own values.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Datatypes;
using Torritix.GalveVex.Sdk.ClientCoreExtensions;
using Torritix.GalveVex.Sdk.Common;
using Torritix.GalveVex.Instrumentation.CollectionManager.Interfaces;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.Ipc.EventedDcfIpc;
using Torritix.UnifiedAgent.Common;

namespace CollectionManager
{
    /// <summary>
    /// Answers SystemInformation (maker, model and serial number from the firmware's DMI table where
    /// the machine shows one, else "Unknown" and the machine name) and OperatingSystemInfo (OS
    /// version and platform, UI language, region, and the creation time of the file system root as
    /// the set-up date); no items for other datatypes.
    /// </summary>
    [Plugin("{a7036587-de7b-46a5-a946-647c1916408d}", "Collection Manager stand-in")]
    [PublishedInterface(typeof(ICollectionManager))]
    public sealed class CollectionManagerStandIn : IAgentPlugin, ICollectionManager
    {
        private const string Dmi = "/sys/class/dmi/id";
        private static readonly Guid Id = new Guid("{a7036587-de7b-46a5-a946-647c1916408d}");

        /// <summary>Runs the collection manager's agent until SIGINT/SIGTERM; its log is in the Logs folder under DTP.CollectionManager.</summary>
        private static void Main()
        {
            const string productName = "DTP.CollectionManager";
            string folder = Path.Combine(KnownFolders.Logs, productName);
            new UnifiedAgentConfig(new Guid("{5d0f2b7a-93c4-4e61-8a1d-7c2e9f04b5d3}"), new Guid("{e4a1c6d8-2b57-4f90-b3e2-6d8f1a0c7e45}"))
            {
                ProductName = productName,
                ProductVersion = FileVersionInfo.GetVersionInfo(typeof(CollectionManagerStandIn).Assembly.Location).FileVersion,
                LogPrefixName = productName,
                LogDirectory = folder,
                AgentDataDirectory = folder,
                PluginWildcards = new[] { "CollectionManager.exe" },
                PluginsToPublish = new List<Guid> { Id },
                PluginValidationSchema = PluginValidationSchema.CertificateHash,
                CertificateStores = new[] { CommonValues.TorritixTrustCertificateStore },
                ValidCertificateHashes = CommonValues.ValidCertificateHashes
            }.RunAgent(true);
        }

        public CollectionManagerStandIn(IAgent agent)
        {
        }

        public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo
        {
            PluginName = "Collection Manager stand-in",
            PluginGuid = Id,
            PluginVersion = "2.1.9.7434",
            PluginApiVersion = "2.1.9.7434",
            PluginEnabled = true
        };

        public void OnStartPlugin()
        {
        }

        public void OnStopPlugin()
        {
        }

        public Task<IEnumerable<CollectedItem>> CollectDatatypeUsingDefaultAgeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId,
            CancellationToken ct)
        {
            IMessage item = null;
            if (datatypeId == new SystemInformation().Metadata.DatatypeId)
            {
                item = new SystemInformation
                {
                    Manufacturer = ReadDmi("sys_vendor") ?? "Unknown",
                    Name = ReadDmi("product_name") ?? "Unknown",
                    ServiceTag = ReadDmi("product_serial") ?? Environment.MachineName
                };
            }
            else if (datatypeId == new OperatingSystemInfo().Metadata.DatatypeId)
            {
                item = new OperatingSystemInfo
                {
                    CurrentVersion = Environment.OSVersion.Version.ToString(),
                    EditionID = Environment.OSVersion.Platform.ToString(),
                    OSLanguage = CultureInfo.CurrentUICulture.Name,
                    GeoLocationId = RegionInfo.CurrentRegion.GeoId,
                    OobeDate = Timestamp.FromDateTime(Directory.GetCreationTimeUtc(Path.GetPathRoot(Environment.CurrentDirectory)))
                };
            }

            IEnumerable<CollectedItem> items = item == null ? new CollectedItem[0] : new[] { new CollectedItem(SerializedBlob.Serialize(item)) };
            return Task.FromResult(items);
        }

        private static string ReadDmi(string name)
        {
            try
            {
                string value = File.ReadAllText(Path.Combine(Dmi, name)).Trim();
                return value.Length > 0 ? value : null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}

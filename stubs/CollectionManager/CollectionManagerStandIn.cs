// Stands in for the collection manager, which runs in another agent of the maker and answers the
// transmission manager (034) over IPC. This plug-in answers in the transmission agent itself, for
// the two datatypes the transmission manager asks for, from this machine's own values.
using System;
using System.Collections.Generic;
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
using Torritix.GalveVex.Instrumentation.CollectionManager.Interfaces;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.Ipc.EventedDcfIpc;

namespace CollectionManager
{
    /// <summary>
    /// Answers SystemInformation (maker, model and serial number from the firmware's DMI table where
    /// the machine shows one, else "Unknown" and the machine name) and OperatingSystemInfo (OS
    /// version and platform, UI language, region, and the creation time of the file system root as
    /// the set-up date); no items for other datatypes.
    /// </summary>
    [Plugin("{a7036587-de7b-46a5-a946-647c1916408d}", "Collection Manager stand-in")]
    public sealed class CollectionManagerStandIn : IAgentPlugin, ICollectionManager
    {
        private const string Dmi = "/sys/class/dmi/id";

        public CollectionManagerStandIn(IAgent agent)
        {
        }

        public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo
        {
            PluginName = "Collection Manager stand-in",
            PluginGuid = new Guid("{a7036587-de7b-46a5-a946-647c1916408d}"),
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

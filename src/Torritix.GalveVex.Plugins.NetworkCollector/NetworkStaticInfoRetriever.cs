/*
 * Builds static descriptions of network adapters by joining WMI MSFT_NetAdapter objects with
 * device records enumerated for a device class GUID, matched on PnP device id.
 * GetAllNetworkStaticInfo drives the join and passes each matched pair to
 * CreateNetworkStaticDataEx, which reads adapter and driver properties, formats the hardware
 * address and derives the physical medium and capability tags. Matched entries are then reduced to
 * one per ItemId. The method returns null when either source yields nothing, otherwise a list that
 * may be empty.
 */
using plugintestbinarynugetpackages.Utilities.PInvokes.SetUpApi;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

using Torritix.GalveVex.Sdk.Common;
using Torritix.GalveVex.Datatypes;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.Utilities.Extensions;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers.DeviceEnumeration;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Plugins
{
    public class NetworkStaticInfoRetriever : INetworkStaticInfoRetriever
    {
        /// <summary>
        /// Receives the error entries written on both failure paths when an adapter cannot be
        /// converted.
        /// </summary>
        private readonly IDtpLog _log;

        #region NetworkAdapter GUID
        /// <summary>
        /// Passed as the class GUID to DeviceEnumeration to fetch the driver records that WMI
        /// adapters are joined against.
        /// </summary>
        private const string NetworkGuid = "{4d36e972-e325-11ce-bfc1-08002be10318}";
        #endregion

        public NetworkStaticInfoRetriever(IDtpLog log)
        {
            _log = log;
        }

        public List<NetworkStaticDataEx> GetAllNetworkStaticInfo()
        {
            // Queries MSFT_NetAdapter in the root\StandardCimv2 namespace; the using block
            // disposes the result only after grouping has finished.
            using (DisposableEnumerable<ManagementObject> adapterObjCol = new SmarterWmiHelper(
                      "root\\StandardCimv2", // scope
                      "MSFT_NetAdapter" // query
                      ).Get())
            {
                // An absent or empty WMI result gives null rather than an empty list, so callers
                // must check for null; Count() walks the enumerable, as does the capacity hint
                // below.
                if ((adapterObjCol?.Count() ?? 0) == 0) return null;

                List<DeviceInformation> driverObjCol = new List<DeviceInformation>();
                DeviceEnumeration.GetAllDevInfoForClassGuid(NetworkGuid, driverObjCol);
                // Without driver records no adapter can be matched, so this also returns null.
                if ((driverObjCol?.Count ?? 0) == 0) return null;

                List<NetworkStaticDataEx> adapterCol = new List<NetworkStaticDataEx>(adapterObjCol.Count());
                foreach (var adapterObj in adapterObjCol)
                {
                    string deviceId = adapterObj.GetValueOrDefault<string>("PnPDeviceID");
                    // Adapters lacking a PnP id cannot be joined and are dropped.
                    if (string.IsNullOrEmpty(deviceId)) continue;

                    foreach (var driverObj in driverObjCol)
                    {
                        string driverId = driverObj.DeviceId;
                        // Case-insensitive match on device id; only the first matching driver
                        // record is used, and an adapter with no match is left out without
                        // logging.
                        if (!string.IsNullOrEmpty(deviceId) && string.Equals(deviceId, driverId, StringComparison.OrdinalIgnoreCase))
                        {
                            NetworkStaticDataEx nsde = CreateNetworkStaticDataEx(adapterObj, driverObj);
                            // A null result means the conversion threw and was already logged; the
                            // adapter is skipped and the outer loop moves on.
                            if (nsde == null)
                            {
                                _log.Error("Failure during the collection of Network information.").Debug($"GetAllNetworkStaticInfo: Fail to get this product {deviceId} info, skip to next.");
                                break;
                            }

                            adapterCol.Add(nsde);
                            break;
                        }
                    }
                }

                List<NetworkStaticDataEx> networks = new List<NetworkStaticDataEx>();
                // Entries are grouped by ItemId, which is built from the device id, and exactly
                // one entry is kept per group.
                foreach (IGrouping<ItemId?, NetworkStaticDataEx> g in adapterCol.GroupBy(r => r.ItemId))
                {
                    // The whole group counts as cellular when its first entry's adapter name
                    // starts with "Cellular", in any case.
                    if (g.First().Data.AdapterName.StartsWith("Cellular", StringComparison.OrdinalIgnoreCase))
                    {
                        // For cellular groups the first name in sort order that has a hardware
                        // address is kept; if none has one, the first name in sort order is kept.
                        var byName = g.OrderBy(cellular => cellular.Data.AdapterName).ToList();
                        networks.Add(byName.FirstOrDefault(cellular => !string.IsNullOrWhiteSpace(cellular.Data.MACAddress)) ?? byName.First());
                        continue;
                    }

                    // Other groups keep their single entry, or, when larger, the entry named
                    // "Wi-Fi" in any case, falling back to the first: for names "Ethernet 2" and
                    // "Wi-Fi" the Wi-Fi entry is kept.
                    networks.Add(g.Count() > 1 ? g.FirstOrDefault(adapter => string.Equals(adapter.Data.AdapterName, "Wi-Fi", StringComparison.OrdinalIgnoreCase)) ?? g.First() : g.First());
                }

                return networks;
            }
        }

        /// <summary>
        /// Joins one WMI adapter with its driver record; any exception while reading or converting
        /// is logged and becomes null. The driver date is marked UTC first because Protobuf's
        /// Timestamp.FromDateTime rejects other kinds.
        /// </summary>
        private NetworkStaticDataEx CreateNetworkStaticDataEx(ManagementObject adapterObj, DeviceInformation driverObj)
        {
            try
            {
                #region Get value from adapterObj
                string szInterfaceName = adapterObj.GetValueOrDefault<string>("InterfaceName");
                bool virtualAdapter = adapterObj.GetValueOrDefault<bool>("Virtual");
                uint interfaceType = adapterObj.GetValueOrDefault<uint>("InterfaceType");
                int mediaConnectState = adapterObj.GetValueOrDefault<int>("MediaConnectState");
                string deviceId = adapterObj.GetValueOrDefault<string>("PnPDeviceID");

                // Driver date
                _ = driverObj.DriverDate;

                // The loop inserts a colon at index 2 and every third index after, the string
                // growing as it goes: "AABBCCDDEEFF" gets colons at 2, 5, 8, 11 and 14, stops at
                // length 17 and reads "AA:BB:CC:DD:EE:FF". A null address fails the lifted
                // comparison, skips the loop and stays null.
                string mac = adapterObj.GetValueOrDefault<string>("PermanentAddress");
                for (int nIndex = 2; nIndex < mac?.Length; nIndex += 3)
                {
                    mac = mac.Insert(nIndex, ":");
                }

                // Falls back to DeviceInstanceId when the PnP id is blank; the result also forms
                // the ItemId with a "NetworkAdapter_" prefix.
                deviceId = string.IsNullOrWhiteSpace(deviceId) ? adapterObj.GetValueOrDefault<string>("DeviceInstanceId") : deviceId;

                #endregion

                // Create
                NetworkStaticDataEx networkStaticDataEx = new NetworkStaticDataEx
                {
                    ItemId = new ItemId("NetworkAdapter_" + deviceId),
                    CollectionTime = DateTimeOffset.UtcNow,
                    Data = new NetworkStaticInfo
                    {
                        Name = adapterObj.GetValueOrDefault<string>("InterfaceDescription"),
                        Manufacturer = driverObj.Manufacturer,
                        Description = "Network",
                        DeviceInstanceId = deviceId,
                        MACAddress = mac,
                        // Set the transfer rate.
                        MaxSpeedInBitsPerSecond = adapterObj.GetValueOrDefault<ulong>("Speed"),
                        AdapterName = adapterObj.GetValueOrDefault<string>("Name"),
                        
                        DriverINF = driverObj.InfFile,
                        DriverProvider = driverObj.DriverProvider,
                        DriverVersion = driverObj.DriverVersion,
                        DriverDate = Google.Protobuf.WellKnownTypes.Timestamp.FromDateTime(DateTime.SpecifyKind(driverObj.DriverDate, DateTimeKind.Utc)),

                        DriverName = adapterObj.GetValueOrDefault<string>("DriverName"),
                        AdapterIndex = adapterObj.GetValueOrDefault<int>("InterfaceIndex"),
                        DeviceSystemName = adapterObj.GetValueOrDefault<string>("DeviceName"),
                        IsVirtual = virtualAdapter,
                        MaximumTransmissionUnitInBytes = adapterObj.GetValueOrDefault<int>("MtuSize"),
                        MaxReceiveSpeedInBitsPerSecond = adapterObj.GetValueOrDefault<long>("ReceiveLinkSpeed"),
                        MaxTransmitSpeedInBitsPerSecond = adapterObj.GetValueOrDefault<long>("TransmitLinkSpeed"),

                        PhysicalMedium = virtualAdapter ? PhysicalMedium.Virtual :
                            interfaceType switch
                            {
                                (uint)InterfaceType.IF_TYPE_ETHERNET_CSMACD => PhysicalMedium.Ethernet,
                                (uint)InterfaceType.IF_TYPE_IEEE80211 => PhysicalMedium.Wi_Fi,
                                (uint)InterfaceType.IF_TYPE_WWANPP or (uint)InterfaceType.IF_TYPE_WWANPP2 => PhysicalMedium.Mobile_Network,
                                _ => PhysicalMedium.Wi_Fi
                            }
                    }
                };

                // The virtual flag outranks the interface type when choosing PhysicalMedium, and
                // unlisted interface types map to Wi_Fi. Every adapter gets "Network Card";
                // Ethernet adds "Ethernet", Wi-Fi and mobile add "Wireless", and virtual adapters
                // get nothing more.
                networkStaticDataEx.Data.Capability.Add("Network Card");
                switch (networkStaticDataEx.Data.PhysicalMedium)
                {
                    case PhysicalMedium.Ethernet:
                        networkStaticDataEx.Data.Capability.Add("Ethernet");
                        break;
                    case PhysicalMedium.Wi_Fi:
                    case PhysicalMedium.Mobile_Network:
                        networkStaticDataEx.Data.Capability.Add("Wireless");
                        break;
                }
               
                return networkStaticDataEx;
            }
            catch (Exception ex)
            {
                // The caller logs again with the device id and skips this adapter.
                _log.Error("Failure during the collection of Network information.").Debug(ex);
                return null;
            }
        }
    }
}

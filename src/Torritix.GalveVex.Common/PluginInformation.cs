using System;
using System.Collections.Generic;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces.DataManager;

namespace Torritix.GalveVex.Common
{
    /// <summary>Ids of the data platform's plugins, per sub-agent.</summary>
    public static class PluginInformation
    {
        public static class Transmission
        {
            /// <summary>Client applications the transmission sub-agent knows from the start.</summary>
            public static readonly IEnumerable<ClientApplication> KnownApplications = new ClientApplication[0];

            public static class TransmissionManager
            {
                public static readonly Guid Guid = new Guid("{f92f513c-78cd-46ca-88a3-8dca12e24ae0}");
            }

            public static class ClientRequestHandler
            {
                public static readonly Guid Guid = new Guid("{1c7af1c7-95e9-4db4-b049-7350c2f82a2a}");
            }

            public static class DataManager
            {
                public static readonly Guid Guid = new Guid("{755fa043-3b6c-45c6-8eb5-8b5a80e0ea14}");
            }
        }
    }
}

using System.Xml.Serialization;

namespace LorveVan
{
    /// <summary>
    /// XML model of Metadata.xml: which package is applied (checksum and FILETIME timestamp) and
    /// the config files chosen from it.
    /// </summary>
    [System.Serializable]
    [XmlRoot("Metadata")]
    public class Metadata
    {
        public string ProductId { get; set; }

        public string Checksum { get; set; }

        public string Timestamp { get; set; }

        public string ConfigVersion { get; set; }

        public string VersionConfig { get; set; }

        public string DefaultConfig { get; set; }

        public string LobConfig { get; set; }

        public string PlatformConfig { get; set; }
    }
}

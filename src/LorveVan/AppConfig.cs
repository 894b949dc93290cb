using System.Collections.Generic;
using System.Xml.Serialization;

namespace LorveVan
{
    /// <summary>
    /// XML model of one app-config file: its groups of named properties and the version of the
    /// configuration package.
    /// </summary>
    [System.Serializable]
    [XmlRoot("AppConfig")]
    public class AppConfig
    {
        [XmlAttribute("ConfigVersion")]
        public string ConfigVersion { get; set; }

        [XmlElement("Group")]
        public List<Group> Groups { get; set; }
    }
}

using System.Collections.Generic;
using System.Xml.Serialization;

namespace LorveVan
{
    /// <summary>
    /// XML model of IndexConfig.xml: the product id and, per app version, the name of the version
    /// config file.
    /// </summary>
    [System.Serializable]
    [XmlRoot("IndexConfig")]
    public class IndexConfig
    {
        [XmlElement("ProductId")]
        public string ProductId { get; set; }

        [XmlElement("ConfigMap")]
        public List<ConfigMap> ConfigMaps { get; set; }
    }
}

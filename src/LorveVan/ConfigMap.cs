/*
 * Maps an XML element whose appVersion attribute and text content become two string properties.
 */
using System;
using System.Xml.Serialization;

namespace LorveVan
{
    [Serializable]
    public class ConfigMap
    {
        [XmlAttribute("appVersion")]
        public string AppVersion { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}

/*
 * XML-serializable group: a Name attribute plus one Property element per list entry, written
 * directly under the group element with no wrapper around the list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LorveVan
{
    [System.Serializable]
    public class Group
    {
        public Group() { }

        public Group(string name, List<Property> properties)
        {
            Name = name;
            Properties = properties;

        }
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlElement("Property")]
        public List<Property> Properties { get; set; }
    }
}

/*
 * XML-serializable named property carrying a single Value element, a ValueList element or both;
 * each defaults to null in the constructor, and XmlSerializer omits null elements.
 */
using System.Xml.Serialization;

namespace LorveVan
{
    [System.Serializable]
    public class Property
    {
        public Property() { }

        public Property(string name, Value value = null, ValueList valueList = null)
        {
            Name = name;
            Value = value;
            ValueList = valueList;
        }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlElement("Value")]
        public Value Value { get; set; }

        [XmlElement("ValueList")]
        public ValueList ValueList { get; set; }
    }
}

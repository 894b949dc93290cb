/*
 * XML list of values written as repeated Value elements directly inside the ValueList element,
 * with no extra wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LorveVan
{
    [System.Serializable]
    public class ValueList
    {
        public ValueList() { }
        public ValueList(List<Value> values)
        {
            Values = values;
        }

        [XmlElement("Value")]
        public List<Value> Values { get; set; }

    }
}

/*
 * XML value element whose text content is held in Text, serialized with no child elements.
 */
using System.Xml.Serialization;

namespace LorveVan
{
    [System.Serializable]
    public class Value
    {
        public Value() { }
        public Value(string text)
        {
            Text = text;
        }

        [XmlText]
        public string Text { get; set; }
    }
}

using System.Xml.Serialization;

namespace Torritix.Optimizer.Plugin.LorveVan.DisplayableElements
{
    /// <summary>
    /// One suggestion, sticky banner or URL the GUI shows, as listed in the UI*.xml files.
    /// </summary>
    public sealed class DisplayableElement
    {
        [XmlAttribute]
        public string ID { get; set; }

        /// <summary>
        /// The plugin the element belongs to.
        /// </summary>
        [XmlAttribute]
        public string Category { get; set; }

        [XmlAttribute]
        public string URL { get; set; }

        [XmlAttribute]
        public string Duration { get; set; }

        [XmlAttribute]
        public string Unit { get; set; }
    }

    public enum DisplayableElementType
    {
        Suggestion,
        StickyBanner,
        URL
    }

    public enum DisplayableElementStatus
    {
        Enabled,
        Disabled,
        Dismissed
    }
}

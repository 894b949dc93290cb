using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Optimizer.Plugin.LorveVan.DisplayableElements
{
    /// <summary>
    /// UISuggestions.xml: &lt;UISuggestions&gt;&lt;Group&gt;&lt;Suggestion ID=".." .../&gt;...
    /// </summary>
    public sealed class UISuggestions
    {
        public SuggestionGroup Group { get; set; } = new SuggestionGroup();

        public sealed class SuggestionGroup
        {
            [XmlElement("Suggestion")]
            public List<DisplayableElement> Suggestions { get; set; } = new List<DisplayableElement>();
        }
    }

    /// <summary>
    /// UIStickies.xml: &lt;UIStickies&gt;&lt;Group&gt;&lt;Sticky ID=".." .../&gt;...
    /// </summary>
    public sealed class UIStickies
    {
        public StickyGroup Group { get; set; } = new StickyGroup();

        public sealed class StickyGroup
        {
            [XmlElement("Sticky")]
            public List<DisplayableElement> Stickies { get; set; } = new List<DisplayableElement>();
        }
    }

    /// <summary>
    /// UIUrls.xml: &lt;UIUrls&gt;&lt;Group&gt;&lt;Url ID=".." URL=".."/&gt;...
    /// </summary>
    public sealed class UIUrls
    {
        public UrlGroup Group { get; set; } = new UrlGroup();

        public sealed class UrlGroup
        {
            [XmlElement("Url")]
            public List<DisplayableElement> Urls { get; set; } = new List<DisplayableElement>();
        }
    }
}

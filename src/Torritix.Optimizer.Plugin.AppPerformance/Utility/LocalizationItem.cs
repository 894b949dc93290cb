using System.Xml.Serialization;

namespace Torritix.Optimizer.Plugin.AppPerformance.Utility
{
    /// <summary>
    /// Localization contents
    /// </summary>
    [System.Serializable]
    public class LocalizationItem
    {
        /// <summary>
        /// Region setting (lang name) in string
        /// </summary>
        [XmlAttribute("lang")]
        public string Lang { get; set; }
        /// <summary>
        /// Text description for knob, knob value or knob category node
        /// </summary>
        [XmlText]
        public string Text { get; set; }

        /// <summary>
        /// Nullable constructor
        /// </summary>
        public LocalizationItem() { }

        /// <summary>
        /// Constructor with language and text.
        /// </summary>
        /// <param name="lang"></param>
        /// <param name="text"></param>
        public LocalizationItem(string lang, string text)
        {
            // XmlSerializer uses the parameterless constructor; this one is for code. Lang is
            // compared by exact, case-sensitive equality with the lowercased
            // Localization.Language, so only lowercase values match.
            Lang = lang;
            Text = text;
        }
    }
}

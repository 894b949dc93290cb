using System;
using System.Xml.Serialization;
using Torritix.Optimizer.Plugin.AppPerformance.KnobSettings;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>
    /// A group of knob settings of one kind inside a profile. OwningProfile is not stored; the
    /// store sets it again when it loads the profile.
    /// </summary>
    [Serializable]
    public class Policy
    {
        [XmlAttribute("Guid")]
        public Guid Guid { get; set; }

        [XmlAttribute("Name")]
        public String Name { get; set; }

        [XmlAttribute("Type")]
        public PolicyType Type { get; set; }

        [XmlAttribute("OwningProfileType")]
        public ProfileType OwningProfileType { get; set; }

        [XmlIgnore]
        public Profile OwningProfile { get; set; }

        [XmlElement("KnobAction")]
        public KnobAction KnobAction { get; set; }
    }
}

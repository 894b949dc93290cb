using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Torritix.Optimizer.Plugin.AppPerformance.Utility;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>
    /// A profile: the knobs its policies set for the process it names. Stored as XML by
    /// ProfileStore; the execution state, the enabled flag, the reboot flag and the retry count
    /// belong to the running service and are not stored.
    /// </summary>
    [Serializable]
    [XmlRoot("Profile")]
    public class Profile
    {
        [XmlAttribute("Guid")]
        public Guid Guid { get; set; }

        [XmlAttribute("Type")]
        public ProfileType Type { get; set; }

        /// <summary>
        /// The lower value ranks first (see ProfileComparer).
        /// </summary>
        [XmlAttribute("Priority")]
        public Int32 Priority { get; set; }

        [XmlArray("Names")]
        [XmlArrayItem("Name")]
        public List<LocalizationItem> Names { get; set; } = new List<LocalizationItem>();

        [XmlArray("Descriptions")]
        [XmlArrayItem("Description")]
        public List<LocalizationItem> Descriptions { get; set; } = new List<LocalizationItem>();

        /// <summary>
        /// The executable's file name, for example "app.exe"; null for the snapshot.
        /// </summary>
        [XmlElement("Process")]
        public String Process { get; set; }

        [XmlArray("PolicyGuids")]
        [XmlArrayItem("Guid")]
        public List<Guid> PolicyGuids { get; set; } = new List<Guid>();

        [XmlArray("Policies")]
        [XmlArrayItem("Policy")]
        public List<Policy> Policies { get; set; } = new List<Policy>();

        [XmlIgnore]
        public ProfileExecutionState ExecutionState { get; set; }

        /// <summary>
        /// Null until read from the profile's metadata.
        /// </summary>
        [XmlIgnore]
        public Boolean? IsEnabled { get; set; }

        [XmlIgnore]
        public Boolean NeedsReboot { get; set; }

        [XmlIgnore]
        public Int32 Retried { get; set; }
    }
}

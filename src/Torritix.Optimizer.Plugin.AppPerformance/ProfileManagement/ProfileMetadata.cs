/*
 * XML-serialised per-profile record kept by the metadata store; State is the value
 * ProfileController.IsEnabled reads and caches on a profile.
 */
using System;
using System.Xml.Serialization;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>
    /// Metadata store entry. Used to store AppPerformance-specific data for a profile
    /// </summary>
    [Serializable]
    [XmlRoot("ProfileMetadata")]
    public sealed class ProfileMetadata
    {
        [XmlAttribute("ProfileGuid")]
        public Guid ProfileGuid { get; set; }

        [XmlAttribute("State")]
        public Boolean State { get; set; }

        [XmlAttribute("ScoreCalculated")]
        public Boolean ScoreCalculated { get; set; }

        /// <summary>
        /// Name defaults to an empty string, so a fresh entry never has a null Name, while
        /// ProcessName and ProcessPath start null.
        /// </summary>
        [XmlAttribute("Name")]
        public String Name { get; set; } = String.Empty;

        [XmlElement("ProcessName")]
        public String ProcessName { get; set; }

        [XmlElement("ProcessPath")]
        public String ProcessPath { get; set; }

        [XmlElement("SimulatedData")]
        public ProfileSimulatedData SimulatedData { get; set; }
    }
}

/*
 * XML-serialisable simulation result for a profile: before and after scores plus hyper-threading
 * and CPU workload figures, carried by ProfileMetadata as its SimulatedData element.
 */
using System;
using System.Xml.Serialization;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    [Serializable]
    public sealed class ProfileSimulatedData
    {
        /// <summary>
        /// Both scores start as new ProfileScore objects with Runs 0 and scores -1, so neither is
        /// null on a fresh instance.
        /// </summary>
        [XmlElement("BeforeScore")]
        public ProfileScore BeforeScore { get; set; } = new ProfileScore();

        [XmlElement("AfterScore")]
        public ProfileScore AfterScore { get; set; } = new ProfileScore();

        [XmlAttribute("HTValid")]
        public bool HTValid { get; set; }

        [XmlAttribute("HT")]
        public Double HT { get; set; }

        [XmlAttribute("ThreadMultiplier")]
        public Int32 ThreadMultiplier { get; set; }

        [XmlAttribute("AvgCpuUtilization")]
        public Double AvgCpuUtilization { get; set; }

        [XmlAttribute("WorkloadType")]
        public Int32 WorkloadType { get; set; }
    }
}

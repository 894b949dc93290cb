/*
 * XML-serialisable run count with CPU and storage scores, used for the before and after results in
 * ProfileSimulatedData.
 */
using System;
using System.Xml.Serialization;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    [Serializable]
    public class ProfileScore
    {
        [XmlElement("Runs")]
        public Int32 Runs { get; set; }

        /// <summary>
        /// -1 is the default for both scores, in the property initializers and in the constructor's
        /// optional arguments.
        /// </summary>
        [XmlElement("CpuScore")]
        public Int32 CpuScore { get; set; } = -1;

        [XmlElement("StorageScore")]
        public Int32 StorageScore { get; set; } = -1;

        public ProfileScore() { }

        public ProfileScore(Int32 runs, Int32 cpuScore = -1, Int32 storageScore = -1)
        {
            this.Runs = runs;
            this.CpuScore = cpuScore;
            this.StorageScore = storageScore;
        }
    }
}

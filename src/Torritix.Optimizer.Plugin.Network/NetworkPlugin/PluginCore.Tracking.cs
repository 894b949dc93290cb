/*
 * Plain data holder for one notification event: four identifying strings plus start, stop and
 * duration times. Nothing here derives Duration from the other two.
 */
using System;
using System.Runtime.Serialization.Json;

namespace NetworkPlugin
{
    public class ECNotificationEventTracker
    {
        public string Namespace { get; set; }
        public string Category { get; set; }
        public string Type { get; set; }
        public string Application { get; set; }


        public DateTime Time_start { get; set; }
        public DateTime Time_stop { get; set; }
        public TimeSpan Duration { get; set; }
    }


} // namespace NetworkPlugin

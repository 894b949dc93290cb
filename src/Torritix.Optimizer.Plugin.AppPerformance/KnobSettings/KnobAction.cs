using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Optimizer.Plugin.AppPerformance.KnobSettings
{
    /// <summary>
    /// The knob values a policy sets, in order.
    /// </summary>
    [Serializable]
    public class KnobAction
    {
        [XmlElement("Set")]
        public List<KnobActionSet> Set { get; set; }
    }

    /// <summary>
    /// One knob (a KnobProxy knob name such as "Graphics.NvidiaVSync") and the value to set.
    /// </summary>
    [Serializable]
    public class KnobActionSet
    {
        [XmlAttribute("Name")]
        public String Name { get; set; }

        [XmlAttribute("Value")]
        public String Value { get; set; }
    }
}

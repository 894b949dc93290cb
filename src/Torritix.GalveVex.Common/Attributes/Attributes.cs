using System;
using Torritix.Client.Framework.Common.Annotations;

namespace Torritix.GalveVex.Common.Attributes
{
    /// <summary>Identifies a data-platform plugin class.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DtpPluginAttribute : PluginAttribute
    {
        public DtpPluginAttribute(string id, string name, string description) : base(id, name)
        {
            Description = description;
        }

        public string Description { get; }
    }

    /// <summary>Marks a plugin published by the data platform itself.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DtpPublisherAttribute : Attribute
    {
    }

    /// <summary>Marks the method of a collector plugin that collects its datatype.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CollectionMethodAttribute : Attribute
    {
    }
}

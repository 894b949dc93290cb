using System;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// Identifies a plugin class: exactly one on each Plugin&lt;T&gt; (see PluginMetadata).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PluginInfoAttribute : Attribute
    {
        public string Id { get; }

        public string Name { get; }

        public string Version { get; set; }

        public string Description { get; set; }

        public PluginInfoAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}

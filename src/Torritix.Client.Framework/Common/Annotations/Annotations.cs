using System;

namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>Group that decides when a plugin starts relative to the others.</summary>
    public enum PluginOrderGroupType
    {
        Default,
        UserProcessAgnostic,
        ControlCenterItemAction,
        AfterCore,
        ListenerOrder
    }

    /// <summary>Where a console plugin shows.</summary>
    public enum Category
    {
        ViewPage,
        P,
        Technical,
        Internal,
        DeviceIdentity
    }

    /// <summary>Identifies a plugin class.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name) : this(id, name, PluginOrderGroupType.Default)
        {
        }

        public PluginAttribute(string id, string name, PluginOrderGroupType orderGroup)
        {
            Id = id;
            Name = name;
            OrderGroup = orderGroup;
        }

        public string Id { get; }
        public string Name { get; }
        public PluginOrderGroupType OrderGroup { get; }
        public string Version { get; set; }
        public Category Category { get; set; }
    }

    /// <summary>Names a plugin (by id) that must start before the plugin carrying this attribute.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }
        public string Version { get; set; }

        /// <summary>The required plugin may come from elsewhere (another agent) and later.</summary>
        public bool AllowDynamicResolving { get; set; }
    }

    /// <summary>Interfaces of a plugin that the agent offers to elevated clients.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PublishedInterfaceAttribute : Attribute
    {
        public PublishedInterfaceAttribute(params Type[] interfaces)
        {
            Interfaces = interfaces;
        }

        public Type[] Interfaces { get; }
    }

    /// <summary>Interfaces of a plugin that the agent offers to clients in user sessions.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PublishedUnelevatedInterfaceAttribute : Attribute
    {
        public PublishedUnelevatedInterfaceAttribute(params Type[] interfaces)
        {
            Interfaces = interfaces;
        }

        public Type[] Interfaces { get; }
    }

    /// <summary>Types a plugin exchanges with its dependencies.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DependencyKnownTypesAttribute : Attribute
    {
        public DependencyKnownTypesAttribute(params Type[] types)
        {
            Types = types;
        }

        public Type[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DescriptorAttribute : Attribute
    {
        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PublisherAttribute : Attribute
    {
        public string Name { get; set; }
        public string Website { get; set; }
        public string Support { get; set; }
    }
}

// Stands in for the WMI.NET Provider Extension 2.0 types of System.Core
// (System.Management.Instrumentation) that Mono's System.Core lacks: the attributes that mark the
// provider's WMI classes and the exception a provider throws for an instance that does not exist.
// On Windows WMI reads the real attributes; here only stubs/WmiHost calls the provider.
using System;

namespace System.Management.Instrumentation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class ManagementEntityAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class ManagementKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ManagementProbeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ManagementEnumeratorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class ManagementBindAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ManagementTaskAttribute : Attribute
    {
    }

    public class InstanceNotFoundException : Exception
    {
        public InstanceNotFoundException()
        {
        }

        public InstanceNotFoundException(string message)
            : base(message)
        {
        }
    }
}

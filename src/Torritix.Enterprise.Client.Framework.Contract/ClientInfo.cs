using System;

namespace Torritix.Enterprise.Client.Framework.Contract
{
    /// <summary>
    /// Name and version an external client gives when it connects.
    /// </summary>
    public sealed class ClientInfo
    {
        public string Name { get; }

        public Version Version { get; }

        public ClientInfo(string name, Version version)
        {
            Name = name;
            Version = version;
        }

        public override string ToString()
        {
            return Name + " " + Version;
        }
    }
}

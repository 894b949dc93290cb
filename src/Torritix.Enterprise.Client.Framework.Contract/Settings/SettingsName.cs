using System;

namespace Torritix.Enterprise.Client.Framework.Contract.Settings
{
    /// <summary>
    /// A dotted settings name such as "IAudio.State": the contract name first, then the path of
    /// the setting inside it.
    /// </summary>
    public sealed class SettingsName : IEquatable<SettingsName>
    {
        private readonly string _Name;
        private readonly string[] _Parts;

        public SettingsName(string name)
        {
            _Name = name ?? throw new ArgumentNullException(nameof(name));
            _Parts = name.Split('.');
        }

        public int PartCount => _Parts.Length;

        public string this[int index] => _Parts[index];

        public string FirstPart => _Parts[0];

        public string LastPart => _Parts[_Parts.Length - 1];

        public static implicit operator SettingsName(string name)
        {
            return name == null ? null : new SettingsName(name);
        }

        public static implicit operator string(SettingsName name)
        {
            return name?._Name;
        }

        public bool Equals(SettingsName other)
        {
            return other != null && _Name == other._Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SettingsName);
        }

        public override int GetHashCode()
        {
            return _Name.GetHashCode();
        }

        public override string ToString()
        {
            return _Name;
        }
    }
}

using System;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// Keeps setting values by name.
    /// </summary>
    public abstract class ConfigStorage
    {
        /// <summary>
        /// False when nothing is stored under the name; otherwise the value as the given type.
        /// </summary>
        public abstract bool TryRead(string name, Type type, out object value);

        public abstract void Write(string name, object value);

        public abstract void Remove(string name);
    }
}

using System;

namespace Torritix.Obviria.Configuration.Selector
{
    /// <summary>
    /// Decides which storages a config class reads from and writes to.
    /// </summary>
    public abstract class ConfigSelector
    {
        public abstract bool TryRead(string name, Type type, out object value);

        public abstract void Write(string name, object value);

        public abstract void Remove(string name);
    }
}

using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// Keeps the values for the life of the process.
    /// </summary>
    public sealed class InMemoryStorage : ConfigStorage
    {
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        public override bool TryRead(string name, Type type, out object value)
        {
            lock (_Values)
            {
                var found = _Values.TryGetValue(name, out value);
                value = ValueConverter.Convert(value, type);
                return found;
            }
        }

        public override void Write(string name, object value)
        {
            lock (_Values)
            {
                _Values[name] = value;
            }
        }

        public override void Remove(string name)
        {
            lock (_Values)
            {
                _Values.Remove(name);
            }
        }
    }
}

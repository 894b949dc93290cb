using System;
using Torritix.Obviria.Configuration.Storage;

namespace Torritix.Obviria.Configuration.Selector
{
    /// <summary>
    /// Reads from the first storage that holds the value and writes to the last: earlier storages
    /// (a policy, say) win over the last one, which keeps what is written. Removing a value takes it
    /// from the last storage only.
    /// </summary>
    public sealed class FirstReadLastWriteSelector : ConfigSelector
    {
        private readonly ConfigStorage[] _Storages;

        public FirstReadLastWriteSelector(params ConfigStorage[] storages)
        {
            if (storages == null || storages.Length == 0)
            {
                throw new ArgumentException("At least one storage is needed.", nameof(storages));
            }
            this._Storages = storages;
        }

        public override bool TryRead(string name, Type type, out object value)
        {
            foreach (var storage in _Storages)
            {
                if (storage.TryRead(name, type, out value))
                {
                    return true;
                }
            }
            value = null;
            return false;
        }

        public override void Write(string name, object value)
        {
            _Storages[_Storages.Length - 1].Write(name, value);
        }

        public override void Remove(string name)
        {
            _Storages[_Storages.Length - 1].Remove(name);
        }
    }
}

using System;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Watches the values of a registry key and raises <see cref="Changed"/> when they change (a
    /// value set, changed or deleted, the key created or deleted). Mono's registry tells no change,
    /// so the watcher compares the key's values every second.
    /// </summary>
    public class RegistryWatcher
    {
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(1);

        private readonly RegistryKey _hive;
        private readonly string _subKeyPath;
        private Timer _timer;
        private string _values;

        public RegistryWatcher(RegistryKey hive, string subKeyPath)
        {
            _hive = hive;
            _subKeyPath = subKeyPath;
        }

        public event EventHandler Changed;

        public void Start()
        {
            _values = ReadValues();
            _timer = new Timer(state => Compare(), null, Interval, Interval);
        }

        public void Stop() => _timer?.Dispose();

        private void Compare()
        {
            string values = ReadValues();
            if (values != _values)
            {
                _values = values;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The key's values as text; null when the key does not exist or cannot be read.</summary>
        private string ReadValues()
        {
            try
            {
                using (RegistryKey key = _hive.OpenSubKey(_subKeyPath))
                {
                    return key == null ? null : string.Join("\n", key.GetValueNames().OrderBy(name => name).Select(name => name + "=" + key.GetValue(name)));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

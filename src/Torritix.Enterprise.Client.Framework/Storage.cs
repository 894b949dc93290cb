using Microsoft.Win32;
using Torritix.Enterprise.Client.Framework.Agent;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// What a plugin and its add-ons reach of the host: the plugin manager, and (static, for
    /// code that has no plugin at hand) the registry by full path.
    /// </summary>
    public sealed class Storage
    {
        private readonly IPluginStorage _PluginStorage;

        internal Storage(IPluginStorage pluginStorage)
        {
            _PluginStorage = pluginStorage;
        }

        public IPluginManager GetPluginManager()
        {
            return _PluginStorage.GetPluginManager();
        }

        /// <summary>
        /// Registry values by full path (HKEY_LOCAL_MACHINE\Key\Value).
        /// </summary>
        public static class Registry
        {
            public static bool KeyExists(string fullPath) => Obviria.FrameworkCore.Storage.Registry.KeyExists(fullPath);

            public static void CreateKey(string fullPath) => Obviria.FrameworkCore.Storage.Registry.CreateKey(fullPath);

            public static object GetValue(string fullPath, object defaultValue) => Obviria.FrameworkCore.Storage.Registry.GetValue(fullPath, defaultValue);

            public static void SetValue(string fullPath, object value, RegistryValueKind valueKind) => Obviria.FrameworkCore.Storage.Registry.SetValue(fullPath, value, valueKind);
        }
    }
}

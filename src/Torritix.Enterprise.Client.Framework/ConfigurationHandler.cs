using System.IO;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Obviria.Configuration;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// Gives a plugin's configuration class T the values of the product's environment file
    /// Environment\[T].cfg, held in memory; without the file T keeps its defaults.
    /// </summary>
    public class ConfigurationHandler<T> : IConfigurationHandler
        where T : Config<T>
    {
        public void OnCreate(string contractName)
        {
            var path = Path.Combine(ApplicationData.EnvironmentFolder, typeof(T).Name + ".cfg");
            if (File.Exists(path))
            {
                Serialization.Xml.ConfigureInMemoryStorage<T>(path);
            }
        }

        public void OnDispose()
        {
            ConfigManager.ResetAll(typeof(T), true);
        }
    }
}

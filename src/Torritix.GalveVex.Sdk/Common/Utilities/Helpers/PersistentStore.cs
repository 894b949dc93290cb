using Torritix.Client.Framework.Agent;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    /// Named strings kept across restarts, in the PersistentStore key under the agent's product key
    /// (HKEY_LOCAL_MACHINE\SOFTWARE\Torritix without an agent).
    /// </summary>
    public class PersistentStore
    {
        private readonly IDtpLog _log;
        private readonly IConfigurationManager _configuration = new ConfigurationManager();
        private readonly string _key = (AgentInstance.Current?.RegKeyAppProduct.Name ?? @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix") + @"\PersistentStore";

        public PersistentStore(IDtpLog log)
        {
            _log = log;
        }

        /// <summary>The stored string, or null.</summary>
        public string GetValue(string name) => _configuration.GetValue(_key, name, null) as string;

        public void SetValue(string name, string value)
        {
            _configuration.SetValue(_key, name, value);
            _log?.Trace($"Stored {name}");
        }
    }
}

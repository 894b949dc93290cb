using System;
using System.Collections.Generic;

namespace Torritix.UnifiedAgent.Common
{
    /// <summary>
    /// How an agent decides whether a plugin assembly may be loaded. Both schemas require a valid
    /// Authenticode signature whose signer certificate is in one of the configured stores and whose
    /// hash is listed in the valid hashes.
    /// </summary>
    public enum PluginValidationSchema
    {
        /// <summary>The signer is accepted by its certificate hash.</summary>
        CertificateHash,

        /// <summary>The signer must also chain to a trusted root.</summary>
        TrustedSigner
    }

    /// <summary>
    /// Settings of an agent program, read by the agent while it runs.
    /// </summary>
    public interface IUnifiedAgentConfig
    {
        Guid AgentGuid { get; }
        Guid UserProcessMutexGuid { get; }
        string AgentDataDirectory { get; }
        string LogRootFolder { get; }
        string LogDirectory { get; }
        string LogPrefixName { get; }
        string ProductName { get; }
        string ProductVersion { get; }
        string ServiceName { get; }
        string[] PluginWildcards { get; }
        List<Guid> PluginsToPublish { get; }
        bool AllowUnelevatedExecution { get; }
        PluginValidationSchema PluginValidationSchema { get; }
        string[] CertificateStores { get; }
        string[] ValidCertificateHashes { get; }
    }

    /// <summary>
    /// Settings of an agent program, filled by the program's Main.
    /// </summary>
    public class UnifiedAgentConfig : IUnifiedAgentConfig
    {
        public UnifiedAgentConfig(Guid agentGuid, Guid userProcessMutexGuid)
        {
            AgentGuid = agentGuid;
            UserProcessMutexGuid = userProcessMutexGuid;
        }

        /// <summary>Identifies the agent; stable across releases.</summary>
        public Guid AgentGuid { get; }

        /// <summary>Names the mutex of the agent's user process.</summary>
        public Guid UserProcessMutexGuid { get; }

        public string AgentDataDirectory { get; set; }

        /// <summary>Folder whose Logs subfolder holds the log when <see cref="LogDirectory"/> is not set.</summary>
        public string LogRootFolder { get; set; }

        public string LogDirectory { get; set; }

        /// <summary>File name of the log, without its extension.</summary>
        public string LogPrefixName { get; set; }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public string ServiceName { get; set; }

        /// <summary>File patterns of the plugin assemblies, looked up in the agent's own folder.</summary>
        public string[] PluginWildcards { get; set; }

        /// <summary>Plugins (by id) whose published interfaces the agent offers to its clients.</summary>
        public List<Guid> PluginsToPublish { get; set; }

        /// <summary>When false the agent refuses to run without administrator rights.</summary>
        public bool AllowUnelevatedExecution { get; set; } = true;

        public PluginValidationSchema PluginValidationSchema { get; set; }

        /// <summary>Local machine certificate stores that must hold a plugin's signer.</summary>
        public string[] CertificateStores { get; set; }

        /// <summary>SHA-1 hashes (thumbprints) of the accepted signer certificates.</summary>
        public string[] ValidCertificateHashes { get; set; }
    }
}

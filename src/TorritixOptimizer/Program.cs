using System;
using System.Diagnostics;
using System.Reflection;
using Torritix.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.GalveVex.Sdk.Common;
using Torritix.UnifiedAgent.Common;

namespace Torritix.Optimizer.Service
{
    public static class Program
    {
        /// <summary>
        /// Identifies the agent and must stay stable across releases; the second GUID names the
        /// mutex of the user process.
        /// </summary>
        private static readonly Guid UniqueAgentGuid = new Guid("{6F1B5E0A-4C1D-4D7B-9A55-3B7E2C9D8F10}");
        private static readonly Guid UserProcessMutexGuid = new Guid("{0D4E6A2B-7F38-4B1C-A2E9-5C6B8D7F9E21}");

        /// <summary>The process name the WMI provider looks for.</summary>
        public const string ServiceName = "TorritixOptimizer";

        /// <summary>HKLM\SOFTWARE\TORRITIX\TorritixOptimizer\Logs\DebugMode: non-zero logs Debug too.</summary>
        private const string DebugModeValue = @"HKEY_LOCAL_MACHINE\SOFTWARE\TORRITIX\TorritixOptimizer\Logs\DebugMode";

        private static void Main(string[] args)
        {
            Log.Configure(Convert.ToInt32(Storage.Registry.GetValue(DebugModeValue, 0)));
            using (var agent = new Agent(CreateConfig()))
            {
                agent.DynamicValueSet("args", args);
                agent.Run();
            }
        }

        /// <summary>
        /// The agent loads its plugins (the bootstrap and the framework plugins) from this
        /// assembly and the framework's auto-update plugin (which the Update plugin brings), if
        /// signed by a listed certificate that the Trust store holds.
        /// </summary>
        public static UnifiedAgentConfig CreateConfig()
        {
            return new UnifiedAgentConfig(UniqueAgentGuid, UserProcessMutexGuid)
            {
                AgentDataDirectory = ApplicationData.LocalFolder,
                LogRootFolder = ApplicationData.LocalFolder,
                LogPrefixName = ServiceName + ".Agent",
                ProductName = ServiceName,
                ProductVersion = FileVersionInfo.GetVersionInfo(typeof(Program).Assembly.Location).FileVersion,
                ServiceName = ServiceName,
                PluginWildcards = new[] { ServiceName + ".exe", "Torritix.Client.Framework.AutoUpdate.dll" },
                PluginValidationSchema = PluginValidationSchema.CertificateHash,
                CertificateStores = new[] { CommonValues.TorritixTrustCertificateStore },
                ValidCertificateHashes = CommonValues.ValidCertificateHashes
            };
        }
    }
}

/*
 * Starts the DthProxy agent host. It builds a UnifiedAgentConfig with two fixed GUIDs, a shared
 * data and log folder, product and service names, plugin file patterns, one plugin GUID to
 * publish, and certificate-hash plugin validation. It then creates an Agent from that config,
 * stores the command-line arguments on it and runs it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Sdk.ClientCoreExtensions;
using Torritix.GalveVex.Sdk.Common;
using Torritix.UnifiedAgent.Common;

namespace Torritix.Optimizer.DthProxy
{
    internal class Program
    {
        private static readonly Guid UniqueAgentGuid = new("{EE25FC54-E85C-43E7-8CEE-4A3AD06B8A79}");

        private static readonly Guid UserProcessMutexGuid = new("{BF5A881B-29C6-448A-ADAF-A8C2A9B7D542}");

        /// <summary>
        /// If the registry value is missing, the empty default drops out of Path.Combine, so data
        /// lands directly under CommonApplicationData\TorritixOptimizer.
        /// </summary>
        private static readonly string dataRootFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), RegistryHelper.GetRegKeyString("SOFTWARE\\Torritix\\TorritixOptimizer", "DataFolderName", string.Empty), "TorritixOptimizer");

        /// <summary>
        /// Besides naming the product, this value is reused as the log file prefix in Main.
        /// </summary>
        private const string ProductName = "Torritix.Optimizer.DthProxy";
        const string ServiceName = "Torritix.Optimizer.DthProxy";

        /// <summary>
        /// Main returns only after agent.Run returns.
        /// </summary>
        private static void Main(string[] args)
        {
            // Agent data and logs share one folder. ProductVersion is read from the file version
            // of the running assembly. Plugins are found by the wildcard patterns and must pass a
            // certificate-hash check against the listed store and hashes.
            var config = new UnifiedAgentConfig(UniqueAgentGuid, UserProcessMutexGuid)
            {
                AgentDataDirectory = dataRootFolder,
                LogRootFolder = dataRootFolder,
                ProductName = ProductName,
                ProductVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion,
                ServiceName = ServiceName,
                LogPrefixName = ProductName,

                PluginWildcards = new string[]
                {
                    "Torritix.Client.Framework.Plugin.*.dll",
                    "Torritix.UnifiedAgent.*.dll",
                    "DtpProxyPlugin.dll",
                    "Torritix.GalveVex.Instrumentation.Sdk.dll",
                    "Torritix.GalveVex.Analytics.Sdk.dll"
                },

                PluginsToPublish = new List<Guid>()
                {
                    new Guid("{57DE4E9E-D516-483A-9993-2DC7F9B7B81E}")
                },

                PluginValidationSchema = PluginValidationSchema.CertificateHash,
                CertificateStores = new string[] { CommonValues.TorritixTrustCertificateStore },
                ValidCertificateHashes = CommonValues.ValidCertificateHashes
            };

            // The using block disposes the agent once Run returns or throws.
            using (var agent = new Agent(config))
            {
                // The arguments are stored under the key "args" before Run, so they exist on the
                // agent while it runs.
                agent.DynamicValueSet("args", args);
                agent.Run();
            }
        }
    }
}

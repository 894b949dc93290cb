using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Sdk.Common;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace Torritix.Client.Framework.Agent.Tests
{
    /// <summary>
    /// Runs the agent as 009's Main sets it up, on plugins laid in the agent's folder (the test folder).
    /// </summary>
    public class AgentTests : IDisposable
    {
        private const string SignedPlugin = "Torritix.Client.Framework.Plugin.AgentTest.dll";
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string _logDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly List<string> _calls = new List<string>();
        private readonly List<string> _events = new List<string>();

        static AgentTests()
        {
            // What the README's certmgr command does.
            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(Folder, "TestSigning.cer")));
            store.Close();
        }

        public void Dispose() => Directory.Delete(_logDirectory, true);

        [Fact]
        public void SignedPluginsStartInRequiredOrderAndStopInReverse()
        {
            string log = RunAgent(SignedPlugin);

            Assert.Equal(new[] { "start RequiredPlugin", "start RequiringPlugin", "stop RequiringPlugin", "stop RequiredPlugin" }, _calls);
            Assert.Equal(new[] { "started RequiredPlugin RequiringPlugin", "stopped RequiringPlugin RequiredPlugin" }, _events);
            Assert.Contains("Agent stopped", log);
        }

        [Theory]
        [InlineData(false, "it is not signed")]
        [InlineData(true, "its signature does not verify (the file was changed after it was signed)")]
        public void UnsignedOrChangedCopyIsRefused(bool keepSignature, string reason)
        {
            byte[] image = File.ReadAllBytes(Path.Combine(Folder, SignedPlugin));
            int securityDirectory = BitConverter.ToInt32(image, 0x3c) + 24 + 96 + 4 * 8;
            int table = BitConverter.ToInt32(image, securityDirectory);
            if (keepSignature)
            {
                image[table / 2] ^= 1;
            }
            else
            {
                Array.Clear(image, securityDirectory, 8);
                Array.Resize(ref image, table);
            }

            string copy = Path.Combine(Folder, "Torritix.Client.Framework.Plugin.Copy.dll");
            File.WriteAllBytes(copy, image);
            try
            {
                string log = RunAgent("Torritix.Client.Framework.Plugin.Copy.dll");

                Assert.Empty(_calls);
                Assert.Empty(_events);
                Assert.Contains($"Refused plugin assembly {copy}: {reason}", log);
                Assert.Contains("No plugin matching", log);
            }
            finally
            {
                File.Delete(copy);
            }
        }

        /// <summary>Runs an agent until it has started its plugins; returns its log.</summary>
        private string RunAgent(string wildcard)
        {
            var config = new UnifiedAgentConfig(Guid.NewGuid(), Guid.NewGuid())
            {
                LogRootFolder = _logDirectory,
                ProductName = "AgentTests",
                PluginWildcards = new[] { wildcard },
                PluginValidationSchema = PluginValidationSchema.CertificateHash,
                CertificateStores = new[] { CommonValues.TorritixTrustCertificateStore },
                ValidCertificateHashes = CommonValues.ValidCertificateHashes
            };
            using (var agent = new Agent(config))
            {
                agent.DynamicValueSet("calls", _calls);
                agent.PluginManager.PluginsStarted += (s, e) => _events.Add("started " + Names(e));
                agent.PluginManager.PluginsStopped += (s, e) => _events.Add("stopped " + Names(e));
                agent.Stop();
                agent.Run();
            }

            return File.ReadAllText(Path.Combine(_logDirectory, "Logs", "AgentTests.log"));
        }

        private static string Names(PluginsChangedEventArgs e) => string.Join(" ", e.ChangedPlugins.Select(p => ((IAgentPlugin)p).GetAgentPluginInfo().PluginName));
    }
}

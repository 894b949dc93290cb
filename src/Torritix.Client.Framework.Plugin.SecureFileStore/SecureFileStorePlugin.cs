using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Exceptions.DataManager;

namespace Torritix.Client.Framework.Plugin.SecureFileStore
{
    /// <summary>
    /// The agent's secure file store: each kept file is &lt;id&gt;.dat in the SecureFileStore folder of
    /// the agent's data folder, holding its expiry (UTC ticks) and then its contents protected with
    /// the machine's data protection key (the id is the entropy). Expired files are removed when the
    /// plugin starts and when they are asked for. A client gets a plain copy in its own folder under
    /// <see cref="KnownFolders.Clients"/>.
    /// </summary>
    [Plugin(PluginId, PluginName, Version = PluginVersion)]
    [Descriptor(Description = PluginDescription)]
    public sealed class SecureFileStorePlugin : IAgentPlugin, ISecureFileStorePlugin
    {
        private const string PluginId = "{c073f24f-5935-4be4-a5ad-ae7233b8e554}";
        private const string PluginName = "Secure File Store Plugin";
        private const string PluginVersion = "2.1.9.7434";
        private const string PluginDescription = "Keeps files protected for a time";

        private readonly ILog _log;
        private readonly string _folder;

        public SecureFileStorePlugin(IAgent agent)
        {
            _log = agent.CreateLogger("SecFile", typeof(SecureFileStorePlugin));
            _folder = Path.Combine(agent.AgentDataDirectory ?? AppDomain.CurrentDomain.BaseDirectory, "SecureFileStore");
        }

        public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo
        {
            PluginName = PluginName,
            PluginGuid = new Guid(PluginId),
            PluginVersion = PluginVersion,
            PluginApiVersion = PluginVersion,
            PluginDescription = PluginDescription,
            PluginEnabled = true
        };

        public void OnStartPlugin()
        {
            Directory.CreateDirectory(_folder);
            foreach (string file in Directory.GetFiles(_folder, "*.dat"))
            {
                if (ReadExpiry(file) <= DateTimeOffset.UtcNow)
                {
                    File.Delete(file);
                    _log.Info($"Removed expired file {Path.GetFileName(file)}");
                }
            }
        }

        public void OnStopPlugin()
        {
        }

        public Task StoreFileAsync(SecureFileId id, string filePath, TimeSpan retention, CancellationToken ct) => Run(() =>
        {
            byte[] contents = ProtectedData.Protect(File.ReadAllBytes(filePath), Entropy(id), DataProtectionScope.LocalMachine);
            string path = PathOf(id);
            string written = path + ".new";
            using (var stream = new BinaryWriter(File.Create(written)))
            {
                stream.Write((DateTimeOffset.UtcNow + retention).UtcTicks);
                stream.Write(contents);
            }

            File.Delete(path);
            File.Move(written, path);
            _log.Debug($"Stored {id} for {retention}");
        });

        public Task<(string FilePath, DateTimeOffset Expiration)> RetrieveFileAsync(SecureFileId id, ClientAppId clientAppId, CancellationToken ct) => Run(() =>
        {
            string path = PathOf(id);
            byte[] stored = File.ReadAllBytes(path);
            var expiration = new DateTimeOffset(BitConverter.ToInt64(stored, 0), TimeSpan.Zero);
            if (expiration <= DateTimeOffset.UtcNow)
            {
                File.Delete(path);
                throw new DataStoreException($"The file {id} has expired");
            }

            var protectedContents = new byte[stored.Length - sizeof(long)];
            Buffer.BlockCopy(stored, sizeof(long), protectedContents, 0, protectedContents.Length);
            byte[] contents = ProtectedData.Unprotect(protectedContents, Entropy(id), DataProtectionScope.LocalMachine);
            string clientFolder = Path.Combine(KnownFolders.Clients, clientAppId.ToString());
            Directory.CreateDirectory(clientFolder);
            string copy = Path.Combine(clientFolder, Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllBytes(copy, contents);
            return (copy, expiration);
        });

        public Task RemoveFileAsync(SecureFileId id, CancellationToken ct) => Run(() =>
        {
            File.Delete(PathOf(id));
            _log.Debug($"Removed {id}");
        });

        private string PathOf(SecureFileId id) => Path.Combine(_folder, id.Value.ToString("N") + ".dat");

        private static byte[] Entropy(SecureFileId id) => Encoding.UTF8.GetBytes(id.ToString());

        private static DateTimeOffset ReadExpiry(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                return new DateTimeOffset(reader.ReadInt64(), TimeSpan.Zero);
            }
        }

        /// <summary>Runs the work; its file and protection failures come back as DataStoreException.</summary>
        private static Task Run(Action work) => Run(() =>
        {
            work();
            return true;
        });

        private static Task<T> Run<T>(Func<T> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is CryptographicException)
            {
                return Task.FromException<T>(new DataStoreException(e));
            }
            catch (DataStoreException e)
            {
                return Task.FromException<T>(e);
            }
        }
    }
}

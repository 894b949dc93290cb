using Torritix.Obviria.Logger;
using Torritix.Optimizer.Plugin.AppPerformance.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>
    /// The profile store: one XML file per profile, &lt;plugin data folder&gt;\Profiles\&lt;guid&gt;.xml,
    /// the installed profiles and those the plugin saves (the system snapshot), all kept in memory
    /// after Initialize.
    /// </summary>
    internal sealed class ProfileStore : IProfileStore
    {
        [ExcludeFromCodeCoverage]
        public static IProfileStore Instance { get { return _Instance.Value; } }

        private const string PROFILE_DIRECTORY = "Profiles";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ProfileStore));

        private static readonly Lazy<IProfileStore> _Instance = new Lazy<IProfileStore>(() => new ProfileStore(ApplicationData.PluginDataFolder));

        private readonly XmlSerializer _Serializer = new XmlSerializer(typeof(Profile));

        private readonly string _ProfilesDirectoryPath;

        private readonly Dictionary<Guid, Profile> _GuidProfileMap = new Dictionary<Guid, Profile>();

        private readonly object _LockObj = new object();

        public event ProfileDeletedHandler ProfileDeletedEvent;

        internal ProfileStore(string pluginDataFolder)
        {
            _ProfilesDirectoryPath = Path.Combine(pluginDataFolder, PROFILE_DIRECTORY);
        }

        /// <summary>
        /// Loads every profile file; a file that does not read as a profile is logged and skipped.
        /// </summary>
        public void Initialize()
        {
            Directory.CreateDirectory(_ProfilesDirectoryPath);
            lock (_LockObj)
            {
                _GuidProfileMap.Clear();
                foreach (string filePath in Directory.GetFiles(_ProfilesDirectoryPath, "*.xml"))
                {
                    try
                    {
                        Profile profile;
                        using (var reader = File.OpenRead(filePath))
                        {
                            profile = (Profile)_Serializer.Deserialize(reader);
                        }

                        foreach (Policy policy in profile.Policies)
                        {
                            policy.OwningProfile = profile;
                        }

                        _GuidProfileMap[profile.Guid] = profile;
                    }
                    catch (Exception e)
                    {
                        _Logger.Error($"Initialize: Failed to load profile {filePath}", e);
                    }
                }

                _Logger.Info($"Initialize: {_GuidProfileMap.Count} profiles loaded");
            }
        }

        public bool SaveProfile(Profile profile)
        {
            if (profile == null || profile.Guid == Guid.Empty)
            {
                return false;
            }

            lock (_LockObj)
            {
                try
                {
                    using (var writer = new StreamWriter(GetProfileFilePath(profile.Guid)))
                    {
                        _Serializer.Serialize(writer, profile);
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error($"SaveProfile: Failed to save profile {profile.Guid}", e);
                    return false;
                }

                _GuidProfileMap[profile.Guid] = profile;
                return true;
            }
        }

        public List<Profile> GetAllProfiles()
        {
            lock (_LockObj)
            {
                return _GuidProfileMap.Values.ToList();
            }
        }

        public Profile GetProfileByGuid(Guid guid)
        {
            lock (_LockObj)
            {
                return _GuidProfileMap.TryGetValue(guid, out Profile profile) ? profile : null;
            }
        }

        public Profile GetProfileByName(string name)
        {
            lock (_LockObj)
            {
                return _GuidProfileMap.Values.FirstOrDefault(profile => profile.Names.Any(item => string.Equals(item.Text, name, StringComparison.OrdinalIgnoreCase)));
            }
        }

        public Policy GetPolicyByGuid(Guid guid)
        {
            lock (_LockObj)
            {
                return _GuidProfileMap.Values.SelectMany(profile => profile.Policies).FirstOrDefault(policy => policy.Guid == guid);
            }
        }

        /// <summary>
        /// The profiles naming the process, its executable's file name compared without regard to
        /// case.
        /// </summary>
        public HashSet<Profile> GetProfilesByProcessName(string processName)
        {
            lock (_LockObj)
            {
                return new HashSet<Profile>(_GuidProfileMap.Values.Where(profile => string.Equals(profile.Process, processName, StringComparison.OrdinalIgnoreCase)), new ProfileComparer());
            }
        }

        public bool DeleteProfile(Profile profile)
        {
            if (profile == null)
            {
                return false;
            }

            lock (_LockObj)
            {
                try
                {
                    File.Delete(GetProfileFilePath(profile.Guid));
                }
                catch (Exception e)
                {
                    _Logger.Error($"DeleteProfile: Failed to delete profile {profile.Guid}", e);
                    return false;
                }

                _GuidProfileMap.Remove(profile.Guid);
            }

            ProfileDeletedEvent?.Invoke(profile.Names.FirstOrDefault()?.Text, profile.Process, profile.Guid);
            return true;
        }

        private string GetProfileFilePath(Guid profileGuid)
        {
            return Path.Combine(_ProfilesDirectoryPath, string.Format("{0}.xml", profileGuid));
        }
    }
}

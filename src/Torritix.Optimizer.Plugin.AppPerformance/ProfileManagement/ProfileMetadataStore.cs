/*
 * Stores profile metadata as one XML file per profile GUID under the plugin data folder's
 * Metadata\Params directory, and caches each record in memory. Initialize creates that directory;
 * saves written before it exists fail and return false. SaveMetadata writes the file and then
 * caches the record. GetMetadataByGuid reads the cache first and falls back to schema-validated
 * deserialization, caching what it reads. DeleteMetadataByGuid drops both the cache entry and the
 * file. One lock guards the dictionary, and the shared Instance is created lazily on first access.
 */
using Torritix.Obviria.Logger;
using LorveVan;
using Torritix.Optimizer.Plugin.AppPerformance.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>
    /// The Metadata store backed by persistent store
    /// </summary>
    internal sealed class ProfileMetadataStore : IProfileMetadataStore
    {
        [ExcludeFromCodeCoverage]
        public static IProfileMetadataStore Instance { get { return _Instance.Value; } }

        public const int NUMBER_OF_SCORE_RUN = 3;

        #region private members

        /// <summary>
        /// The cache is keyed by ProfileGuid and filled by both saves and reads.
        /// </summary>
        private readonly Dictionary<Guid, ProfileMetadata> _GuidMetadataMap;

        private readonly object _LockObj = new object();

        private readonly string _ParamsStoreDirectoryPath;

        private const string METADATA_DIRECTORY = "Metadata";

        private const string SCORE_PARAM_DIRECTORY = "Params";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ProfileMetadataStore));

        private static readonly IPathValidator _PathValidator = new PathValidator();

        /// <summary>
        /// Lazy&lt;T&gt; builds the single instance on first access, using the default thread-safe
        /// mode.
        /// </summary>
        private static Lazy<IProfileMetadataStore> _Instance { get; } = new Lazy<IProfileMetadataStore>(() =>
        {
            return new ProfileMetadataStore();
        });

        #endregion private members
        [ExcludeFromCodeCoverage]
        private ProfileMetadataStore() : this (ApplicationData.PluginDataFolder) 
        {
        }
        /// <summary>
        /// For a folder "D", the parameter directory is "D\Metadata\Params".
        /// </summary>
        internal ProfileMetadataStore(string pluginDataFolder)
        {
            _ParamsStoreDirectoryPath = Path.Combine(pluginDataFolder, METADATA_DIRECTORY, SCORE_PARAM_DIRECTORY);

            _GuidMetadataMap = new Dictionary<Guid, ProfileMetadata>();
        }

        /// <summary>
        /// Failures are logged and rethrown, so callers see the original exception.
        /// </summary>
        public void Initialize()
        {
            try
            {
                Directory.CreateDirectory(_ParamsStoreDirectoryPath);
            }
            catch
            {
                _Logger.Error("Failed to create profile metadata parameters folder");
                throw;
            }
        }

        /// <summary>
        /// Guid.Empty is rejected without touching the file system or the cache.
        /// </summary>
        public bool SaveMetadata(ProfileMetadata metadata)
        {
            #region validating parameters

            if (metadata.ProfileGuid == Guid.Empty)
            {
                return false;
            }

            #endregion validating parameters

            string filePath = GetParamFilePath(metadata.ProfileGuid);

            // The write and the cache update happen under one lock, so the cache only holds
            // records whose file write succeeded; a failed write leaves the cache as it was.
            lock (_LockObj)
            {
                if (!SerializeToFile(filePath, metadata))
                {
                    return false;
                }

                _GuidMetadataMap[metadata.ProfileGuid] = metadata;

                return true;
            }
        }

        /// <summary>
        /// A missing file counts as success and is only logged at Info level.
        /// </summary>
        public bool DeleteMetadataByGuid(Guid profileGuid)
        {
            #region validating parameters

            if (profileGuid == Guid.Empty)
            {
                return false;
            }

            #endregion validating parameters

            string filePath = GetParamFilePath(profileGuid);

            if (!_PathValidator.ValidateExistedFilePath(filePath, out string resolvedFilePath, true))
            {
                _Logger.Info($"DeleteMetadataByGuid: The file {filePath} doesn't exist");
                return true;
            }

            // The cache removal and the file deletion share one lock; any exception from either is
            // logged and returns false.
            try
            {
                lock (_LockObj)
                {
                    _GuidMetadataMap.Remove(profileGuid);

                    File.Delete(resolvedFilePath);
                }
            }
            catch (Exception e)
            {
                _Logger.Error($"DeleteMetadataByGuid: Failed to delete metadata file {filePath}", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A cache hit returns without any file access; on a miss, the file must exist before it is
        /// read.
        /// </summary>
        public ProfileMetadata GetMetadataByGuid(Guid profileGuid)
        {
            lock (_LockObj)
            {
                if (_GuidMetadataMap.ContainsKey(profileGuid))
                {
                    return _GuidMetadataMap[profileGuid];
                }
            }

            string filePath = GetParamFilePath(profileGuid);

            if (!_PathValidator.ValidateExistedFilePath(filePath, out string validatedFilePath, true))
            {
                _Logger.Warn($"GetMetadataByGuid: File {filePath} is not valid");
                return null;
            }

            // Whatever DeserializeFromFile returns, including null after a failed read, is cached
            // and returned, so later calls are served from the cache.
            lock (_LockObj)
            {
                return _GuidMetadataMap[profileGuid] = DeserializeFromFile<ProfileMetadata> (filePath);
            }
        }

        /// <summary>
        /// The name is the GUID's default hyphenated form plus ".xml", for example
        /// "D\Metadata\Params\&lt;guid&gt;.xml"; such a name is not rooted, so it is combined with
        /// the directory.
        /// </summary>
        internal string GetParamFilePath(Guid profileGuid)
        {
            string result = "";
            string fileName = string.Format("{0}.xml", profileGuid);
            if (!Path.IsPathRooted(fileName))
            {
                result = Path.Combine(              _ParamsStoreDirectoryPath, fileName);
            }
            return result;
        }

        /// <summary>
        /// Returns false if path validation fails or any write step throws; the exception is
        /// logged, not propagated.
        /// </summary>
        private bool SerializeToFile<T>(string path, T obj)
        {
            if (!_PathValidator.ValidatePath(path, out string validatedPath, true))
            {
                _Logger.Warn($"SerializeToFile: File {path} is not valid");
                return false;
            }

            try
            {
                var serializer = new XmlSerializer(typeof(T));

                // StreamWriter replaces any existing file at this path.
                using (var writer = new StreamWriter(validatedPath))
                {
                    var namespaces = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace stops the serializer from
                    // adding its default xsi and xsd declarations to the root element.
                    namespaces.Add(string.Empty, string.Empty);

                    serializer.Serialize(writer, obj, namespaces);
                }
            }
            catch (Exception e)
            {
                _Logger.Error("SerializeToFile: Failed to serialize score param to file " + path, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns default(T) when the file is not a valid existing path or when parsing fails.
        /// </summary>
        private T DeserializeFromFile<T>(string path)
        {
            if (!_PathValidator.ValidateExistedFilePath(path, out string validatedPath, true))
            {
                _Logger.Warn($"DeserializeFromFile: File {path} is not valid");
                return default(T);
            }

            try
            {
                var serializer = new XmlSerializer(typeof(T));

                var xmlReaderSettings = new XmlReaderSettings();
                // Inline and schemaLocation schemas are processed; with no validation handler
                // attached, schema errors throw, and the catch below turns them into default(T).
                xmlReaderSettings.ValidationType = ValidationType.Schema;
                xmlReaderSettings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
                xmlReaderSettings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
                xmlReaderSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
               

                using (var reader = XmlReader.Create(validatedPath, xmlReaderSettings))
                {

                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                _Logger.Error($"DeserializeFromFile: Failed to deserialize score param from file {path}", e);
                return default(T);
            }
        }
    }
}

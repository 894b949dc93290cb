using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// A place the agent loads plugin assemblies from.
    /// </summary>
    public interface IPluginSource
    {
        /// <summary>Interface every plugin class from this source must implement too, or null.</summary>
        Type ExternalInterfaceType { get; }

        /// <summary>Paths of the assemblies this source offers.</summary>
        IEnumerable<string> GetPluginFiles();
    }

    /// <summary>
    /// Builds plugin sources.
    /// </summary>
    public static class PluginSource
    {
        /// <summary>
        /// Collects the sources of plugins of type T.
        /// </summary>
        public sealed class PluginSourcesBuilder<T>
        {
            private readonly ILog _log;
            private readonly List<IPluginSource> _sources = new List<IPluginSource>();

            /// <param name="log">May be null.</param>
            public PluginSourcesBuilder(ILog log)
            {
                _log = log;
            }

            /// <summary>Adds the files of a directory that match any of the wildcards.</summary>
            public PluginSourcesBuilder<T> AddDirectory(string directory, IEnumerable<string> wildcards, Type externalInterfaceType = null)
            {
                _sources.Add(new DirectorySource(directory, wildcards.ToArray(), externalInterfaceType, _log));
                return this;
            }

            public List<IPluginSource> Build()
            {
                return new List<IPluginSource>(_sources);
            }
        }

        private sealed class DirectorySource : IPluginSource
        {
            private readonly string _directory;
            private readonly string[] _wildcards;
            private readonly ILog _log;

            public DirectorySource(string directory, string[] wildcards, Type externalInterfaceType, ILog log)
            {
                _directory = directory;
                _wildcards = wildcards;
                ExternalInterfaceType = externalInterfaceType;
                _log = log;
            }

            public Type ExternalInterfaceType { get; }

            public IEnumerable<string> GetPluginFiles()
            {
                if (!Directory.Exists(_directory))
                {
                    _log?.Warning($"Plugin directory {_directory} does not exist");
                    return Enumerable.Empty<string>();
                }

                return _wildcards.SelectMany(wildcard => Directory.GetFiles(_directory, wildcard)).Distinct().ToList();
            }
        }
    }
}

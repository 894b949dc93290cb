/*
 * Builds a lookup from datatype identifiers to the exported types of two assemblies that provide
 * datatype metadata, then answers lookups against it, throwing KeyNotFoundException for unknown
 * identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Torritix.GalveVex.Datatypes;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.AnalyticsDatatypes;
using Torritix.GalveVex.Sdk.Metadata;
using Torritix.GalveVex.Metadata;

namespace Torritix.GalveVex.Client.Analytics
    {
    /// <summary>
    /// Converts a <see cref="DatatypeId"/>to the correct datatype as expressed in C#.
    /// </summary>
    static internal class DatatypeIdMapper
        {
        /// <summary>
        /// Filled once, when the class is first used; each matching type is instantiated to read
        /// its identifier, so a duplicate identifier or a type that cannot be constructed makes
        /// every later call fail.
        /// </summary>
        static private readonly Dictionary<DatatypeId, Type> _knownTypes = typeof(BatteryStaticData).Assembly.GetExportedTypes()
        .Concat(typeof(BatteryAnalysis).Assembly.GetExportedTypes())
            .Where(t => t.IsAssignableTo(typeof(IMetadataProvider<IDatatypeMetadata>)))
            .ToDictionary(t => ((IMetadataProvider<IDatatypeMetadata>)Activator.CreateInstance(t)!).Metadata.DatatypeId, t => t);

        static public Type DatatypeToType(DatatypeId g)
            {
            if (!_knownTypes.TryGetValue(g, out Type? type))
                {
                throw new KeyNotFoundException($"Cannot find Datatype identified by {g}");
                }

            return type;
            }
        }

    }

/*
 * Pairs a global property with the reflected method used to set it.
 */
using System.Reflection;
using Torritix.GalveVex.Common.PluginInterfaces.Instrumentation;

namespace Torritix.GalveVex.Common.Utilities;

public record PropertyConfig(GlobalProperty Property, MethodInfo Setter);

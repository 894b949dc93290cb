/*
 * Describes a plugin source as a directory, its file wildcards and an optional external interface
 * type, all stored exactly as given.
 */
namespace Torritix.Enterprise.Client.Framework.Agent
{
public sealed class DirectoryPluginSource : Enterprise.Client.Framework.PluginSource
{
public string Directory {get;}
public System.Collections.Generic.IEnumerable<string> Wildcards {get;}
public System.Type ExternalInterfaceType {get;}
public DirectoryPluginSource(string directory, System.Collections.Generic.IEnumerable<string> wildcards, System.Type externalInterfaceType = null)
{
Directory = directory;
Wildcards = wildcards;
ExternalInterfaceType = externalInterfaceType;
}
}
}

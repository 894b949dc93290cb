/*
 * Root exception for plugin invocation failures, with the three usual constructors.
 * InvalidPluginStateException derives from it.
 */
namespace Torritix.Enterprise.Client.Framework.Agent
{
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage()]
public class PluginInvocationException : System.Exception
{
public PluginInvocationException() {}
public PluginInvocationException(string message) : base(message) {}
public PluginInvocationException(string message, System.Exception innerException) : base(message, innerException) {}
}
}

namespace Torritix.Enterprise.Client.Framework.Agent
{
	/// <summary>
	/// Empty base type; subclasses describe where plugins are loaded from.
	/// </summary>
	public class PluginSource
	{
	}
}

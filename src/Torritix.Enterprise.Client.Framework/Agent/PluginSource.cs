/*
 * Declares an empty base type for the plugin sources passed to storage loading.
 */
namespace Torritix.Enterprise.Client.Framework
{
	public class PluginSource
	{
	}
}

/*
 * Declares a fluent builder whose AddStartingPlugin overloads return the builder for chaining,
 * ending with BuildLaunchString.
 */
namespace NGA.NET.Common.Interfaces
{
    public interface IProtocolStringBuilder
    {
        IProtocolStringBuilder AddStartingPlugin(System.Guid startingPlugin);
        IProtocolStringBuilder AddStartingPlugin(System.Guid startingPlugin, string pluginParameter);
        /// <summary>
        /// The nullable priority lets a caller pass no priority through this overload.
        /// </summary>
        IProtocolStringBuilder AddStartingPlugin(System.Guid startingPlugin, string pluginParameter, int? pluginPriority);
        string BuildLaunchString();
    }
}

using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    /// The agent of this process, for code that is not handed one.
    /// </summary>
    public static class AgentInstance
    {
        /// <summary>The agent created last and not yet disposed.</summary>
        public static IAgent Current { get; internal set; }
    }
}

using System;
using System.Threading.Tasks;

namespace Torritix.UnifiedAgent.SubAgentControl.Interfaces
{
    /// <summary>
    /// Starts and watches an agent's sub-agents (programs such as the systray), by their agent id.
    /// </summary>
    public interface ISubAgentControl
    {
        Task<bool> IsSubAgentRunningAsync(Guid subAgentId);

        /// <summary>True when the sub-agent runs afterwards.</summary>
        Task<bool> StartSubAgentAsync(Guid subAgentId);
    }
}

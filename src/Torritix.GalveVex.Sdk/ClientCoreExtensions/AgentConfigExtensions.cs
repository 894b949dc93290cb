using System.Threading;
using Torritix.UnifiedAgent.Common;

namespace Torritix.GalveVex.Sdk.ClientCoreExtensions
{
    /// <summary>
    /// Starts an agent from its configuration.
    /// </summary>
    public static class AgentConfigExtensions
    {
        /// <summary>
        /// Runs an agent with this configuration until it is stopped, then disposes it; on the
        /// calling thread when waitForExit is true, else on a new foreground thread.
        /// </summary>
        public static void RunAgent(this IUnifiedAgentConfig config, bool waitForExit)
        {
            var agent = new Torritix.Client.Framework.Agent.Agent(config);
            void Run()
            {
                using (agent)
                {
                    agent.Run();
                }
            }

            if (waitForExit)
            {
                Run();
            }
            else
            {
                new Thread(Run) { Name = config.ProductName }.Start();
            }
        }
    }
}

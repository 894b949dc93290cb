using System;
using System.Linq;
using System.Threading;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.UnifiedAgent.Common;

namespace NGA.NotificationManager;

/// <summary>
/// The manager's agent run on a thread of the test process, for the tests' calls: it is ready
/// once the notification plugin has restored its queue and tells its systray so.
/// </summary>
internal sealed class NotificationManagerHost : IDisposable
{
    private readonly Thread _thread;

    private NotificationManagerHost( Agent agent, Thread thread, INotificationSystray systray )
    {
        Agent = agent;
        _thread = thread;
        Systray = systray;
        Request = (INotificationRequest)systray;
    }

    public Agent Agent { get; }

    public INotificationSystray Systray { get; }

    public INotificationRequest Request { get; }

    public static NotificationManagerHost Start( IUnifiedAgentConfig config )
    {
        var agent = new Agent( config );
        var ready = new ManualResetEventSlim();
        INotificationSystray systray = null;
        agent.PluginManager.PluginsStarted += ( sender, e ) =>
        {
            if ( systray == null && ( systray = e.ChangedPlugins.OfType<INotificationSystray>().FirstOrDefault() ) != null )
            {
                systray.NewNotificationOperation += ( s, args ) => ready.Set();
            }
        };

        var thread = new Thread( agent.Run ) { Name = config.ProductName };
        thread.Start();
        if ( !ready.Wait( TimeSpan.FromSeconds( 30 ) ) )
        {
            agent.Dispose();
            throw new TimeoutException( "The notification plugin did not start; see the agent's log" );
        }

        return new NotificationManagerHost( agent, thread, systray );
    }

    /// <summary>Stops the agent and waits until its plugins are stopped.</summary>
    public void Dispose()
    {
        Agent.Dispose();
        _thread.Join();
    }
}

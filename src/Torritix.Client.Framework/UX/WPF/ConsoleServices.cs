using System;

namespace Torritix.Client.Framework.UX.WPF
{
    /// <summary>Runs work on the console's UI thread.</summary>
    public interface IDispatcherWrapper
    {
        /// <summary>Queues the action to the UI thread and returns at once.</summary>
        void BeginInvoke(Action action);
    }

    /// <summary>
    /// Pages that ask to be shown in place of the home page when the console opens; the highest
    /// priority is shown first.
    /// </summary>
    public interface IHomePagePluginPrioritization
    {
        void Enqueue(PrioritizedShowPlugin showPlugin, int priority);
    }

    /// <summary>A page to show, with the parameter handed to it.</summary>
    public class PrioritizedShowPlugin
    {
        public PrioritizedShowPlugin(IConsolePagePlugin plugin, string parameter)
        {
            Plugin = plugin;
            Parameter = parameter;
        }

        public IConsolePagePlugin Plugin { get; }

        public string Parameter { get; }
    }

    /// <summary>The console's page navigation.</summary>
    public interface IShowPluginManager
    {
        /// <summary>Shows the page shown before the current one.</summary>
        void GoBack();
    }

    /// <summary>The console's application.</summary>
    public interface IFormApplication
    {
        /// <summary>Raised once every plugin of the console is loaded.</summary>
        event EventHandler PluginsLoadedEvent;
    }
}

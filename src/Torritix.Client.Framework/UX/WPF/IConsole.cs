using System;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.UX.WPF
{
    /// <summary>
    /// The console (the product's window) as its page plugins see it; handed to each plugin's
    /// constructor.
    /// </summary>
    public interface IConsole
    {
        /// <summary>Folder of the console's own data files.</summary>
        string ConsoleDataDirectory { get; }

        IConsolePluginManager PluginManager { get; }

        /// <summary>Returns a logger that writes into the console's log.</summary>
        ILog CreateLog(string logId);

        /// <summary>Shows the page of the plugin with the id given ("{guid}").</summary>
        void ShowPluginById(string pluginId);

        void ShowHomePage();

        void RegisterForEvent(string eventName, EventManagerHandler handler);

        void UnregisterForEvent(string eventName, EventManagerHandler handler);

        /// <summary>Delivers an event to the handlers registered for its name.</summary>
        void RaiseEvent(string eventName, object sender, EventManagerArgs args);
    }

    /// <summary>
    /// The plugins the console has loaded, and the interfaces agents publish to it.
    /// </summary>
    public interface IConsolePluginManager
    {
        /// <summary>The loaded plugin whose id is given, or null.</summary>
        IFrameworkPlugin FindPluginByGuid(Guid pluginId);

        /// <summary>The first loaded plugin or agent interface of the type, or null.</summary>
        T FindPluginByType<T>() where T : class;
    }
}

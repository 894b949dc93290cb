// Stands in for the MyTorritix console (the thick client), a WPF host program of the maker that
// loads the page plugins 040-044. It does the console's part that runs without WPF: it loads each
// [Plugin] class of the NGA.ThickClient.*Plugin.dll files beside it through its constructor, handing
// in the console's services, keeps the gear menu, navigation, events and home-page queue, and hands
// out the interfaces the running notification manager publishes to user sessions, through the
// client of the agents' published interfaces. What the window would show
// (a page shown, the home page, going back) and what it is asked (gear items, queued pages, raised
// events) is recorded in Shown, GearMenu, HomePageQueue and RaisedEvents. Pages (PageType) are WPF
// controls and are not created.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NGA.ThickClient.PreferencesPlugin;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Ipc;
using Torritix.Client.Framework.UX.WPF;

namespace ConsoleHost
{
    public sealed class ExampleConsole : IConsole, IConsolePluginManager, IGearMenu, IDispatcherWrapper, IHomePagePluginPrioritization, IShowPluginManager, IFormApplication, IDisposable
    {
        private readonly TextWriter _log;
        private readonly string _agentName;
        private readonly Dictionary<string, EventManagerHandler> _events = new Dictionary<string, EventManagerHandler>(StringComparer.OrdinalIgnoreCase);
        private readonly List<int> _gearPositions = new List<int>();
        private bool _closed;

        /// <param name="dataDirectory">The console's data folder.</param>
        /// <param name="agentName">The agent whose published interfaces the console hands out (the notification manager), or null.</param>
        /// <param name="log">Where the plugins' logs go.</param>
        public ExampleConsole(string dataDirectory, string agentName, TextWriter log)
        {
            ConsoleDataDirectory = dataDirectory;
            _agentName = agentName;
            _log = TextWriter.Synchronized(log);
        }

        public event EventHandler PluginsLoadedEvent;

        public string ConsoleDataDirectory { get; }

        public IConsolePluginManager PluginManager => this;

        public List<IConsolePlugin> Plugins { get; } = new List<IConsolePlugin>();

        /// <summary>The gear menu's items, in their order.</summary>
        public List<GearMenuItem> GearMenu { get; } = new List<GearMenuItem>();

        /// <summary>What the window showed: a plugin id, "home" or "back".</summary>
        public List<string> Shown { get; } = new List<string>();

        public List<(PrioritizedShowPlugin Page, int Priority)> HomePageQueue { get; } = new List<(PrioritizedShowPlugin, int)>();

        public List<string> RaisedEvents { get; } = new List<string>();

        /// <summary>
        /// Creates every console plugin class of the plugin files in the folder, then tells them
        /// that all are loaded and starts the preferences plugin.
        /// </summary>
        public void LoadPlugins(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "NGA.ThickClient.*Plugin.dll").OrderBy(f => f))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetExportedTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // The WPF pages, whose assemblies Mono does not have.
                    types = e.Types.Where(t => t != null && t.IsPublic).ToArray();
                }

                foreach (Type type in types.Where(t => t.IsDefined(typeof(PluginAttribute)) && t.IsClass && !t.IsAbstract && typeof(IConsolePlugin).IsAssignableFrom(t)))
                {
                    // Each constructor parameter is one of the console's services, all of them this object.
                    ConstructorInfo constructor = type.GetConstructors().Single();
                    Plugins.Add((IConsolePlugin)constructor.Invoke(constructor.GetParameters().Select(p => (object)this).ToArray()));
                    _log.WriteLine($"Console loaded {type.FullName}");
                }
            }

            PluginsLoadedEvent?.Invoke(this, EventArgs.Empty);
            foreach (INgaPreferencesPlugin plugin in Plugins.OfType<INgaPreferencesPlugin>())
            {
                plugin.OnStartPlugin();
            }
        }

        /// <summary>What the console does when it opens a page: it creates it, then activates it.</summary>
        public void Show(IConsolePagePlugin plugin)
        {
            plugin.OnShown();
            plugin.OnActivated();
        }

        public static Guid IdOf(IFrameworkPlugin plugin) => new Guid(plugin.GetType().GetCustomAttribute<PluginAttribute>().Id);

        public ILog CreateLog(string logId) => new ConsoleLog(_log, logId);

        public void ShowPluginById(string pluginId) => Shown.Add(new Guid(pluginId).ToString("B"));

        public void ShowHomePage() => Shown.Add("home");

        public void GoBack() => Shown.Add("back");

        public void RegisterForEvent(string eventName, EventManagerHandler handler)
        {
            lock (_events)
            {
                _events[eventName] = _events.TryGetValue(eventName, out EventManagerHandler handlers) ? handlers + handler : handler;
            }
        }

        public void UnregisterForEvent(string eventName, EventManagerHandler handler)
        {
            lock (_events)
            {
                if (_events.TryGetValue(eventName, out EventManagerHandler handlers))
                {
                    _events[eventName] = handlers - handler;
                }
            }
        }

        public void RaiseEvent(string eventName, object sender, EventManagerArgs args)
        {
            EventManagerHandler handlers;
            lock (_events)
            {
                RaisedEvents.Add(eventName);
                _events.TryGetValue(eventName, out handlers);
            }

            handlers?.Invoke(sender, args);
        }

        public void AddGearMenuItem(GearMenuItem item, int position)
        {
            int index = _gearPositions.Count(p => p <= position);
            _gearPositions.Insert(index, position);
            GearMenu.Insert(index, item);
        }

        /// <summary>The console has no UI thread here: the caller's thread runs the action.</summary>
        public void BeginInvoke(Action action) => action();

        public void Enqueue(PrioritizedShowPlugin showPlugin, int priority) => HomePageQueue.Add((showPlugin, priority));

        public IFrameworkPlugin FindPluginByGuid(Guid pluginId) => Plugins.FirstOrDefault(p => IdOf(p) == pluginId);

        /// <summary>
        /// A console plugin of the type, else the interface of the type that the notification
        /// manager publishes to user sessions, while it runs.
        /// </summary>
        public T FindPluginByType<T>() where T : class
        {
            T plugin = Plugins.OfType<T>().FirstOrDefault();
            try
            {
                return plugin ?? (_agentName == null ? null : PublishedInterfaceClient.Get<T>(_agentName));
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>What the console does when it closes: it stops the preferences plugin and disposes the plugins.</summary>
        public void Dispose()
        {
            if (_closed)
            {
                return;
            }

            _closed = true;
            foreach (INgaPreferencesPlugin plugin in Plugins.OfType<INgaPreferencesPlugin>())
            {
                plugin.OnStopPlugin();
            }

            foreach (IDisposable plugin in Plugins.OfType<IDisposable>())
            {
                plugin.Dispose();
            }
        }

        private sealed class ConsoleLog : ILog
        {
            private readonly TextWriter _writer;
            private readonly string _source;

            public ConsoleLog(TextWriter writer, string source)
            {
                _writer = writer;
                _source = source;
            }

            public void Trace(string message) => Write("TRACE", message, null);
            public void Trace(Exception exception, string message) => Write("TRACE", message, exception);
            public void Debug(string message) => Write("DEBUG", message, null);
            public void Info(string message) => Write("INFO", message, null);
            public void Warning(string message) => Write("WARN", message, null);
            public void Error(string message) => Write("ERROR", message, null);
            public void Error(Exception exception, string message) => Write("ERROR", message, exception);
            public void Error(string message, Exception exception) => Write("ERROR", message, exception);

            private void Write(string level, string message, Exception exception) =>
                _writer.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {_source} - {message}{(exception == null ? "" : Environment.NewLine + exception)}");
        }
    }
}

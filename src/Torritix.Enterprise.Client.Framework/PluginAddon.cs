using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// Extends a plugin from outside: it sees the plugin's settings, router and storage, and
    /// runs beside the plugin's own start, stop, activation and deactivation.
    /// </summary>
    public abstract class PluginAddon
    {
        protected PluginAddon(PluginPrinciple boundPrinciple)
        {
            BoundPrinciple = boundPrinciple;
        }

        public PluginPrinciple BoundPrinciple { get; }

        public IPluginSettingsWirable PluginSettings => BoundPrinciple.PluginSettings;

        public IPluginCommandRouter CommandRouter => BoundPrinciple.CommandRouter;

        public string PluginName => BoundPrinciple.PluginName;

        public Storage Storage => BoundPrinciple.Storage;

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnActivate()
        {
        }

        protected internal virtual void OnDeactivate()
        {
        }

        protected internal virtual void OnPluginStateChanged(PluginStateChangedEventArgs e)
        {
        }
    }

    /// <summary>
    /// Makes an add-on for each plugin. Providers are found by reflection, public or not, in the
    /// loaded assemblies and in those the plugin's assembly references.
    /// </summary>
    public abstract class PluginAddonProvider
    {
        private static readonly ConcurrentDictionary<Assembly, PluginAddonProvider[]> _Providers = new ConcurrentDictionary<Assembly, PluginAddonProvider[]>();

        public abstract PluginAddon Create(PluginPrinciple plugin);

        internal static IEnumerable<PluginAddonProvider> Find(Assembly pluginAssembly)
        {
            var assemblies = new HashSet<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            foreach (var name in pluginAssembly.GetReferencedAssemblies())
            {
                try
                {
                    assemblies.Add(Assembly.Load(name));
                }
                catch (Exception)
                {
                    // A reference that does not load brings no provider.
                }
            }

            return assemblies.Where(assembly => !assembly.IsDynamic).SelectMany(assembly => _Providers.GetOrAdd(assembly, Scan)).ToList();
        }

        private static PluginAddonProvider[] Scan(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(type => type != null).ToArray();
            }
            catch (Exception)
            {
                return new PluginAddonProvider[0];
            }

            return types
                .Where(type => type.IsClass && !type.IsAbstract && typeof(PluginAddonProvider).IsAssignableFrom(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                .Select(type => (PluginAddonProvider)Activator.CreateInstance(type, true))
                .ToArray();
        }
    }
}

/*
 * Lets framework code call optional lifecycle hooks that a settings class may declare as public
 * static parameterless void methods named OnAdding, OnAdded, OnRemoving and OnRemoved. The static
 * constructor binds each hook it finds to an Action once for each TSettings. A hook that is not
 * declared stays null, and calling it does nothing.
 */
using Torritix.Obviria.Configuration;
using System;
using System.Reflection;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    internal static class SettingsProxy<TSettings>
        where TSettings : Config<TSettings>, IConfig, new()
    {
        private static readonly Action _OnAdding;
        private static readonly Action _OnAdded;
        private static readonly Action _OnRemoving;
        private static readonly Action _OnRemoved;

        static SettingsProxy()
        {
            // Without FlattenHierarchy, only static methods declared on TSettings itself are seen.
            // A matching name with parameters or a return value makes CreateDelegate throw, which
            // fails the type initializer.
            foreach (var entry in typeof(TSettings).GetMethods(BindingFlags.Static | BindingFlags.Public))
            {
                switch (entry.Name)
                {
                    case "OnAdding":
                        _OnAdding = (Action)Delegate.CreateDelegate(typeof(Action), entry);
                        break;
                    case "OnAdded":
                        _OnAdded = (Action)Delegate.CreateDelegate(typeof(Action), entry);
                        break;
                    case "OnRemoving":
                        _OnRemoving = (Action)Delegate.CreateDelegate(typeof(Action), entry);
                        break;
                    case "OnRemoved":
                        _OnRemoved = (Action)Delegate.CreateDelegate(typeof(Action), entry);
                        break;
                    default:
                        continue;
                }
            }
        }

        public static void OnAdding()
        {
            _OnAdding?.Invoke();
        }

        public static void OnAdded()
        {
            _OnAdded?.Invoke();
        }

        public static void OnRemoving()
        {
            _OnRemoving?.Invoke();
        }

        public static void OnRemoved()
        {
            _OnRemoved?.Invoke();
        }
    }
}

using System;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.UX.WPF
{
    /// <summary>
    /// A plugin the console loads; it gets the console's services through its constructor.
    /// </summary>
    public interface IConsolePlugin : IFrameworkPlugin
    {
    }

    /// <summary>
    /// A plugin the console tells when its page is created, activated and deactivated.
    /// </summary>
    public interface IConsolePluginSupportsActivations
    {
        /// <summary>The page has just been activated; may be called on a worker thread.</summary>
        void OnActivated();

        void OnDeactivated();

        /// <summary>The page has just been created; called on the UI thread.</summary>
        void OnShown();
    }

    /// <summary>
    /// A plugin with a page of the console: the console creates a <see cref="PageType"/> and
    /// shows it under <see cref="HeaderText"/>.
    /// </summary>
    public interface IConsolePagePlugin : IConsolePlugin, IConsolePluginSupportsActivations
    {
        string HeaderText { get; }

        Type PageType { get; }
    }

    /// <summary>
    /// A page plugin whose page takes the whole window, in place of the home page.
    /// </summary>
    public interface IConsoleTakeoverPagePlugin : IConsolePagePlugin
    {
    }
}

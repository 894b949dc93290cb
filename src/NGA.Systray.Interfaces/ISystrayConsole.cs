namespace NGA.Systray.Interfaces
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Interface that exposes the services of SystrayApp to plugins.
    /// </summary>
    public interface ISystrayConsole
    {
        /// <summary>
        /// Appends a new item to the tray context menu.
        /// </summary>
        /// <param name="menuItemText">The menu text.</param>
        /// <param name="menuSection">The menu type.</param>
        /// <param name="clickEvent">The handler for the click event.</param>
        /// <returns>Tool strip item.</returns>
        ToolStripMenuItem AddTrayMenuItem(string menuItemText, ConsoleTrayMenuSection menuSection, EventHandler clickEvent);
    }
}

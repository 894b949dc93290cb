using System.Windows.Input;

namespace Torritix.Client.Framework.UX.WPF
{
    /// <summary>
    /// The console's settings (gear) menu.
    /// </summary>
    public interface IGearMenu
    {
        /// <summary>Adds the item at the position given (0 first); items at one position keep their order.</summary>
        void AddGearMenuItem(GearMenuItem item, int position);
    }

    /// <summary>An entry of the gear menu: its text and what choosing it runs.</summary>
    public class GearMenuItem
    {
        public GearMenuItem(string header, ICommand command)
        {
            Header = header;
            Command = command;
        }

        public string Header { get; }

        public ICommand Command { get; }
    }
}

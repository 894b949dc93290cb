using System.Resources;

namespace NGA.Resources
{
    /// <summary>
    /// The strings of the notification manager's plug-ins (Resources.resx), looked up by name and
    /// culture; a culture without its own strings falls back to the English ones.
    /// </summary>
    public static class Resources
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager("NGA.Resources.Resources", typeof(Resources).Assembly);
    }
}

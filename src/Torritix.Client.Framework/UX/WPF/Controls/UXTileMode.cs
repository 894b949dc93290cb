namespace Torritix.Client.Framework.UX.WPF.Controls
{
    /// <summary>How the console's tile control lays out a tile.</summary>
    public enum UXTileMode
    {
        /// <summary>A single line: icon and title.</summary>
        Collapsed,

        /// <summary>The full tile: title, text and content.</summary>
        Tile
    }
}

using System;
using Torritix.Client.Framework.UX.WPF;

namespace NGA.ThickClient.Interfaces
{
    /// <summary>
    /// A plugin of the thick client (the MyTorritix console).
    /// </summary>
    public interface IThickClientPlugin : IConsolePlugin
    {
    }

    /// <summary>
    /// The console's home page: two regions of tiles, the control center (<see cref="Guid.Empty"/>
    /// or null) and the recommendations (<see cref="Constants.HomePageRecommendationsRegionId"/>),
    /// each ordered by the tiles' positions.
    /// </summary>
    public interface IThickClientHomePagePlugin : IThickClientPlugin, IConsolePagePlugin
    {
        /// <summary>Whether any region holds a tile.</summary>
        bool HasTiles { get; }

        void AddTileToHomePage(TileModel tileModel, int position, Guid? region = null);

        /// <summary>The first tile of the region with the title given, or null.</summary>
        TileModel FindTileOnHomePage(string titleText, Guid? region = null);

        /// <summary>The first tile of the region at the position given, or null.</summary>
        TileModel FindTileOnHomePageAtPosition(int position, Guid? region = null);

        void RemoveTileFromHomePage(TileModel tileModel, Guid? region = null);
    }

    /// <summary>A tile of the home page.</summary>
    public class TileModel
    {
        public string TitleText { get; set; }
    }

    public static class Constants
    {
        /// <summary>The home page's recommendations region.</summary>
        public static readonly Guid HomePageRecommendationsRegionId = new Guid("{5A3C9E71-0B2D-4F68-8C14-7E9D2B6F3A05}");
    }
}

/*
 * Holds the home page's tile data: TilePositionModel pairs a tile with its ordering number and
 * region, and one shared view model keeps an observable list per region plus a tile size and
 * display mode for each region. The plugin edits these lists and the page binds to the same
 * instance, so list edits raise collection notifications and property changes raise
 * PropertyChanged for any bound view. The interface exposes only the two lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using Torritix.Client.Framework.UX.WPF.Controls;
using NGA.ThickClient.HomepagePlugin.Models;
using UXTileMode = Torritix.Client.Framework.UX.WPF.Controls.UXTileMode;

namespace NGA.ThickClient.HomepagePlugin.Models
{
    /// <summary>
    /// Plain holder with no validation; the plugin compares Position numerically when ordering
    /// tiles, and Region records the key the tile was filed under, which is Guid.Empty for the
    /// control center.
    /// </summary>
    public class TilePositionModel
    {
        /// <summary>
        /// Position of the TileModel on a HomePage
        /// </summary>
        public int Position { get; set; }
        /// <summary>
        /// Model for the Tile that will be placed on a HomePage
        /// </summary>
        public Interfaces.TileModel? TileModel { get; set; }
        /// <summary>
        /// Region of the HomePage where this tile is to be added
        /// </summary>
        public Guid? Region { get; set; }

        /// <summary>
        /// The tile parameter is non-nullable but the property allows null, so lookups elsewhere
        /// read it with ?.
        /// </summary>
        public TilePositionModel(int position, Interfaces.TileModel tileModel, Guid? region)
        {
            Position = position;
            TileModel = tileModel;
            Region = region;
        }
    }

    /// <summary>
    /// Only the two region lists are exposed here; the size and mode properties exist on the
    /// concrete class alone.
    /// </summary>
    public interface INgaHomePageViewModel
    {
        /// <summary>
        /// Models for the Tiles that will be displayed in control center region of the home page
        /// </summary>
        public ObservableCollection<TilePositionModel> ControlCenterModels { get; set; }

        /// <summary>
        /// Models for the Tiles that will be displayed in recommendations region of the home page
        /// </summary>
        public ObservableCollection<TilePositionModel> RecommendationsModels { get; set; }
    }
}

namespace NGA.ThickClient.HomepagePlugin.ViewModels
{
    /// <summary>
    /// Single shared instance: the page uses it as its DataContext and the plugin edits its lists,
    /// so both see the same data.
    /// </summary>
    public class NgaHomePageViewModel : ObservableObject, INgaHomePageViewModel
    {
        public static INgaHomePageViewModel Instance => Lazy.Value;
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, on the first read of
        /// Instance, even when several threads read it at the same time.
        /// </summary>
        private static readonly Lazy<INgaHomePageViewModel> Lazy = new Lazy<INgaHomePageViewModel>(() => new NgaHomePageViewModel());

        private ObservableCollection<TilePositionModel> _controlCenterModels;

        /// <summary>
        /// Starting size for control center tiles, used with the Collapsed mode set below.
        /// </summary>
        private double _controlCenterTileHeight = 66;

        private double _controlCenterTileWidth = 300;

        private UXTileMode _controlCenterTileMode = UXTileMode.Collapsed;

        private ObservableCollection<TilePositionModel> _recommendationsModels;

        /// <summary>
        /// Recommendations tiles start larger than control center ones and use the Tile mode.
        /// </summary>
        private double _recommendationsTileHeight = 346;

        private double _recommendationsTileWidth = 534;

        private UXTileMode _recommendationsTileMode = UXTileMode.Tile;

        /// <summary>
        /// Private, so Instance is the only way to get an object; both lists start empty, so
        /// callers never read null.
        /// </summary>
        private NgaHomePageViewModel()
        {
            _controlCenterModels = new ObservableCollection<TilePositionModel>();
            _recommendationsModels = new ObservableCollection<TilePositionModel>();
        }

        public ObservableCollection<TilePositionModel> ControlCenterModels
        {
            get => _controlCenterModels;
            // SetProperty assigns and raises PropertyChanged only when the new reference differs;
            // items added to the existing collection notify through its own CollectionChanged
            // instead.
            set => SetProperty(ref _controlCenterModels, value);
        }

        public UXTileMode ControlCenterTileMode
        {
            get => _controlCenterTileMode;
            set => SetProperty(ref _controlCenterTileMode, value);
        }

        public double ControlCenterTileWidth
        {
            get => _controlCenterTileWidth;
            set => SetProperty(ref _controlCenterTileWidth, value);
        }

        public double ControlCenterTileHeight
        {
            get => _controlCenterTileHeight;
            set => SetProperty(ref _controlCenterTileHeight, value);
        }

        public ObservableCollection<TilePositionModel> RecommendationsModels
        {
            get => _recommendationsModels;
            set => SetProperty(ref _recommendationsModels, value);
        }

        public UXTileMode RecommendationsTileMode
        {
            get => _recommendationsTileMode;
            set => SetProperty(ref _recommendationsTileMode, value);
        }

        public double RecommendationsTileWidth
        {
            get => _recommendationsTileWidth;
            set => SetProperty(ref _recommendationsTileWidth, value);
        }

        public double RecommendationsTileHeight
        {
            get => _recommendationsTileHeight;
            set => SetProperty(ref _recommendationsTileHeight, value);
        }
    }
}

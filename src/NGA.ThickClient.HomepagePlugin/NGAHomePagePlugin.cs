/*
 * Backs the home page plugin by supplying the page type and header text, and by letting other code
 * add, find and remove tiles in two regions of the view model. Each tile call turns a null region
 * into Guid.Empty. GetRegionPanel then maps Guid.Empty to the control center list and the
 * recommendations id to the recommendations list. Any other id gets a fresh empty list that
 * nothing stores. The view model starts as the shared singleton, so tiles added here show on the
 * page bound to it.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using NGA.ThickClient.HomepagePlugin.Models;
using NGA.ThickClient.HomepagePlugin.ViewModels;
using NGA.ThickClient.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Resources = NGA.Resources.Resources;

namespace NGA.ThickClient.HomepagePlugin
{
    /// <summary>
    /// Base class for NGA Thick Client Home Page Plugin
    /// </summary>
    [Descriptor(Description = "MyTorritix HomePage Plugin")]
    [Publisher(Name = "MyTorritix Applications", Support = "Contact DCF Team")]
    [Plugin("{8fcd239d-d951-4061-9625-2144e2ee0f76}",
            "MyTorritixHomePagePlugin",
            Version = "1.0",
            Category = Category.P)]
    public class NgaHomePagePlugin : IThickClientHomePagePlugin
    {
        #region Member Variables

        private readonly ILog _log;
        private readonly IConsole _console;

        #endregion

        public INgaHomePageViewModel NgaHomePageViewModelInstance { get; set; }
        /// <summary>
        /// True when either known region holds at least one tile.
        /// </summary>
        public bool HasTiles => GetTileCount() > 0;

        /// <summary>
        /// Starts true so only the first OnActivated call logs; later calls return at once.
        /// </summary>
        private bool _firstTimeActivated = true;

        public NgaHomePagePlugin(IConsole console)
        {
            _console = console;
            _log = console.CreateLog("HPP");
            NgaHomePageViewModelInstance = NgaHomePageViewModel.Instance;
            // The resource string is a format whose first placeholder receives the app name.
            HeaderText = string.Format(Resources.Resources.MYDELL_APP_THICKCLIENT_HEADER, "MyTorritix");
        }

        #region Internal Methods

        public string? HeaderText { get; set; }

        public Type PageType => typeof(NgaHomePage);

        public void AddTileToHomePage(TileModel tileModel, int position, Guid? region = null)
        {
            _log.Info("AddTileToHomePage");
            // A null region means the control center list.
            region ??= Guid.Empty;
            var regionPanel = GetRegionPanel(region);
            // Linear scan for the first tile with a larger Position, so the list stays ordered if
            // it already was, and equal positions keep insertion order. Example: for positions
            // 1,3,5 and a new 3 the scan stops at index 2, giving 1,3,3(new),5; an empty list
            // inserts at 0.
            var i = 0;
            for (; i < regionPanel.Count; ++i)
            {
                if (regionPanel[i].Position > position)
                {
                    break;
                }
            }

            // The stored Region is the defaulted value, so a null argument is recorded as
            // Guid.Empty.
            regionPanel.Insert(i, new TilePositionModel(position, tileModel, region));
        }

        public TileModel? FindTileOnHomePage(string titleText, Guid? region = null)
        {
            region ??= Guid.Empty;
            // Returns the first tile whose title matches exactly, or null when nothing matches.
            return GetRegionPanel(region).FirstOrDefault(x => x.TileModel?.TitleText == titleText)?.TileModel;
        }

        public TileModel? FindTileOnHomePageAtPosition(int position, Guid? region = null)
        {
            region ??= Guid.Empty;
            // Several tiles may share one position; only the first in list order is returned.
            foreach (var tilePositionModel in GetRegionPanel(region))
            {
                if (tilePositionModel.Position == position)
                {
                    return tilePositionModel.TileModel;
                }
            }

            return null;
        }

        public void RemoveTileFromHomePage(TileModel tileModel, Guid? region = null)
        {
            _log.Info("RemoveTileFromHomePage");
            region ??= Guid.Empty;
            var regionPanel = GetRegionPanel(region);
            // Compares with == on the tile model and removes only the first match; an absent tile
            // leaves the list unchanged.
            var item = regionPanel.FirstOrDefault(x => x.TileModel == tileModel);
            if (item is not null)
            {
                regionPanel.Remove(item);
            }
        }

        #endregion Internal Methods

        #region IConsolePlugin Methods

        /// <summary>
        /// Invoked when page has been activated
        /// </summary>
        public void OnActivated()
        {
            if (!_firstTimeActivated)
            {
                return;
            }

            _log.Info(@"First time home page activated, Publishing FirstTimeHomePageActivated event");
            // Cleared after logging so the message appears once per plugin instance.
            _firstTimeActivated = false;
        }

        /// <summary>
        /// Invoked when page has been deactivated
        /// </summary>
        public void OnDeactivated()
        {
            // Do nothing
        }

        /// <summary>
        /// Invoked when page has been shown
        /// </summary>
        public void OnShown()
        {
            // Do nothing
        }

        #endregion

        #region Private Members

        private ObservableCollection<TilePositionModel> GetRegionPanel(Guid? guid)
        {
            // A null guid makes ?. yield null, which matches neither region, so it falls through
            // to the last case.
            if (guid?.CompareTo(Guid.Empty) == 0)
            {
                return NgaHomePageViewModelInstance.ControlCenterModels;
            }

            if (guid?.CompareTo(Constants.HomePageRecommendationsRegionId) == 0)
            {
                return NgaHomePageViewModelInstance.RecommendationsModels;
            }

            // A new list on each call: tiles added under an unknown region are held nowhere else,
            // and finds there return null.
            return new ObservableCollection<TilePositionModel>();
        }

        private int GetTileCount()
        {
            // Counts only the two known regions.
            return GetRegionPanel(Guid.Empty).Count + GetRegionPanel(Constants.HomePageRecommendationsRegionId).Count;
        }

        #endregion
    }
}

/*
 * Turns single feature events into running totals and writes each total to the log as a cumulative
 * gains record. Each Aggregate overload asks the injected reader for the latest stored result item
 * of the matching type. If none comes back it uses a new default item, then adds the new entry's
 * share. It builds a tree of GainsMetricComposite and GainsMetricLeaf nodes and passes it to
 * GainsLogExtension.CumulativeGains under one GainsType category. The class holds no totals of its
 * own, so every call builds on whatever the reader returns at that moment. All numbers are
 * formatted with the invariant culture.
 */
using System;
using System.Globalization;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem;
using Torritix.Optimizer.Environment.Extension;

namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
  /// <summary>
  /// Has one Aggregate overload per entry type; the three user-presence overloads share one private
  /// helper that picks the counter to raise by a string tag.
  /// </summary>
  public class AggregateCollector : IAggregateCollector
  {
    #region Constructors  
    /// <summary>
    /// The reader is the only source of earlier totals, and every Aggregate call queries it before
    /// logging.
    /// </summary>
    public AggregateCollector(ICumulativeGainsReader cumulativeGainsReader)
    {
      _CumulativeGainsReader = cumulativeGainsReader;
    }
    #endregion

    #region APIs
    /// <summary>
    /// Log the cumulative gains from Power Mode entry
    /// </summary>
    public void Aggregate(PowerChargeModeEntry powerChargeModeEntry)
    {
      // The as cast yields null both when nothing is stored and when the stored item is of another
      // type; the next line falls back to a fresh item in either case.
      PowerResultItem powerResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(PowerResultItem)) as PowerResultItem;
      PowerResultItem result = (powerResultItem != null) ? powerResultItem : new PowerResultItem();
      // Example: if the stored item shows 4 mode changes, this entry logs 5.
      int changeChargeModeCount = result.ChargeModeChange + 1;

      // The first record pairs the mode just switched to with the raised change count.
      var modeGains = new GainsMetricComposite { Key = CumulativeGainsLogKeyName.GainsMetric.ToString() };
      modeGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.CurrentMode.ToString(), Value = powerChargeModeEntry.ToMode });
      modeGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.ChargeModeChange.ToString(), Value = changeChargeModeCount.ToString(CultureInfo.InvariantCulture) });
      GainsLogExtension.CumulativeGains(_Logger, GainsType.PowerGains, modeGains);

      // A second, separate record under the same PowerGains category carries the from and to modes
      // of this switch and no count.
      var modeCountGains = new GainsMetricComposite { Key = CumulativeGainsLogKeyName.GainsMetric.ToString() };
      modeCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.FromMode.ToString(), Value = powerChargeModeEntry.FromMode });
      modeCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.ToMode.ToString(), Value = powerChargeModeEntry.ToMode });
      GainsLogExtension.CumulativeGains(_Logger, GainsType.PowerGains, modeCountGains);
    }

    /// <summary>
    /// Exactly one of the three counters is raised by one, picked by the tag. The other two are
    /// logged at their stored values, so each record carries all three counts side by side. The
    /// three composites below are labelled before the switch, and each case adds one count leaf to
    /// each of them.
    /// </summary>
    private void AggregateUpdCountGains(string updTriggerType)
    {
      UpdResultItem updResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(UpdResultItem)) as UpdResultItem;
      UpdResultItem result = (updResultItem != null) ? updResultItem : new UpdResultItem();
      //gains for upd count
      var updCountGains = new GainsMetricComposite
      {
        Key = CumulativeGainsLogKeyName.Trigger.ToString()
      };
      // Each Trigger composite is labelled with its short trigger code from the constants at the
      // end of the class.
      updCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.UpdTrigger.ToString(), Value = _UpdWalkAwayLockTriggerType });
      var onlookerCountGains = new GainsMetricComposite
      {
        Key = CumulativeGainsLogKeyName.Trigger.ToString()
      };
      onlookerCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.UpdTrigger.ToString(), Value = _UpdOnlookerDetectedTriggerType });
      var walkawayMutedCountGains = new GainsMetricComposite
      {
        Key = CumulativeGainsLogKeyName.Trigger.ToString()
      };
      walkawayMutedCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.UpdTrigger.ToString(), Value = _UpdWalkAwayMuteTriggerType });
      // The case strings must match the literals passed by the three public UPD overloads; a
      // mismatch falls to default and nothing is logged.
      switch (updTriggerType)
      {        
        case "UpdWalkAwayLockEntry":
          // Example: with stored counts of 2 walk-away locks, 5 onlooker detections and 1
          // walk-away mute, this case logs 3, 5 and 1.
          int updWalkAwayLockTriggerredCount = result.WalkAwayLockTriggerredCount + 1;
          updCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.Count.ToString(), Value = updWalkAwayLockTriggerredCount.ToString(CultureInfo.InvariantCulture) });
          onlookerCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.Count.ToString(), Value = result.OnlookerDetectedTriggerredCount.ToString(CultureInfo.InvariantCulture) });
          walkawayMutedCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.Count.ToString(), Value = result.WalkAwayMuteTriggerredCount.ToString(CultureInfo.InvariantCulture) });
          break;
        case "UpdOnlookerDetectedEntry":
          int updOnlookerDetectedTriggerredCount = result.OnlookerDetectedTriggerredCount + 1;
          updCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.Count.ToString(), Value = result.WalkAwayLockTriggerredCount.ToString(CultureInfo.InvariantCulture) });
          onlookerCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.Count.ToString(), Value = updOnlookerDetectedTriggerredCount.ToString(CultureInfo.InvariantCulture) });
          walkawayMutedCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.Count.ToString(), Value = result.WalkAwayMuteTriggerredCount.ToString(CultureInfo.InvariantCulture) });
          break;
        case "UpdWalkAwayMuteEntry":
          int updWalkAwayMuteTriggerredCount = result.WalkAwayMuteTriggerredCount + 1;
          updCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.Count.ToString(), Value = result.WalkAwayLockTriggerredCount.ToString(CultureInfo.InvariantCulture) });
          onlookerCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.Count.ToString(), Value = result.OnlookerDetectedTriggerredCount.ToString(CultureInfo.InvariantCulture) });
          walkawayMutedCountGains.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.Count.ToString(), Value = updWalkAwayMuteTriggerredCount.ToString(CultureInfo.InvariantCulture) });
          break;
        // Returns before logging, so the labelled composites built above are dropped.
        default:
          return;
      }
      // The three trigger composites are nested under one GainsMetric composite and written as a
      // single UserPresenceGains record.
      var updCountGainsComposite = new GainsMetricComposite
      {
        Key = CumulativeGainsLogKeyName.GainsMetric.ToString()
      };
      updCountGainsComposite.Children.Add(updCountGains);
      updCountGainsComposite.Children.Add(onlookerCountGains);
      updCountGainsComposite.Children.Add(walkawayMutedCountGains);
      GainsLogExtension.CumulativeGains(_Logger, GainsType.UserPresenceGains, updCountGainsComposite);
    }

    /// <summary>
    /// The entry argument is not read; only the overload chosen, and so the tag, matters.
    /// </summary>
    public void Aggregate(UpdWalkAwayLockEntry walkAwayLockEntry)
    {
      AggregateUpdCountGains("UpdWalkAwayLockEntry");
    }
    
    public void Aggregate(UpdOnlookerDetectedEntry onlookerDetectedEntry)
    {
      AggregateUpdCountGains("UpdOnlookerDetectedEntry");
    }

    public void Aggregate(UpdWalkAwayMuteEntry walkAwayMuteEntry)
    {
      AggregateUpdCountGains("UpdWalkAwayMuteEntry");
    }

    public void Aggregate(AudioEntry audioEntry)
    {
      AudioResultItem audioResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(AudioResultItem)) as AudioResultItem;
      AudioResultItem result = (audioResultItem != null) ? audioResultItem : new AudioResultItem();
      // Adds the entry's filtering time to the stored TimeSpan total.
      TimeSpan sumNoiseFilteringTime = result.SumOfNoiseFilteringTime + audioEntry.NoiseFilteringTime;

      var audioComposite = new GainsMetricComposite { Key = CumulativeGainsLogKeyName.GainsMetric.ToString() };
      // The total is written in minutes with its fraction. Example: 90 seconds gives 1.5 in the
      // log, so the leftover 30 seconds still counts toward later totals.
      audioComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.NoiseFilteringMins.ToString(), Value = sumNoiseFilteringTime.TotalMinutes.ToString(CultureInfo.InvariantCulture) });
      // Writes the audio total as one AudioGains record.
      GainsLogExtension.CumulativeGains(_Logger, GainsType.AudioGains, audioComposite);
    }

    public void Aggregate(NetworkScoreEntry networkScoreEntry)
    {
      NetworkResultItem networkResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(NetworkResultItem)) as NetworkResultItem;
      NetworkResultItem result = (networkResultItem != null) ? networkResultItem : new NetworkResultItem();
      // Rebuilds the running sum from the stored average times the stored count, then adds the new
      // score. Example: a stored average of 70 over 3 scores and a new score of 80 give a sum of
      // 290.
      double sumNetworkScore = Convert.ToDouble(result.NetworkScore * result.NetworkScoreCount + networkScoreEntry.NetworkScore);
      int updatedNetworkScoreCount = result.NetworkScoreCount + 1;
      // Continuing the example, 290 / 4 = 72.5, and Math.Round with no mode rounds the midpoint to
      // the even value, 72.
      int updatedAverageNetworkScore = Convert.ToInt32(Math.Round(sumNetworkScore / (updatedNetworkScoreCount), 0));

      var networkComposite = new GainsMetricComposite { Key = CumulativeGainsLogKeyName.GainsMetric.ToString() };
      networkComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.NetworkScore.ToString(), Value = updatedAverageNetworkScore.ToString(CultureInfo.InvariantCulture) });
      networkComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.NetworkScoreCount.ToString(), Value = updatedNetworkScoreCount.ToString(CultureInfo.InvariantCulture) });
      // Voice mode and data prioritization counts are copied unchanged so the record keeps all
      // four network fields; the NetworkDailyEntry overload does the reverse.
      networkComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.VoiceModeCount.ToString(), Value = result.VoiceModeCount.ToString(CultureInfo.InvariantCulture) });
      networkComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.DataPrioritizationCount.ToString(), Value = result.DataPrioritizationCount.ToString(CultureInfo.InvariantCulture) });
      GainsLogExtension.CumulativeGains(_Logger, GainsType.NetworkGains, networkComposite);
    }

    /// <summary>
    /// Log the cumulative gains from NetworkDaily entry
    /// </summary>
    public void Aggregate(NetworkDailyEntry networkDailyEntry)
    {
      NetworkResultItem networkResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(NetworkResultItem)) as NetworkResultItem;
      NetworkResultItem result = (networkResultItem != null) ? networkResultItem : new NetworkResultItem();
      // Daily counts are added to the stored totals, while the score average and score count pass
      // through unchanged.
      int dailyVoiceModeCount = result.VoiceModeCount + networkDailyEntry.VoiceModeCount;
      int dailyDataPrioritizationCount = result.DataPrioritizationCount + networkDailyEntry.DataPrioritizationCount;

      var networkComposite = new GainsMetricComposite { Key = CumulativeGainsLogKeyName.GainsMetric.ToString() };
      // Logs the stored score and score count as they are, so a daily entry leaves the average
      // untouched.
      networkComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.NetworkScore.ToString(), Value = result.NetworkScore.ToString(CultureInfo.InvariantCulture) });
      networkComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.NetworkScoreCount.ToString(), Value = result.NetworkScoreCount.ToString(CultureInfo.InvariantCulture) });
      networkComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.VoiceModeCount.ToString(), Value = dailyVoiceModeCount.ToString(CultureInfo.InvariantCulture) });
      networkComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.DataPrioritizationCount.ToString(), Value = dailyDataPrioritizationCount.ToString(CultureInfo.InvariantCulture) });
      GainsLogExtension.CumulativeGains(_Logger, GainsType.NetworkGains, networkComposite);
    }

    public void Aggregate(AdaptiveWorkloadOptimizationEntry adaptiveWorkloadOptimizationEntry)
    {
      AdaptiveWorkloadOptimizationResultItem workloadOptmResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(AdaptiveWorkloadOptimizationResultItem)) as AdaptiveWorkloadOptimizationResultItem;
      AdaptiveWorkloadOptimizationResultItem result = (workloadOptmResultItem != null) ? workloadOptmResultItem : new AdaptiveWorkloadOptimizationResultItem();
      // Example: a stored activation count of 7 makes this entry log 8.
      int adaptiveWorkloadOptimizationCount = result.ActivatedCount + 1;

      var workloadOptmComposite = new GainsMetricComposite { Key = CumulativeGainsLogKeyName.GainsMetric.ToString() };
      workloadOptmComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.ActivatedCount.ToString(), Value = adaptiveWorkloadOptimizationCount.ToString(CultureInfo.InvariantCulture) });
      GainsLogExtension.CumulativeGains(_Logger, GainsType.AdaptiveWorkloadOptimizationGains, workloadOptmComposite);
    }

    public void Aggregate(CollaborationEntry collaborationEntry)
    {
      CollaborationResultItem collaborationResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(CollaborationResultItem)) as CollaborationResultItem;
      CollaborationResultItem result = (collaborationResultItem != null) ? collaborationResultItem : new CollaborationResultItem();
      // Unlike the other overloads, this one changes the properties of the item returned by the
      // reader (or the new default item) rather than working in local variables.
      result.MicphoneTapCount += collaborationEntry.MicphoneTapCount;
      result.ScreenShareTapCount += collaborationEntry.ScreenShareTapCount;
      result.ChatTapCount += collaborationEntry.ChatTapCount;
      result.CameraTapCount += collaborationEntry.CameraTapCount;
      // The total grows by the sum of this entry's four tap counts. Example: taps of 1, 0, 2 and 1
      // add 4, whatever the four stored totals are.
      result.TotalNumberOfCTPEvents += collaborationEntry.MicphoneTapCount + collaborationEntry.ScreenShareTapCount + collaborationEntry.ChatTapCount + collaborationEntry.CameraTapCount;

      var collaborationComposite = new GainsMetricComposite { Key = CumulativeGainsLogKeyName.GainsMetric.ToString() };
      collaborationComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.MicphoneTapCount.ToString(), Value = result.MicphoneTapCount.ToString(CultureInfo.InvariantCulture) });
      collaborationComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.ScreenShareTapCount.ToString(), Value = result.ScreenShareTapCount.ToString(CultureInfo.InvariantCulture) });
      collaborationComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.ChatTapCount.ToString(), Value = result.ChatTapCount.ToString(CultureInfo.InvariantCulture) });
      collaborationComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.CameraTapCount.ToString(), Value = result.CameraTapCount.ToString(CultureInfo.InvariantCulture) });
      collaborationComposite.Children.Add(new GainsMetricLeaf { Key = CumulativeGainsLogKeyName.TotalNumberOfCTPEvents.ToString(), Value = result.TotalNumberOfCTPEvents.ToString(CultureInfo.InvariantCulture) });
      // All five collaboration totals go out as one CollaborationGains record.
      GainsLogExtension.CumulativeGains(_Logger, GainsType.CollaborationGains, collaborationComposite);
    }
    #endregion

    #region properties
    /// <summary>
    /// These codes are the UpdTrigger leaf values that tell the three trigger composites apart in
    /// the user-presence record.
    /// </summary>
    private const string _UpdWalkAwayLockTriggerType = "WAL";
    private const string _UpdOnlookerDetectedTriggerType = "OD";
    private const string _UpdWalkAwayMuteTriggerType = "WAM";

    /// <summary>
    /// A static logger shared by all instances, used for every gains record this class writes.
    /// </summary>
    private static readonly ILog _Logger = LogManager.GetLogger(typeof(AggregateCollector));

    private ICumulativeGainsReader _CumulativeGainsReader;
    #endregion
  }
}

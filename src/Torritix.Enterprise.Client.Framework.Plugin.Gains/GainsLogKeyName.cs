namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
    /// <summary>
    /// Log key names defined for the various key/value pair data types.
    /// </summary>
    internal enum GainsLogKeyName
    {
        #region ChargeMode
        /// <summary>
        /// Type of mode AC/DC
        /// </summary>
        ChargeMode,

        /// <summary>
        /// Key name for the charge mode from value.
        /// </summary>
        FromValue,

        /// <summary>
        /// Key name for the charge mode To value.
        /// </summary>
        ToValue,
        #endregion

        #region Application Usage
        /// <summary>
        /// Key defined for the AppName.
        /// </summary>
        AppName,

        /// <summary>
        /// Key defined for the CpuGains.
        /// </summary>
        CpuGains,

        /// <summary>
        /// Key defined for the MemGains.
        /// </summary>
        MemGains,
        #endregion

        /// <summary>
        /// Key defined for the Network Entry.
        /// </summary>
        NetworkGains,

        /// <summary>
        /// Key defined for the count.
        /// </summary>
        Value,

        /// <summary>
        /// Key defined for the U+P trigger type.
        /// </summary>
        UpdTrigger,

        /// <summary>
        /// Key defined for the count in an Audio Entry data node.
        /// </summary>
        AudioGains,

        /// <summary>
        /// Count in an audio data node, separate from Value, which holds the count for other
        /// entries. Members are numbered implicitly in declaration order, so adding one before the
        /// end renumbers the rest; append new keys instead if numeric values are persisted.
        /// </summary>
        Count,

        /// <summary>
        /// Key defining the type of gain entry.
        /// </summary>
        GainEntry,

        /// <summary>
        /// Key defining the timestamp of the gain entry.
        /// </summary>
        Timestamp,

        /// <summary>
        /// Key defining the gain entry data.
        /// </summary>
        Data,

        /// <summary>
        /// Key defined for the Collaboration Entry.
        /// </summary>
        CollaborationGains,

        /// <summary>
        ///  Key defined for the A+W Entry.
        /// </summary>
        AdaptiveWorkloadOptimizationGains,
    }
}

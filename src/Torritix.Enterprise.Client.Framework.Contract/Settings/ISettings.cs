using System.Collections.Generic;
using Serialize.Linq.Nodes;

namespace Torritix.Enterprise.Client.Framework.Contract.Settings
{
    /// <summary>
    /// Reads and changes settings by name. A pattern selects names ("IAudio.*"); the filter
    /// selects items by their metadata.
    /// </summary>
    public interface ISettingsDescriptor<TItem, TFilter>
    {
        Result SetValue(SettingsName name, object value);

        Result SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata);

        object GetValue(SettingsName name);

        TItem GetItem(SettingsName name);

        IReadOnlyList<TItem> GetItemList();

        IReadOnlyList<TItem> GetItemList(string pattern);

        IReadOnlyList<TItem> GetItemList(string pattern, TFilter metadataFilter);
    }

    /// <summary>
    /// The settings of all plugins; a client's metadata filter travels as an expression node.
    /// </summary>
    public interface ISettings : IContract, ISettingsDescriptor<SettingsItem, ExpressionNode>
    {
    }
}

using Torritix.Obviria.Configuration;

namespace Torritix.Optimizer.Plugin.LorveVan.DisplayableElements
{
    /// <summary>
    /// The persisted status of one displayable element; T is a type made for that element alone,
    /// so each element has its own configuration. Elements start enabled.
    /// </summary>
    internal sealed class Status<T> : Config<Status<T>>
    {
        public static ConfigValue<DisplayableElementStatus> Value
        {
            get { return Get(DisplayableElementStatus.Enabled); }
            set { Set(value); }
        }
    }
}

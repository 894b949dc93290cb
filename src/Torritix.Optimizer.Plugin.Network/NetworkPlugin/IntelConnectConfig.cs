/*
 * Holds one static string setting that is read through the base Get with an empty string passed in
 * and can be set only here.
 */
using Torritix.Obviria.Configuration;

namespace NetworkPlugin
{
    internal sealed class IntelConnectConfig : Config<IntelConnectConfig>
    {
        public static ConfigValue<string> IntelConnectPropertyName
        {
            get { return Get(string.Empty); }
            private set { Set(value); }
        }
    }


} // namespace NetworkPlugin

/*
 * Keeps a string-keyed dictionary and a list of ComplexItem objects in configuration as JSON
 * strings. Each public property reads its private ConfigValue through Get, which defaults to an
 * empty string, and then deserializes it. On write, the property serializes the value and passes
 * it to Set under the public property's name.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Serialization;
using System.Collections.Generic;

namespace NetworkPlugin
{
    internal sealed class LocalConfig : Config<LocalConfig>
    {
        #region SimpleMap

        public static Dictionary<string, string> SimpleMap
        {
            // An empty stored string yields null instead of an empty dictionary, so callers must
            // handle null.
            get { return (string)SimpleMapJson == string.Empty ? null : Json.Deserialize<Dictionary<string, string>>((string)SimpleMapJson); }
            // Assigning null stores ConfigValue<string>.Default instead of JSON text.
            set { SimpleMapJson = value == null ? ConfigValue<string>.Default : (ConfigValue<string>)Json.Serialize<Dictionary<string, string>>(value); }
        }

        private static ConfigValue<string> SimpleMapJson
        {
            // The storage key comes from nameof(SimpleMap), not from this backing property's name.
            get { return Get<string>(string.Empty, nameof(SimpleMap)); }
            set { Set(value, nameof(SimpleMap)); }
        }

        #endregion SimpleMap

        #region ListOfObjects

        public static List<ComplexItem> ListOfObjects
        {
            // It follows the same pattern as SimpleMap: an empty stored string returns null
            // instead of an empty list.
            get { return (string)ListOfObjectsJson == string.Empty ? null : Json.Deserialize<List<ComplexItem>>((string)ListOfObjectsJson); }
            set { ListOfObjectsJson = value == null ? ConfigValue<string>.Default : (ConfigValue<string>)Json.Serialize<List<ComplexItem>>(value); }
        }

        private static ConfigValue<string> ListOfObjectsJson
        {
            get { return Get<string>(string.Empty, nameof(ListOfObjects)); }
            set { Set(value, nameof(ListOfObjects)); }
        }

        #endregion ListOfObjects
    }
}

/*
 * Tries a Json.NET deserialization into T without letting exceptions escape: malformed JSON or a
 * null input returns false with result set to default(T).
 */
using Newtonsoft.Json;
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Helper
{
    public static class JsonValidateHelper
    {
        public static bool TryParseJson<T>(this string obj, out T result)
        {
            try
            {
                var jsonSerializerSetting = new JsonSerializerSettings();
                result = JsonConvert.DeserializeObject<T>(obj, jsonSerializerSetting);
                // A JSON null literal still returns true, with result null for reference types.
                return true;
            }
            catch (Exception)
            {
                result = default(T);
                return false;
            }
        }
    }
}

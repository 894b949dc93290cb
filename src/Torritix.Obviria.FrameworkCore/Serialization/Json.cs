using System;
using Newtonsoft.Json;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
    /// <summary>
    /// JSON text to and from objects, through Json.NET with its default settings.
    /// </summary>
    public static class Json
    {
        public static String Serialize<T>(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(String json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

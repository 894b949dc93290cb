// Stands in for Serialize.Linq's Serialize.Linq.Serializers.JsonSerializer (the package is not
// served here): expression nodes to and from JSON through the framework's data-contract JSON writer.
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Serialize.Linq.Serializers
{
    public class JsonSerializer
    {
        public string Serialize<T>(T obj)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public T Deserialize<T>(string text)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}

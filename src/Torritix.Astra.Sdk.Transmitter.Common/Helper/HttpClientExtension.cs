/*
 * Posts a value as the request body through one shared Retry instance, so every call runs inside
 * Retry.HttpInvoker with the exponential wait-and-retry option and the caller's RetryEntities.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;
using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.Helper
{
    public static class HttpClientExtension
    {
        private static readonly Retry _retry = new Retry();

        public static async Task<HttpResponseMessage> PostAsJsonAsync<T>(this HttpClient client, string uri, T value,
            RetryEntities retry)
        {
            var requestContent = new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8,
                "application/json");

            // A string value is sent as is, with StringContent's default text/plain type, rather
            // than as a quoted JSON string; a null value makes GetType throw
            // NullReferenceException.
            if (value.GetType() == typeof(string))
            {
                requestContent = new StringContent(value.ToString());
            }

            return await _retry.HttpInvoker(
                async () => await client.PostAsync(uri, requestContent).ConfigureAwait(false),
                RetryOptionEnumeration.ExponentialWaitandretry, retry).ConfigureAwait(false);
        }
    }
}

// Stands in for the transport of the maker's telemetry SDK: posts a JSON body to a path under the
// configured web service endpoint, signed with the API key and secret, through the given proxy.
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Pla
{
    internal static class PlaHttp
    {
        public static byte[] ToJson<T>(T body)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, body);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A null proxy connects directly. Anything but a 2xx answer throws a WebException.
        /// </summary>
        public static HttpWebRequest Create(string endpoint, string path, string apiKey, string secret, string appVersion, IWebProxy proxy, int timeoutSeconds, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(endpoint.TrimEnd('/') + "/"), path));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Proxy = proxy;
            request.Timeout = timeoutSeconds * 1000;
            request.Headers["X-Api-Key"] = apiKey;
            request.Headers["X-App-Version"] = appVersion;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                request.Headers["X-Signature"] = Convert.ToBase64String(hmac.ComputeHash(body));
            }
            return request;
        }

        public static void Send(HttpWebRequest request, byte[] body)
        {
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (request.GetResponse())
            {
            }
        }

        /// <summary>
        /// The proxy could not be resolved or refused the request.
        /// </summary>
        public static bool IsProxyFailure(WebException exception)
        {
            return exception.Status == WebExceptionStatus.ProxyNameResolutionFailure
                || (exception.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.ProxyAuthenticationRequired;
        }
    }
}

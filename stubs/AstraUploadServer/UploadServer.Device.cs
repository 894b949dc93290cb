// The device services of the Astra service (part of the stand-in in UploadServer.cs): registers a
// device and hands out its token, a JWT signed by this server, which the device then shows as the
// bearer of the endpoint look-up.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AstraUploadServer
{
    public sealed partial class UploadServer
    {
        private const string DeviceTokenPath = "/device/token";
        private const int DeviceTokenSeconds = 3600;
        private readonly byte[] _deviceKey = Guid.NewGuid().ToByteArray();
        private readonly Dictionary<string, long> _deviceTokens = new Dictionary<string, long>();

        /// <summary>POST /device/token {DeviceId, DeviceName, Reregister}: answers {Jwt, ExpiresIn}.</summary>
        private string DeviceToken(JObject request)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new { sub = (string)request["DeviceId"], name = (string)request["DeviceName"], iat = now, exp = now + DeviceTokenSeconds };
            string unsigned = Base64Url("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + Base64Url(JsonConvert.SerializeObject(claims));
            using (var hmac = new HMACSHA256(_deviceKey))
            {
                string jwt = unsigned + "." + Base64Url(hmac.ComputeHash(Encoding.UTF8.GetBytes(unsigned)));
                _deviceTokens[jwt] = claims.exp;
                return JsonConvert.SerializeObject(new { Jwt = jwt, ExpiresIn = DeviceTokenSeconds });
            }
        }

        /// <summary>Whether the token is one this server handed out and it has not expired.</summary>
        private bool IsDeviceToken(string jwt)
        {
            return _deviceTokens.TryGetValue(jwt, out long expires) && expires > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static string Base64Url(string text) => Base64Url(Encoding.UTF8.GetBytes(text));

        private static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}

// The SDK example: does what the upload plugin (026) does with the Astra SDK, against the upload
// service stand-in (UploadServer.cs) that the configuration points at.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Torritix.Astra.Sdk.Transmitter;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;

namespace AstraUploadServer
{
    public static class Example
    {
        /// <summary>
        /// Sends a heartbeat, a message, a message above the size limit, a message answered once
        /// with 503 and one whose look-up is answered 401 with a re-register code.
        /// </summary>
        public static int Run(UploadServer server)
        {
            var configuration = new ClientConfiguration
            {
                ServerURL = server.BaseUrl,
                FolderPath = Path.Combine(Path.GetTempPath(), "AstraExample"),
                SDKLogConfig = new SDKLogConfiguration { LogLevel = SDKLogLevel.All },
                DeviceProfile = new DeviceProfile
                {
                    ServiceTag = "EXMPL01",
                    Manufacturer = "Torritix",
                    Model = "Example 5000",
                    OsProfile = new OsProfile { GeoId = 244, OsVersion = "10.0.22631", OSSKU = "48", OsLanguage = "en-US", OobeDate = "2024-01-15" }
                }
            };
            // The device manager's part: the device services hand out the token the look-up needs.
            string token;
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                token = (string)JObject.Parse(web.UploadString(server.BaseUrl + "device/token", "{\"DeviceId\":\"EXMPL01\",\"DeviceName\":\"Example\"}"))["Jwt"];
            }
            var client = AstraTransmitterClient.GetInstance(configuration);
            var app = new ApplicationProfile { SourceAgent = "Example", SourceVersion = "1.0", CollectingAgent = "DTP", CollectingVersion = "1.0" };
            Func<int, string, Message> message = (schemaId, payload) => new Message
            {
                SchemaId = schemaId, SchemaVersion = 1, Priority = 1, DataClassification = 2, Token = token, Payload = payload
            };

            bool heartbeat = client.SendHeartBeat(token, app);
            Console.WriteLine($"heartbeat: {heartbeat}");
            UploadResult small = client.SendMessage(message(12, "{\"hello\":\"astra\"}"), app);
            Console.WriteLine($"message: {small.Success} {small.UploadType} {small.TransmissionAction}");
            UploadResult large = client.SendMessage(message(12, new string('x', server.SmallPayloadLimit + 1)), app);
            Console.WriteLine($"large message: {large.Success} blobs: {string.Join(", ", server.Blobs.Select(b => $"{b.Key} ({b.Value.Length} bytes)"))}");
            server.FailNext("/messages", 503);
            UploadResult retried = client.SendMessage(message(12, "{\"retry\":1}"), app);
            Console.WriteLine($"message after 503: {retried.Success} {retried.TransmissionAction}");
            server.FailNext("/endpoint/info", 401, "{\"Error\":{\"Code\":10050,\"Message\":\"Device must register again\"}}");
            UploadResult reregister = client.SendMessage(message(13, "{\"hello\":\"again\"}"), app);
            Console.WriteLine($"message after 401: {reregister.Success} {reregister.TransmissionAction}");
            client.Dispose();

            bool ok = heartbeat && small.Success && large.Success && retried.Success && !reregister.Success
                && reregister.TransmissionAction == Torritix.Astra.Sdk.Transmitter.Common.RetryLogic.TransmissionActionResult.Reregister;
            Console.WriteLine(ok ? "example: all as expected" : "example: FAILED");
            return ok ? 0 : 1;
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AstraUploadServer;
using Newtonsoft.Json.Linq;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.MessageClient;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;
using Torritix.Astra.Sdk.Transmitter.Helper;
using Torritix.Astra.Sdk.Transmitter.Interfaces;
using Xunit;
using SdkClient = Torritix.Astra.Sdk.Transmitter.AstraTransmitterClient;

namespace Torritix.Astra.Sdk.Transmitter.Tests
{
    public sealed class UploadFixture : IDisposable
    {
        public UploadServer Server { get; } = new UploadServer { SmallPayloadLimit = 4096, BlockThreshold = 4500, BlockSize = 1024 };
        public IMessageTransmitter Client { get; }

        /// <summary>The device token the server's device services hand out, as the look-up's bearer.</summary>
        public string Token { get; }

        public UploadFixture()
        {
            Server.Start();
            Client = SdkClient.GetInstance(Configuration("ST-TEST1"));
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                Token = (string)JObject.Parse(web.UploadString(Server.BaseUrl + "device/token", "{\"DeviceId\":\"ST-TEST1\",\"DeviceName\":\"Tests\"}"))["Jwt"];
            }
        }

        public ClientConfiguration Configuration(string serviceTag) => new ClientConfiguration
        {
            ServerURL = Server.BaseUrl,
            FolderPath = Path.GetTempPath(),
            DeviceProfile = new DeviceProfile
            {
                ServiceTag = serviceTag, Manufacturer = "Torritix", Model = "Model 7",
                OsProfile = new OsProfile { GeoId = 244, OsVersion = "10.0.22631", OSSKU = "48", OsLanguage = "en-US", OobeDate = "2024-01-15" }
            }
        };

        public void Dispose()
        {
            Client.Dispose();
            Server.Dispose();
        }
    }

    public class AstraTransmitterClientTests : IClassFixture<UploadFixture>
    {
        private readonly UploadFixture _fixture;
        private readonly ApplicationProfile _app = new ApplicationProfile { SourceAgent = "Tests", SourceVersion = "2.0", CollectingAgent = "DTP", CollectingVersion = "3.0" };

        public AstraTransmitterClientTests(UploadFixture fixture) => _fixture = fixture;

        private Message Message(int schemaId, string payload) =>
            new Message { SchemaId = schemaId, SchemaVersion = 1, Priority = 1, DataClassification = 2, Token = _fixture.Token, Payload = payload };

        private ReceivedRequest[] Events(string payload) =>
            _fixture.Server.Received.Where(r => r.Path.EndsWith("/messages") && (string)r.Json["PL"] == payload).ToArray();

        [Fact]
        public void SendHeartBeat_PostsHeartbeatEnvelopeWithProfiles()
        {
            Assert.True(_fixture.Client.SendHeartBeat(_fixture.Token, _app));

            JObject lookup = _fixture.Server.Received.Single(r => r.Path.EndsWith("/endpoint/info") && (int)r.Json["sid"] == 1 && (int)r.Json["pid"] == 10).Json;
            Assert.Equal("ST-TEST1", (string)lookup["st"]);
            JToken data = Events("HB").Last().Json["MData"];
            Assert.Equal("ST-TEST1", (string)data["DevProfile"]["ST"]);
            Assert.Equal("Tests", (string)data["AppProfile"]["SA"]);
            Assert.Equal(30, (int)data["MsgTypeProfile"]["DTC"]);
        }

        [Fact]
        public void SendMessage_PostsEnvelopeWithProfiles()
        {
            UploadResult result = _fixture.Client.SendMessage(Message(12, "{\"a\":1}"), _app);

            Assert.True(result.Success);
            ReceivedRequest posted = Events("{\"a\":1}").Single();
            Assert.StartsWith("/hub/publishers/ST-TEST1/", posted.Path);
            Assert.StartsWith("SharedAccessSignature ", posted.Headers["Authorization"]);
            Assert.Equal("Model 7", (string)posted.Json["MData"]["DevProfile"]["MD"]);
            Assert.Equal("3.0", (string)posted.Json["MData"]["AppProfile"]["CV"]);
            Assert.Equal(result.EUID, (Guid)posted.Json["MData"]["MsgProfile"]["EvId"]);
        }

        [Fact]
        public void SendMessage_AboveSizeLimit_UploadsBlobAndItsMetadataEvent()
        {
            string payload = new string('x', 5000);

            UploadResult result = _fixture.Client.SendMessage(Message(12, payload), _app);

            Assert.True(result.Success);
            var blob = _fixture.Server.Blobs.Single(b => b.Value.Length == 5000);
            Assert.Equal(payload, System.Text.Encoding.UTF8.GetString(blob.Value));
            JToken data = Events(blob.Key).Single().Json["MData"];
            Assert.Equal(1, (int)data["MsgTypeProfile"]["IGT"]);
            Assert.Equal(5000, (int)data["MsgProfile"]["OSB"]);
        }

        [Fact]
        public void SendMessage_BlobRefused_SendsMetadataEventWithTheError()
        {
            _fixture.Server.FailNext("/blob/", 403);

            UploadResult result = _fixture.Client.SendMessage(Message(12, new string('y', 4200)), _app);

            Assert.False(result.Success);
            ReceivedRequest posted = _fixture.Server.Received.Last();
            Assert.Equal(3, (int)posted.Json["MData"]["MsgTypeProfile"]["IGT"]);
            Assert.Contains("EX: 403 (Forbidden)", (string)posted.Json["PL"]);
        }

        [Fact]
        public void SendMessage_ServiceUnavailableOnce_IsRetried()
        {
            _fixture.Server.FailNext("/messages", 503);

            UploadResult result = _fixture.Client.SendMessage(Message(12, "{\"retry\":1}"), _app);

            Assert.True(result.Success);
            Assert.Equal(new[] { 503, 201 }, Events("{\"retry\":1}").Select(r => r.Status));

            // The NoRetry strategy makes the one call only.
            int calls = 0;
            HttpResponseMessage response = new Retry().HttpInvoker(() => { calls++; return Task.FromResult(new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)); },
                RetryOptionEnumeration.NoRetry, RetryEntities.GetInstance()).Result;
            Assert.Equal((HttpStatusCode.ServiceUnavailable, 1), (response.StatusCode, calls));
        }

        [Fact]
        public void SendMessage_UnauthorizedWithReregisterCode_ReportsReregister()
        {
            _fixture.Server.FailNext("/endpoint/info", 401, "{\"Error\":{\"Code\":10050,\"Message\":\"register again\"}}");

            UploadResult result = _fixture.Client.SendMessage(Message(40, "{\"b\":2}"), _app);

            Assert.False(result.Success);
            Assert.Equal(TransmissionActionResult.Reregister, result.TransmissionAction);
            Assert.Empty(Events("{\"b\":2}"));
        }

        [Fact]
        public void UploadMessage_DeviceProfileWithEmptyServiceTag_IsRefused()
        {
            ClientConfiguration configuration = _fixture.Configuration("");
            configuration.BubbleSdkExceptions = true;
            var upload = new MessageUpload(new DataUploaderProxy(), Common.BlobStorage.BlobStorage.Instance, Common.EventHub.EventHub.Instance);
            int before = _fixture.Server.Received.Length;

            var refused = Assert.Throws<PreconditionException>(() => upload.UploadMessage(Message(12, "{\"c\":3}"), configuration, _app));

            Assert.Contains("Required ST property", refused.Message);
            Assert.Equal(before, _fixture.Server.Received.Length);
        }
    }
}

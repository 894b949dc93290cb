using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.DeviceManager.Interfaces;

namespace Torritix.Client.Framework.Plugin.DeviceManager
{
    /// <summary>
    /// The agent's device manager. The device is known to the device services by an id made once and
    /// kept in the DeviceManager key under the agent's product key. A token is asked for with
    /// POST {device services}/device/token {DeviceId, DeviceName, Reregister} and answered
    /// {Jwt, ExpiresIn (seconds)}; it is kept per URL until a minute before it expires.
    /// </summary>
    [Plugin(PluginId, PluginName, Version = PluginVersion)]
    [Descriptor(Description = PluginDescription)]
    public sealed class DeviceManagerPlugin : IAgentPlugin, IEnhancedDeviceManagerSimple
    {
        private const string PluginId = "{5b0e7c2a-9d41-4f36-8a1e-3c6d2f8b9e57}";
        private const string PluginName = "Device Manager Plugin";
        private const string PluginVersion = "2.1.9.7434";
        private const string PluginDescription = "Keeps the device's token for the servers";

        private static readonly HttpClient Http = new HttpClient();
        private readonly string _deviceKey;
        private readonly ILog _log;
        private readonly SemaphoreSlim _sync = new SemaphoreSlim(1, 1);
        private string _tokenUrl;
        private string _token;
        private DateTimeOffset _tokenExpiry;

        public DeviceManagerPlugin(IAgent agent)
        {
            _deviceKey = agent.RegKeyAppProduct.Name + @"\DeviceManager";
            _log = agent.CreateLogger("DevMgr", typeof(DeviceManagerPlugin));
        }

        public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo
        {
            PluginName = PluginName,
            PluginGuid = new Guid(PluginId),
            PluginVersion = PluginVersion,
            PluginApiVersion = PluginVersion,
            PluginDescription = PluginDescription,
            PluginEnabled = true
        };

        public void OnStartPlugin()
        {
        }

        public void OnStopPlugin()
        {
        }

        public async Task<string> GetJwt(string deviceServicesUrl)
        {
            await _sync.WaitAsync();
            try
            {
                if (_token == null || _tokenUrl != deviceServicesUrl || _tokenExpiry - TimeSpan.FromMinutes(1) <= DateTimeOffset.UtcNow)
                {
                    await RequestTokenAsync(deviceServicesUrl, false);
                }

                return _token;
            }
            finally
            {
                _sync.Release();
            }
        }

        public async Task Reregister(string deviceServicesUrl)
        {
            await _sync.WaitAsync();
            try
            {
                await RequestTokenAsync(deviceServicesUrl, true);
            }
            finally
            {
                _sync.Release();
            }
        }

        private async Task RequestTokenAsync(string deviceServicesUrl, bool reregister)
        {
            var body = JsonConvert.SerializeObject(new { DeviceId = DeviceId(), DeviceName = Environment.MachineName, Reregister = reregister });
            var address = new Uri(new Uri(deviceServicesUrl.TrimEnd('/') + "/"), "device/token");
            using (HttpResponseMessage response = await Http.PostAsync(address, new StringContent(body, Encoding.UTF8, "application/json")))
            {
                response.EnsureSuccessStatusCode();
                JObject reply = JObject.Parse(await response.Content.ReadAsStringAsync());
                _token = (string)reply["Jwt"];
                _tokenExpiry = DateTimeOffset.UtcNow.AddSeconds((int)reply["ExpiresIn"]);
                _tokenUrl = deviceServicesUrl;
            }

            _log.Info($"{(reregister ? "Registered again" : "Token taken")} at {address}, valid until {_tokenExpiry:u}");
        }

        private string DeviceId()
        {
            if (!(Registry.GetValue(_deviceKey, "DeviceId", null) is string id))
            {
                id = Guid.NewGuid().ToString("B");
                Registry.SetValue(_deviceKey, "DeviceId", id);
            }

            return id;
        }
    }
}

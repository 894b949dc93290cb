using System.Threading.Tasks;

namespace Torritix.Client.Framework.Plugin.DeviceManager.Interfaces
{
    /// <summary>
    /// The device towards the device services: the token (a JWT) the device calls the servers with.
    /// </summary>
    public interface IEnhancedDeviceManagerSimple
    {
        /// <summary>A valid token of this device from the device services at the URL; registers the device first when needed.</summary>
        Task<string> GetJwt(string deviceServicesUrl);

        /// <summary>Registers the device anew (the servers no longer take its token) and keeps its new token.</summary>
        Task Reregister(string deviceServicesUrl);
    }
}

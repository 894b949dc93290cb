using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using System.Threading.Tasks;
namespace Torritix.Astra.Sdk.Transmitter.Interfaces
{
    /// <summary>
    /// Public surface of the SDK, implemented by AstraTransmitterClient and obtained through
    /// GetInstance(configuration). Heart-beat methods report only true or false. Message methods
    /// return the full UploadResult, including TransmissionAction. Exceptions are rethrown only
    /// when BubbleSdkExceptions is set. An upload that fails without throwing raises
    /// ExceptionEvent.
    /// </summary>
    public interface IMessageTransmitter
    {
        #region Public Method
        /// <summary>
        /// Sends a heartbeat containing current tags to the cloud.
        /// </summary>
        /// <param name="token">Authorization key. Must be current to process the request.</param>
        /// <param name="AppProfile">Application profile information, such as application name, version, etc.</param>
        /// <param name="schemaId">SchemaId tag for the message. Defaults to value 1.</param>
        /// <param name="schemaVersion">SchemaVersion tag for the message. Defaults to value 1.</param>
        /// <returns>Returns false if any error or exception is encountered.</returns>
        bool SendHeartBeat(string token, ApplicationProfile AppProfile, int schemaId = 1, int schemaVersion = 1);

        /// <summary>
        /// Sends a heartbeat containing current tags to the cloud. Async signature.
        /// </summary>
        /// <param name="token">Authorization key. Must be current to process the request.</param>
        /// <param name="AppProfile">Application profile information, such as application name, version, etc.</param>
        /// <param name="schemaId">SchemaId tag for the message. Defaults to value 1.</param>
        /// <param name="schemaVersion">SchemaVersion tag for the message. Defaults to value 1.</param>
        /// <returns>Returns false if any error or exception is encountered.</returns>
        Task<bool> SendHeartBeatAsync(string token, ApplicationProfile AppProfile, int schemaId = 1, int schemaVersion = 1);

        /// <summary>
        /// Sends a message (payload) containing information about the device to the cloud.
        /// </summary>
        /// <param name="message">Message to be sent.</param>
        /// <param name="AppProfile">Application profile information, such as application name, version, etc.</param>
        /// <returns>Returns the result of the upload.</returns>
        UploadResult SendMessage(Message message, ApplicationProfile AppProfile);

        /// <summary>
        /// Sends a message (payload) containing information about the device to the cloud.
        /// </summary>
        /// <param name="message">Message to be sent.</param>
        /// <param name="Appprofile">Application profile information, such as application name, version, etc.</param>
        /// <returns>Returns the result of the upload.</returns>
        Task<UploadResult> SendMessageAsync(Message message, ApplicationProfile Appprofile);

        /// <summary>
        /// Dispose SDK Resources
        /// </summary>
        void Dispose();

        #endregion

        #region Public event
        /// <summary>
        /// Occurs when event reaches exception.
        /// </summary>
        event Common.Interfaces.ExceptionEventHandler ExceptionEvent;
        #endregion
    }
}

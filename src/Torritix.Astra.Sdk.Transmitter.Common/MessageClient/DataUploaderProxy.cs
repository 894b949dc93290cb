/*
 * Resolves where a message should be uploaded. LoadEndPoint first looks in CachePolicy under a
 * SchemaId/SchemaVersion/Priority key. On a miss, GetEndPointInfoResult posts a request body built
 * from the device, application and message profiles to the data uploader service. A successful
 * response is deserialized into EndPointInfo, cached under the same key and returned. An error
 * body carrying DisableNextApiCallDurationInSec is handed to the cache with that duration, and a
 * cached entry flagged IsDisableNextAPICall makes LoadEndPoint throw InvalidResponseException
 * instead of calling the server. Failures are rethrown with the per-call correlation id:
 * HttpRetryException, UnAuthorizedDeviceRegException and SocketException keep their types, and
 * every other failure becomes a plain Exception.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.Helper;
using Torritix.Astra.Sdk.Transmitter.Common.Interfaces;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Polly.Retry;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;
using HttpRetryException = Torritix.Astra.Sdk.Transmitter.Common.Exceptions.HttpRetryException;

namespace Torritix.Astra.Sdk.Transmitter.Common.MessageClient
{
    public class DataUploaderProxy : IDataUploaderProxy
    {
        /// <summary>
        /// On a 401 response, an error code from 10050 to 10099 inclusive means the device has to
        /// register again. A code of 10060 gives UnAuthorizedDeviceRegException, while 10100 gives
        /// HttpRetryException.
        /// </summary>
        const long reRegisterDeviceErrCodeStart = 10050;
        const long reRegisterDeviceErrCodeEnd = 10099;
        /// <summary>
        /// When size is given, it replaces the payload's byte count both in the request body and in
        /// the cache lookup.
        /// </summary>
        public EndPointInfo LoadEndPoint(DeviceProfile deviceProfile, Message message, ClientConfiguration clientConfiguration,
            ApplicationProfile applicationProfile, int? size = null)
        {
            #region :: Get EndPoint from MemoryCache

            SDKLogger.Debug("Trying to get the endpoints from cache.");
            // The body is built before the cache is checked because the cache key is taken from
            // its fields.
            DataUploaderRequest endPointKeyInfo = GetDataUploaderRequestBody(deviceProfile, message, applicationProfile, size);
            // SchemaId 12, version 3 and priority 1 give the key "12/3/1". DataClassificationId is
            // not part of the key, so messages that differ only by classification share one entry.
            string compositeKey = CreateCompositeKey(endPointKeyInfo.SchemaId, endPointKeyInfo.SchemaVersion.ToString(), endPointKeyInfo.Priority);
            if (!size.HasValue)
            {
                // GetBytes does not emit the preamble, so this is the plain UTF-8 length: "héllo"
                // counts 6 bytes.
                size = new UTF8Encoding(true).GetBytes(message.Payload.ToString()).Length;
            }
            EndPointInfo endPointInfoFromCache = CachePolicy.Instance.GetCachedEndPointInfo(compositeKey, size);
            if (endPointInfoFromCache != null)
            {
                // While the block is cached the server is not called at all, and the caller gets
                // InvalidResponseException naming the schema, version, priority and
                // classification.
                if (endPointInfoFromCache.IsDisableNextAPICall)
                {
                    SDKLogger.Info($"Invalid response exception. Next API call disabled for {endPointInfoFromCache.DisableNextAPICallDurationInSec} seconds");
                    throw new InvalidResponseException($"Next API call has been disabled for {endPointInfoFromCache.DisableNextAPICallDurationInSec} seconds" +
                        $" for {{{endPointKeyInfo.SchemaId}:{endPointKeyInfo.SchemaVersion}:{endPointKeyInfo.Priority}:{endPointKeyInfo.DataClassificationId}}}");
                }

                SDKLogger.Debug("Loaded the endpoints from cache.");
                return endPointInfoFromCache;
            }
            #endregion
            SDKLogger.Debug("Unable to load endpoints from cache. Trying to get endpoints from the server.");

            return GetEndPointInfoResult(endPointKeyInfo, message, clientConfiguration);

        }

        /// <summary>
        /// Each call makes a new GUID, which is sent as the Correlation-ID header and included in
        /// every wrapped error message.
        /// </summary>
        private EndPointInfo GetEndPointInfoResult(DataUploaderRequest dataUploaderEndpointBody, Message message, ClientConfiguration clientConfiguration)
        {
            string cid, uri;

            Guid cidGuid = Guid.NewGuid();
            cid = cidGuid.ToString();
            uri = "datauploader/api/V1/endpoint/info";


            SDKLogger.Debug("Start calling the service via http api.");
            try
            {
                var httpClient = HttpClientHelper.GetDefaultHttpClient(clientConfiguration, true);

                // A null or empty token raises ArgumentException, which the general catch below
                // turns into an Exception that carries the correlation id.
                if (string.IsNullOrEmpty(message.Token))
                {
                    throw new ArgumentException("Authorization token can not be empty."); ;
                }
                // The check ignores case, so "abc" becomes "Bearer abc" while "bearer abc" is left
                // unchanged. The prefixed value is written back to message.Token.
                if (!message.Token.StartsWith("Bearer", StringComparison.InvariantCultureIgnoreCase))
                {
                    message.Token = "Bearer " + message.Token;
                }
                httpClient.DefaultRequestHeaders.Add("Authorization", message.Token);
                httpClient.DefaultRequestHeaders.Add("Correlation-ID", cid);
                httpClient.DefaultRequestHeaders.Add("AuthType", "CertAuth");
                // The relative endpoint uri is resolved against ServerURL.
                httpClient.BaseAddress = new Uri(clientConfiguration.ServerURL);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                SDKLogger.Info("Data uploader service has been requested with correlation id: " + cid + ".");
                //Http Response
                
                var httpResponseMessage = httpClient.PostAsJsonAsync(uri, dataUploaderEndpointBody, clientConfiguration.RetryEntities).Result;

                // GetAPIErrorResponse
                string result = httpResponseMessage.Content.ReadAsStringAsync().Result;
                // The key is rebuilt in the same format LoadEndPoint reads, so the entries cached
                // here are the ones later lookups find.
                int schemaId = dataUploaderEndpointBody.SchemaId;
                int schemaVersion = dataUploaderEndpointBody.SchemaVersion;
                string endPointCompositeKey = CreateCompositeKey(schemaId, schemaVersion.ToString(), dataUploaderEndpointBody.Priority);
                // A 401 is handled before the success and retry checks. Only a parsed error code
                // in the re-registration range gives UnAuthorizedDeviceRegException, and every
                // other 401 becomes HttpRetryException.
                if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (IsUnauthErrDeviceRegistration(result))
                    {
                        throw new UnAuthorizedDeviceRegException($"Error Message: {httpResponseMessage.StatusCode}");
                    }
                    throw new HttpRetryException($"Error Message: {httpResponseMessage.StatusCode}");
                }
                // Success API Response
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    // The deserialized endpoints are stored in the cache before they are returned,
                    // so the next LoadEndPoint for this key is served from memory.
                    var endPointInfoFromServer = result == null ? null : JsonConvert.DeserializeObject<EndPointInfo>(result);

                    /////// Update endpoint info to Memory Cache
                    CachePolicy.Instance.AddEndPointToMemoryCache(endPointCompositeKey, endPointInfoFromServer);
                    if (endPointInfoFromServer.LargePayloadUploadPolicy != null)
                    {
                        SDKLogger.Debug($"LargePayload Policy is Cached for {{{dataUploaderEndpointBody.SchemaId}:{dataUploaderEndpointBody.SchemaVersion}:{dataUploaderEndpointBody.Priority}:{dataUploaderEndpointBody.DataClassificationId}}}");
                    }
                    if (endPointInfoFromServer.SmallPayloadUploadPolicies.Any())
                    {
                        SDKLogger.Debug($"SmallPayload Policy is Cached for {{{dataUploaderEndpointBody.SchemaId}:{dataUploaderEndpointBody.SchemaVersion}:{dataUploaderEndpointBody.Priority}:{dataUploaderEndpointBody.DataClassificationId}}}");
                    }
                    return endPointInfoFromServer;
                }

                // Status codes listed in Retry.httpStatusCodes become HttpRetryException. Any
                // other failure goes on to have its body parsed as ApiErrorResponse.
                if (Retry.httpStatusCodes.Contains(httpResponseMessage.StatusCode))
                {
                    throw new HttpRetryException($"Error Message: {httpResponseMessage.StatusCode}");
                }

                ApiErrorResponse apiErrorResponseRef = null;
                if (JsonValidateHelper.TryParseJson(result, out apiErrorResponseRef) && apiErrorResponseRef != null)
                {
                    StringBuilder errorMessage = new StringBuilder("");
                    // The duration is cast to int and cached under the endpoint key, even when the
                    // error list that follows is empty.
                    if (apiErrorResponseRef.DisableNextApiCallDurationInSec != null)
                    {
                        CachePolicy.Instance.AddEndPointToMemoryCache(endPointCompositeKey, (int)apiErrorResponseRef.DisableNextApiCallDurationInSec);
                    }
                    // A non-empty Errors list takes precedence over the single Error. Entries are
                    // joined without a separator, so two errors read "Error Message: {code: 1,
                    // Message: a}{code: 2, Message: b}".
                    if (apiErrorResponseRef.Errors != null && apiErrorResponseRef.Errors.Any())
                    {
                        errorMessage.Append("Error Message: ");
                        foreach (Entities.Error eItem in apiErrorResponseRef.Errors)
                        {
                            errorMessage.Append(string.Format("{{code: {0}, Message: {1}}}",
                           eItem.Code,
                           eItem.Message));
                        }
                    }
                    else
                    {
                        if (apiErrorResponseRef.Error != null)
                        {
                            errorMessage.Append("Error Message: ");
                            errorMessage.Append(string.Format("{{code: {0}, Message: {1}}}",
                                 apiErrorResponseRef.Error.Code,
                                 apiErrorResponseRef.Error.Message));
                        }
                        else
                        {
                            // A body that parses but has no errors is reported only by the status
                            // code name, for example "BadRequest".
                            throw new Exception($"{httpResponseMessage.StatusCode}");
                        }
                    }

                    throw new Exception(errorMessage.ToString());
                }
                // A body that is not valid JSON for ApiErrorResponse is reported by the status
                // code name alone.
                throw new Exception($"{httpResponseMessage.StatusCode}");
            }
            catch (HttpRetryException exp)
            {
                // The three catches below rewrap the known exception types so that their type is
                // kept while the correlation id is added.
                throw new HttpRetryException($"Data uploader service response failed with correlation id {cid}: {exp.Message}.");
            }
            catch (UnAuthorizedDeviceRegException exp)
            {
                throw new UnAuthorizedDeviceRegException($"Data uploader service response failed with correlation id {cid}: {exp.Message}.");
            }
            catch (SocketException)
            {
                // A fresh SocketException is thrown, so this case carries no correlation id.
                throw new SocketException();
            }
            catch (Exception exp)
            {
                // Host lookup failures are shortened to a fixed message, and every other message
                // is kept as it is.
                var message1 = exp.Message.Contains("No such host is known") ? "No such host is known." : exp.Message;
                // The proxy handler sees the exception before the generic wrapper is thrown, so
                // any exception it raises replaces that wrapper.
                InternetProxyExceptionHandler.CheckForAndThrowProxySettingsException(clientConfiguration.UserProxy, exp);
                throw new Exception($"Data uploader service response failed with correlation id {cid}: {message1}.");
            }
        }
        /// <summary>
        /// Create Http request body
        /// </summary>
        /// <param name="deviceProfile"></param>
        /// <param name="message"></param>
        /// <param name="applicationProfile"></param>
        /// <returns></returns>
        private DataUploaderRequest GetDataUploaderRequestBody(DeviceProfile deviceProfile, Message message, ApplicationProfile applicationProfile, int? totalMessageLength)
        {
            // The payload is measured in UTF-8 bytes unless totalMessageLength supplies the size.
            int messageLength = new UTF8Encoding(true).GetBytes(message.Payload.ToString()).Length;
            if (totalMessageLength.HasValue)
            {
                messageLength = totalMessageLength.Value;
            }
            return new DataUploaderRequest
            {
                GeoId = deviceProfile.OsProfile.GeoId,
                ServiceTag = Convert.ToString(deviceProfile.ServiceTag),
                SchemaId = message.SchemaId,
                SchemaVersion = message.SchemaVersion,
                SourceAppName = Convert.ToString(applicationProfile.SourceAgent),
                SourceAppVersion = Convert.ToString(applicationProfile.SourceVersion),
                TransmitterAppName = applicationProfile.TransmitterAgent,
                TransmitterAppVersion = applicationProfile.TransmitterVersion,
                CollectorAppName = Convert.ToString(applicationProfile.CollectingAgent),
                CollectorAppVersion = Convert.ToString(applicationProfile.CollectingVersion),
                Priority = message.Priority,
                DataClassificationId = message.DataClassification,
                PayloadSizeInBytes = messageLength,
                CustomHeaderMetadata = message.CustomHeaderMetadata
            };
        }

        /// <summary>
        /// Create composite key by merging SchemaId, SchemaVersion and Priority
        /// </summary>
        /// <param name="SchemaId"></param>
        /// <param name="SchemaVersion"></param>
        /// <param name="Priority"></param>
        /// <returns></returns>
        private string CreateCompositeKey(int SchemaId, string SchemaVersion, int Priority)
        {
            // Produces SchemaId/SchemaVersion/Priority, such as "12/3/1".
            return string.Format("{0}/{1}/{2}", SchemaId, SchemaVersion, Priority);
        }

        /// <summary>
        /// Returns true only when the body parses and its Error.Code lies in 10050 to 10099. That
        /// case is also logged, which happens only when error logging is enabled.
        /// </summary>
        private bool IsUnauthErrDeviceRegistration(string errorResponse)
        {
            AuthErrorResponse errorResponseRef = null;

            if (JsonValidateHelper.TryParseJson(errorResponse, out errorResponseRef) &&
                errorResponseRef != null && errorResponseRef.Error != null &&
                errorResponseRef.Error.Code <= reRegisterDeviceErrCodeEnd && errorResponseRef.Error.Code >= reRegisterDeviceErrCodeStart)
            {
                SDKLogger.Error($"Device registration error: Device re-registration requested");
                return true;
            }
            return false;
        }
    }
}

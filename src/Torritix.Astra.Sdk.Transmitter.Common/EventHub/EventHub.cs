/*
 * Sends one small payload to an event hub over HTTPS as a message under a per-service-tag
 * publisher, through a singleton created on first use. UploadMessage normalizes the namespace URL,
 * times SendEvent and wraps the outcome, and UploadMessageAsync runs the same work on the thread
 * pool. SendEvent builds the URL and posts with the configuration's HTTP client and retry
 * settings. Any failure status makes it throw, so callers get either a true status or an
 * exception.
 */
using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.Helper;
using Torritix.Astra.Sdk.Transmitter.Common.Interfaces;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace Torritix.Astra.Sdk.Transmitter.Common.EventHub
{
    public sealed class EventHub : IEventHub, IDisposable
    {
        private static readonly object LockObj = new object();
        private static EventHub _instance = null;
        private static BubbleException _bubbleException;
        private EventHub()
        {
            // Default private constructor
        }

        public static IEventHub Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (LockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new EventHub();
                        }

                        // Set inside the lock only on a read where the instance was null at the
                        // outer check.
                        _bubbleException = new BubbleException();
                    }
                }

                return _instance;
            }
        }

        public EventHubUploadResult UploadMessage(ClientConfiguration configuration, SmallPayloadUploadPolicy endpoint, string messageData, string serviceTag)
        {
            EventHubUploadResult eventHubUploadResult = new EventHubUploadResult();

            // The slash is added to the caller's policy object itself, so it stays there and is
            // not added again.
            if (!endpoint.NamespaceUrl.EndsWith("/"))
            {
                endpoint.NamespaceUrl += "/";
            }

            Stopwatch stopwatch = Stopwatch.StartNew();
            eventHubUploadResult.UploadStatus = SendEvent(configuration, endpoint, messageData, serviceTag);
            stopwatch.Stop();
            // Stores only the Seconds component of the elapsed time, as text.
            eventHubUploadResult.TimeTakenToSendEvent = stopwatch?.Elapsed.Seconds.ToString();

            return eventHubUploadResult;
        }

        public async Task<EventHubUploadResult> UploadMessageAsync(ClientConfiguration configuration, SmallPayloadUploadPolicy smallPayloadUploadPolicy, string messageData, string serviceTag)
        {
            return await Task.Run(() => UploadMessage(configuration, smallPayloadUploadPolicy, messageData, serviceTag));
        }

        public void Dispose()
        {
            // Clears the singleton, so the next Instance read builds a new one.
            _instance = null;
        }

        internal static bool SendEvent(ClientConfiguration configuration, SmallPayloadUploadPolicy endpoint, string messageData, string serviceTag)
        {
            string strUri = string.Format(endpoint.NamespaceUrl.Replace("sb:", "https:"));

            strUri += string.Format("{0}/publishers/{1}/messages", endpoint.EventHubName, serviceTag);

            HttpClient httpClient = HttpClientHelper.GetDefaultHttpClient(configuration);

            // The SAS token string becomes the whole Authorization header value; without one no
            // header is added here.
            if (!string.IsNullOrEmpty(endpoint.SASToken))
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", endpoint.SASToken ?? "");
            }

            // Blocks on the result, so the calling thread waits for the post to finish.
            HttpResponseMessage response = httpClient.PostAsJsonAsync(strUri, messageData, configuration.RetryEntities).Result;
            
            if (!response.IsSuccessStatusCode)
            {
                string errorInfo = response.Content.ReadAsStringAsync().Result;
                
                // Status codes in the retry set raise HttpRetryException; any other failure raises
                // Exception carrying the numeric code, reason phrase and response body.
                if (RetryLogic.Retry.httpStatusCodes.Contains(response.StatusCode))
                {
                    throw new HttpRetryException($"Failed to send small payload with error code {response.StatusCode}.");
                }
                else
                {
                    throw new Exception($"{(int)response.StatusCode} ({response.ReasonPhrase}) {errorInfo}");
                }
            }
            // Reached only on success, so this returns true.
            return response.IsSuccessStatusCode;
        }
    }
}

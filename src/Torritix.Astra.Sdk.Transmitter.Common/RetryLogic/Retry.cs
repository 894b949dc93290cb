/*
 * Runs an HTTP call under a Polly policy that repeats it on transient status codes,
 * HttpRequestException or SocketException, waiting base^attempt seconds between tries. Both the
 * base and the retry count are read from the process-wide RetryEntities singleton each time
 * HttpInvoker builds its policy, so changing that singleton affects every later call.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Polly;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Torritix.Astra.Sdk.Transmitter.Common.RetryLogic
{
    [ExcludeFromCodeCoverage]
    public class Retry
    {
        /// <summary>
        /// Transient codes are 408, 500, 502, 503 and 504; a response with any other code is
        /// returned without a retry.
        /// </summary>
        public static readonly HttpStatusCode[] httpStatusCodes = { HttpStatusCode.RequestTimeout, HttpStatusCode.InternalServerError,
            HttpStatusCode.BadGateway, HttpStatusCode.ServiceUnavailable, HttpStatusCode.GatewayTimeout};


        /// <summary>
        /// The retry count comes from WaitandRetryMaxRetryCount, except that NoRetry makes none;
        /// the strategy picks the base of the wait.
        /// </summary>
        public async Task<HttpResponseMessage> HttpInvoker(Func<Task<HttpResponseMessage>> operation, RetryOptionEnumeration retryStrategy, RetryEntities retryEntities)
        {
            // retryCount only numbers the log lines. It is local and captured by onRetry, so it
            // restarts at 1 on each call.
            int retryOptions, retryCount = 1;
            var resilienceStrategy = retryEntities;
            // This is a base, not a count. With defaults, base 2 and 3 retries wait 2, 4 and 8
            // seconds, for four calls at most; base 0 gives zero waits and base 1 gives one-second
            // waits.
            retryOptions = FetchRetryAttempts(resilienceStrategy, retryStrategy);
            // When retries run out, a last response with a listed code is returned rather than
            // thrown, and a last handled exception is rethrown. Other exception types escape on
            // the first failure, and SocketException matches only when thrown directly, not when
            // wrapped in HttpRequestException.
            return await Policy.HandleResult<HttpResponseMessage>(statusCode => httpStatusCodes.Contains(statusCode.StatusCode))
                                        .Or<HttpRequestException>()
                                        .Or<SocketException>()
                                        .WaitAndRetryAsync(retryStrategy == RetryOptionEnumeration.NoRetry ? 0 : resilienceStrategy.WaitandRetryMaxRetryCount,
                                                retryAttempt => TimeSpan.FromSeconds(Math.Pow(retryOptions, retryAttempt)),
                                                onRetry: (response, timeSpan, context) =>
                                                {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                                                    // Result is null when the attempt threw, so errorMsg
                                                    // is null here and is set from the exception below.
                                                    string errorMsg = response.Result?.StatusCode.ToString();
#pragma warning restore CS8602 // Dereference of a possibly null reference.
                                                    if (response.Exception != null)
                                                    {
#pragma warning disable CS8604 // Possible null reference argument.
                                                        errorMsg = response.Exception.InnerException?.Message ?? response.Exception.Message;
#pragma warning restore CS8604 // Possible null reference argument.
                                                    }
                                                    LogRetryMsg(retryCount, timeSpan, errorMsg);
                                                    retryCount++;
                                                })
                                        .ExecuteAsync(operation).ConfigureAwait(false);
        }

        private static void LogRetryMsg(int retryCount, TimeSpan delay, string msg)
        {
            SDKLogger.Info($"Retry Attempt = {retryCount} after {delay.TotalSeconds} seconds delay due to {msg}");
        }

        /// <summary>
        /// Maps the strategy to a wait base taken from RetryEntities; null or an unlisted value
        /// falls back to WaitandRetryExponentialvalue. The forever strategy's base defaults to 0,
        /// which means zero-second waits.
        /// </summary>
        private static int FetchRetryAttempts(RetryEntities retryEntities, RetryOptionEnumeration? retryStrategy = null)
        {
            return retryStrategy switch
            {
                RetryOptionEnumeration.SimpleRetry => retryEntities.SimpleRetryTime,
                RetryOptionEnumeration.ExponentialWaitandretry => retryEntities.WaitandRetryExponentialvalue,
                RetryOptionEnumeration.ExponentialWaitandretryForever => retryEntities.WaitandRetryForeverFixedTime,
                RetryOptionEnumeration.NoRetry => retryEntities.NoRetry,
                _ => retryEntities.WaitandRetryExponentialvalue
            };
        }
    }

    /// <summary>
    /// Shared retry settings reached only through GetInstance, since the constructor is private.
    /// The properties are plain mutable ints with no range check.
    /// </summary>
    public sealed class RetryEntities
    {
        private RetryEntities()
        {
        }
        private const int maxRetryCount = 3;
        private const int exponentialWaitRetry = 2;
        
        /// <summary>
        /// Used as the base only under NoRetry, where the retry count is 0 and so no wait is ever
        /// computed.
        /// </summary>
        public int NoRetry
        {
            get;
            set;
        }
        /// <summary>
        /// Base for SimpleRetry; left at 0, it makes each wait zero seconds.
        /// </summary>
        public int SimpleRetryTime
        {
            get;
            set;
        }
        public int WaitandRetryMaxRetryCount
        {
            get;
            set;
        } = maxRetryCount;
        public int WaitandRetryExponentialvalue
        {
            get;
            set;
        } = exponentialWaitRetry;
        public int ExponentialBackoffRetrycount
        {
            get;
            set;
        }
        public int ExponentialBackoffExponentialvalue
        {
            get;
            set;
        }
        public int WaitandRetryForeverFixedTime
        {
            get;
            set;
        }

        private static RetryEntities? _instance;
        private static readonly object _instanceLock = new();

        /// <summary>
        /// The outer null check skips the lock once the instance exists. The inner check stops two
        /// threads that both saw null from each creating an instance.
        /// </summary>
        public static RetryEntities GetInstance()
        {
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new RetryEntities();
                    }
                }
            }
            return _instance;
        }
    }
}

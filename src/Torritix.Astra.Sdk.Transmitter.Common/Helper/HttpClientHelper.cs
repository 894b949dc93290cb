/*
 * Builds configured HttpClient instances. GetDefaultHttpClient picks a proxy: the caller's
 * IWebProxy, the system proxy for the server URL, or one built from an explicit proxy URI and
 * credentials. It can attach a certificate callback and always applies the configured timeout. The
 * callback checks certificates against a domain name held in a static field that each
 * GetDefaultHttpClient call overwrites, so earlier clients validate against the most recently
 * supplied configuration.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;

namespace Torritix.Astra.Sdk.Transmitter.Common.Helper
{
    public class HttpClientHelper
    {
        public const string AuthorizationHeaderName = "AuthorizationKey";
        public const string HmacHeaderName = "Hmac";
        public const string TokenHeaderName = "Token";
        public const string EntropyHeaderName = "Entropy";
        public const string SerialNumberHeaderName = "SerialNumber";

        static string domainName = string.Empty;

        /// <summary>
        /// Accepts only absolute, well-formed URIs; a relative path such as "/api", or a blank
        /// string, returns false.
        /// </summary>
        public static bool IsValidUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;

            return Uri.IsWellFormedUriString(url, UriKind.Absolute);
        }

        public static HttpClient GetDefaultHttpClient(ClientConfiguration clientConfiguration, bool isDomainValidationRequired = true, HttpClientHandler mainHandler = null)
        {
            HttpClient client = null;

            domainName = clientConfiguration.DomainName;

            TimeSpan timeout;

            // ValidateProxy either throws or returns true. So the else branch runs exactly when
            // UserProxy is set without an IWebProxy and its ProxyUri passed validation.
            if (clientConfiguration.UserProxy == null || (clientConfiguration.UserProxy?.Proxy!=null || !ValidateProxy(clientConfiguration.UserProxy)))
            {
                // A handler passed in by the caller is used as is and gets no certificate
                // callback, even when domain validation is requested.
                if (mainHandler == null && isDomainValidationRequired)
                {
                    mainHandler = new HttpClientHandler
                    {
                        ServerCertificateCustomValidationCallback = ServerCertificateCustomValidation
                    };
                }

                if (mainHandler == null && !isDomainValidationRequired)
                {
                    mainHandler = new HttpClientHandler();
                }

                // This is true only when UserProxy is null: the system proxy for ServerURL is used
                // with default credentials. Either way, the handler's Proxy is replaced, including
                // on a caller-supplied handler.
                if (clientConfiguration.UserProxy?.Proxy == null)
                {
                    IWebProxy proxy = WebRequest.Create(clientConfiguration.ServerURL).Proxy;
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    mainHandler.Proxy = proxy;
                }
                else
                {
                    mainHandler.Proxy = clientConfiguration.UserProxy.Proxy;
                }

                client = new HttpClient(mainHandler);
            }
            else
            {
                var uri = $"{clientConfiguration.UserProxy.ProxyUri}:{clientConfiguration.UserProxy.ProxyUri.Port}";
                var credentials = new NetworkCredential(clientConfiguration.UserProxy.Username, clientConfiguration.UserProxy.Password, clientConfiguration.UserProxy.Domain);
                // Credentials from UserProxy are attached to the proxy, default credentials are
                // off, no pre-authentication is sent and local addresses are not bypassed.
                var proxy = new WebProxy(uri, false)
                {
                    UseDefaultCredentials = false,
                    Credentials = credentials
                };
                var credentialedHandler = new HttpClientHandler
                {
                    Proxy = proxy,
                    PreAuthenticate = false,
                    UseDefaultCredentials = false
                };
                if (isDomainValidationRequired)
                {
                    credentialedHandler.ServerCertificateCustomValidationCallback = ServerCertificateCustomValidation;
                }
                client = new HttpClient(credentialedHandler);
            }

            // The timeout is in whole seconds, so 30 gives a 30-second limit; a value of zero or
            // less is rejected by the HttpClient.Timeout setter.
            timeout = new TimeSpan(0, 0, clientConfiguration.Timeout);
            client.Timeout = timeout;

            return client;

        }

        /// <summary>
        /// Accepts only certificates with no policy errors whose CN equals the configured domain
        /// and whose O is "Torritix".
        /// </summary>
        private static bool ServerCertificateCustomValidation(HttpRequestMessage requestMessage, X509Certificate2
 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslErrors)
        {
            if (certificate != null && !string.IsNullOrWhiteSpace(certificate.Subject))
            {
                // Splits the subject on commas, then on '='. For example, "CN=host1, O=Torritix"
                // becomes {CN: host1, O: Torritix}. A repeated attribute or a part without '='
                // throws instead of returning false.
                var parts = certificate.Subject.Split(',').Select(s => s.Trim().Split('=')).ToDictionary(a => a[0], a => a[1]);
                if (parts != null && parts.Any(x => x.Key == "CN") && parts.Any(x => x.Key == "O"))
                {
                    // Both comparisons are exact and case-sensitive, and an empty stored domain
                    // name fails every certificate.
                    bool validated = sslErrors == System.Net.Security.SslPolicyErrors.None && !string.IsNullOrWhiteSpace(domainName) && domainName == parts["CN"] && "Torritix" == parts["O"];
                    if (validated)
                    {
                        SDKLogger.Debug("ServerCertificateCustomValidation: Domain validation successful.");
                        return validated;
                    }
                    else
                    {
                        SDKLogger.Error("ServerCertificateCustomValidation: Domain validation failed.");
                        return validated;
                    }
                }
            }

            // Reached when the certificate is null, has a blank subject, or lacks a CN or an O
            // entry.
            SDKLogger.Error("ServerCertificateCustomValidation:Domain validation failed.");
            return false;
        }

        /// <summary>
        /// Throws ProxySettingException for a ProxyUri that is not a well-formed URI string; a null
        /// proxy or ProxyUri returns true.
        /// </summary>
        private static bool ValidateProxy(ProxySettings proxy)
        {
            if (proxy != null && proxy.ProxyUri != null && !Uri.IsWellFormedUriString(proxy.ProxyUri.ToString(), UriKind.RelativeOrAbsolute))
            {
                throw new ProxySettingException("Invalid Proxy Configuration.");
            }
            return true;
        }

    }
}

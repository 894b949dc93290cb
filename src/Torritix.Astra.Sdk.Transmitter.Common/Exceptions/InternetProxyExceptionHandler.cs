/*
 * Converts low-level network failures into SDK exceptions that say what went wrong. The entry
 * point looks at the innermost exception and acts only when its exact type is
 * HttpRequestException, WebException, SocketException or NoInternetException. It then marks any
 * UploadResult for a later retry and picks NoInternetException, ProxySettingException or a generic
 * host error. NetworkInterface.GetIsNetworkAvailable tells a dead network apart from proxy or DNS
 * trouble. When no rule matches, the method returns without throwing.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [ExcludeFromCodeCoverage]
    public static class InternetProxyExceptionHandler
    {
        private const string NATIVE_ERROR_CODE = "NativeErrorCode";
        private const string HTTP_EXCEPTION_MESSAGE_KEY = "Message";
        internal const string NO_INTENRET_EXCEPTION_MESSAGE = "No intertnet or Network disconnected.";
        internal const string POLICY_DOWN_EXCEPTION_MESSAGE = "Policy API is down";
        /// <summary>
        /// The exception argument must not be null. The type checks compare exact types, so a
        /// subclass such as ProxySettingException, which derives from WebException, enters no
        /// branch.
        /// </summary>
        public static void CheckForAndThrowProxySettingsException(ProxySettings proxySettings,Exception exception, UploadResult uploadResult = null)
        {
            if (exception.GetBaseException().GetType() == typeof(HttpRequestException) || exception.GetBaseException().GetType() == typeof(System.Net.WebException)
                || exception.GetBaseException().GetType() == typeof(System.Net.Sockets.SocketException) || exception.GetBaseException().GetType()== typeof(NoInternetException))
            {
                // This is set before any throw, so the caller's UploadResult already reads
                // FailureRetryLater even when the method ends by throwing.
                if(uploadResult!=null)
                    uploadResult.TransmissionAction = TransmissionActionResult.FailureRetryLater;
                if (exception.GetBaseException().GetType() == typeof(WebException) || exception.GetBaseException().GetType() == typeof(SocketException)
                    || (exception.InnerException != null && exception.InnerException.GetBaseException().GetType() == typeof(WebException)))
                {
                    WebException webEx  ;
                    if (exception.GetBaseException().GetType() == typeof(WebException) || exception.GetBaseException().GetType() == typeof(SocketException))
                    {
                        // Takes the first WebException in the chain; a bare socket failure has none.
                        Exception current = exception;
                        while (current != null && !(current is WebException))
                            current = current.InnerException;
                        webEx = current as WebException;
                        // With no WebException anywhere in the chain, this is a bare socket
                        // failure: it throws NoInternetException if the network is down and
                        // otherwise returns unconverted.
                        if (webEx == null)
                        {
                            if (!NetworkInterface.GetIsNetworkAvailable())
                                throw new NoInternetException(NO_INTENRET_EXCEPTION_MESSAGE);
                            return;
                        }
                    }
                    else
                    {
                        webEx = (WebException)exception.GetBaseException().InnerException;
                    }

                    // Handle connect failure when connection is disconnected
                    if (webEx.Status == WebExceptionStatus.ConnectFailure
                        || webEx.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        // With the network up, a connect or name-resolution failure is blamed on
                        // the proxy only when proxySettings were supplied; without them, the
                        // method returns normally.
                        if (!NetworkInterface.GetIsNetworkAvailable())
                            throw new NoInternetException(NO_INTENRET_EXCEPTION_MESSAGE);
                        else if(proxySettings!=null)
                            throw new ProxySettingException(webEx.Message, webEx);

                    }
                    else if ((webEx?.Response != null && ((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired) ||
                        (webEx.Status == WebExceptionStatus.ProxyNameResolutionFailure))
                    {
                        // A 407 response or a failure to resolve the proxy host always becomes
                        // ProxySettingException; any other WebException status returns
                        // unconverted.
                        throw new ProxySettingException(webEx.Message, webEx);
                    }

                }
                else if (exception.InnerException?.GetType() == typeof(HttpRequestException))
                {
                    // Serialization errors are swallowed and leave the string empty, which skips
                    // the native-code check.
                    string jsonException = string.Empty;
                    try
                    {
                        if (exception.InnerException?.GetBaseException()?.GetType() == typeof(SocketException))
                        {
                            jsonException = JsonConvert.SerializeObject((SocketException)exception.InnerException.GetBaseException());
                        }
                        else
                        {
                            // If the HttpRequestException has no inner exception, this yields
                            // "null". That deserializes to a null dictionary, so the check is
                            // skipped.
                            jsonException = JsonConvert.SerializeObject((exception.InnerException as HttpRequestException)?.InnerException);
                        }

                    }
                    catch (Exception ) { }

                    if (!string.IsNullOrEmpty(jsonException))
                    {
                        var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonException);
                        int nativeerrorcode = 0;
                        // Only a NativeErrorCode that parses as an int and names a defined
                        // HttpNativeErrorCode member leads to a throw; any other value returns
                        // without converting.
                        if (dict != null && dict.ContainsKey(NATIVE_ERROR_CODE) && int.TryParse(dict[NATIVE_ERROR_CODE].ToString(), out nativeerrorcode) &&
                            Enum.IsDefined(typeof(HttpNativeErrorCode), nativeerrorcode))
                        {
                            // DNS_NOT_FOUND counts as no internet even when an interface is up;
                            // any other defined code on a working network becomes a generic "No
                            // such host is known." exception.
                            if (!NetworkInterface.GetIsNetworkAvailable() || nativeerrorcode == (int)HttpNativeErrorCode.DNS_NOT_FOUND)
                                throw new NoInternetException(NO_INTENRET_EXCEPTION_MESSAGE);
                            else
                                throw new Exception("No such host is known.");
                        }
                    }
                }
            }
        }

    }
}

/*
 * Loads the service endpoint and domain name from a JSON manifest resource embedded in this
 * assembly into static properties. ReadServiceEndpoint must run before WebSvcEndPoint or
 * DomainName is read; otherwise both stay null.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Torritix.Astra.Sdk.Transmitter.Common.Helper
{
    public class ServiceConfiguration
    {
        private static string _websvcendpoint;
        public static string DomainName { get; private set; }
        public static string WebSvcEndPoint
        {
            get
            {
                // The first read appends a trailing slash to the stored value, so "host/api"
                // becomes "host/api/" and callers can append relative paths.
                if (!string.IsNullOrWhiteSpace(_websvcendpoint) && !_websvcendpoint.EndsWith("/"))
                {
                    _websvcendpoint += "/";
                }
                return _websvcendpoint;
            }
            private set
            {
                _websvcendpoint = value;
            }
        }
        public static void ReadServiceEndpoint()
        {
            ServiceEndpoint serviceEndpoint = ReadEndpoint();
            WebSvcEndPoint = serviceEndpoint.WebSvcEndPoint;
            DomainName = serviceEndpoint.DomainName;
        }

        private static ServiceEndpoint ReadEndpoint()
        {
            try
            {

                // The last manifest resource name is taken as the config file; an assembly with no
                // resources makes Last throw, and the catch below wraps that.
                string resourceFileName = Assembly.GetExecutingAssembly()?.GetManifestResourceNames()?.Last();
                if (resourceFileName == null)
                {
                    throw new Exception("Endpoint config file not found.");
                }

                using (var stream = Assembly.GetExecutingAssembly()?.GetManifestResourceStream(resourceFileName))
                {
                    if (stream == null)
                    {
                        return null;
                    }

                    using (var reader = new StreamReader(stream))
                    {
                        var endpoint = JsonConvert.DeserializeObject<ServiceEndpoint>(reader.ReadToEnd());
                        // Rejects a document where either required value is missing or blank.
                        if (endpoint == null || string.IsNullOrWhiteSpace(endpoint.DomainName) || string.IsNullOrWhiteSpace(endpoint.WebSvcEndPoint))
                        {
                            throw new Exception("Service endpoint can not be empty.");
                        }
                        return endpoint;

                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the ones thrown above, is logged and rethrown as a
                // plain Exception that carries only the message, for example "Failed to read the
                // endpoint config: Service endpoint can not be empty."
                SDKLogger.Error("Failed to read the endpoint config.", ex);
                throw new Exception("Failed to read the endpoint config: " + ex.Message);
            }
        }
    }
}

/*
 * Pairs a web service endpoint with its domain name.
 */
namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    public class ServiceEndpoint
    {
        public string WebSvcEndPoint { get; set; }
        public string DomainName { get; set; }
    }
}

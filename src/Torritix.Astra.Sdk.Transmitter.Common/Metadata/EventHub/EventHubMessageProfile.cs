/*
 * Event hub message profile adding nothing to MessageProfile.
 */
namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata.EventHub
{
    public class EventHubMessageProfile : MessageProfile
    {
    }
}

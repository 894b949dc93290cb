/*
 * Three contextual network kinds with fixed integer values 0, 1, 2.
 */
namespace NetworkContextualPrivacy
{
    public enum ContextualNetworkType
    {
        Corporate = 0,
        Public = 1,
        Private = 2
    }
}

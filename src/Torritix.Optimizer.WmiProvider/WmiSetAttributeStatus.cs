namespace Torritix.Optimizer.WmiProvider
{
    enum WmiSetAttributeStatus : int
    {
        Success = 0,
        Failed,
        Not_Supported
    }
}

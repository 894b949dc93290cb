namespace Torritix.Optimizer.WmiProvider
{
    enum WmiLockAttributeStatus : int
    {
        Success = 0,
        Failed
    }
}

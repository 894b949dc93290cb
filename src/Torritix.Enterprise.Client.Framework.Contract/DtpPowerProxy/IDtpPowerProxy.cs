namespace Torritix.Enterprise.Client.Framework.Contract.DtpPowerProxy
{
    /// <summary>
    /// A plugin that clients use through its settings only.
    /// </summary>
    public interface IDtpPowerProxy : IContract
    {
    }
}

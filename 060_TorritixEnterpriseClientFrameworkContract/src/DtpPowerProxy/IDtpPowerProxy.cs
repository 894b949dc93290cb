namespace Torritix.Enterprise.Client.Framework.Contract.DtpPowerProxy
{
    /// <summary>
    /// A plug-in that clients use through its settings only.
    /// </summary>
    public interface IDtpPowerProxy : IContract
    {
    }
}

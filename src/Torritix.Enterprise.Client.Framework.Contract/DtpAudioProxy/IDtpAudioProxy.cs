namespace Torritix.Enterprise.Client.Framework.Contract.DtpAudioProxy
{
    /// <summary>
    /// A plugin that clients use through its settings only.
    /// </summary>
    public interface IDtpAudioProxy : IContract
    {
    }
}

namespace Torritix.Enterprise.Client.Framework.Contract.DtpAudioProxy
{
    /// <summary>
    /// A plug-in that clients use through its settings only.
    /// </summary>
    public interface IDtpAudioProxy : IContract
    {
    }
}

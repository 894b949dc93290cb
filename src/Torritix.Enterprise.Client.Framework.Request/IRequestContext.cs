namespace Torritix.Enterprise.Client.Framework.Request
{
    /// <summary>
    /// Who a call came from: an external client (ExternalRequestContext) or another plugin
    /// (InternalRequestContext).
    /// </summary>
    public interface IRequestContext
    {
    }
}

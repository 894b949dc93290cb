namespace Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics
{
    /// <summary>
    /// A plug-in that clients use through its settings only.
    /// </summary>
    public interface IDiscreteGraphics : IContract
    {
    }
}

namespace Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics
{
    /// <summary>
    /// A plugin that clients use through its settings only.
    /// </summary>
    public interface IDiscreteGraphics : IContract
    {
    }
}

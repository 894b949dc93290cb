using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;

namespace Torritix.Astra.Sdk.Transmitter.Common.Interfaces
{
    /// <summary>
    /// Raised when an upload fails.
    /// </summary>
    public delegate void ExceptionEventHandler(object sender, ExceptionReachedEventArgs e);
}

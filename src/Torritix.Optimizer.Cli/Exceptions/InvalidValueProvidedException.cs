using System;

namespace Torritix.Optimizer.Cli.Exceptions
{
    /// <summary>
    /// A setting name, a value or a command option the CLI cannot use; its message is shown as is.
    /// </summary>
    public sealed class InvalidValueProvidedException : Exception
    {
        public InvalidValueProvidedException(string message)
            : base(message)
        {
        }
    }
}

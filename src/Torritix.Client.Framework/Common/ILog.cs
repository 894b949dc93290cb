using System;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Logger of the client framework; <see cref="Interfaces.IAgent.CreateLogger"/> hands one out.
    /// </summary>
    public interface ILog
    {
        void Trace(string message);
        void Trace(Exception exception, string message);
        void Debug(string message);
        void Info(string message);
        void Warning(string message);
        void Error(string message);
        void Error(Exception exception, string message);
        void Error(string message, Exception exception);
    }
}

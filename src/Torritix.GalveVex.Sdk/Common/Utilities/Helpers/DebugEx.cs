using System;
using System.Runtime.CompilerServices;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    /// Debug tracing of a class through its logger.
    /// </summary>
    public class DebugEx
    {
        private readonly IDtpLog _log;

        public DebugEx(IDtpLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Traces the entry of the calling member now and its exit when the result is disposed.
        /// </summary>
        public IDisposable TraceEntryAndExit([CallerMemberName] string member = null)
        {
            _log?.Trace($"Entering {member}");
            return new MarshalableDisposable(() => _log?.Trace($"Exiting {member}"));
        }
    }

    /// <summary>
    /// Base of the classes that trace through a <see cref="Helpers.DebugEx"/> of their logger.
    /// </summary>
    public class DebugExProperty
    {
        protected DebugExProperty() : this(null)
        {
        }

        protected DebugExProperty(IDtpLog log)
        {
            DebugEx = new DebugEx(log);
        }

        protected DebugEx DebugEx { get; }
    }
}

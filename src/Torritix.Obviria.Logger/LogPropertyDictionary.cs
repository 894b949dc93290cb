using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// Named values logged with an event; a value may itself be a dictionary.
    /// </summary>
    public sealed class LogPropertyDictionary : Dictionary<String, Object>
    {
    }
}

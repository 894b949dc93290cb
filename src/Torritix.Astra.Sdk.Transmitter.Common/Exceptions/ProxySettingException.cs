using System;
using System.Net;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>
    /// An exception that is thrown if there is an error with proxy/authentication setting
    /// </summary>
    [Serializable]
    public class ProxySettingException : WebException
    {
        #region Constructors

        public ProxySettingException()
        {
        }

        public ProxySettingException(string message) : base(message)
        {
        }

        public ProxySettingException(string message, Exception inner) : base(message, inner)
        {
        }

        #endregion
    }
}

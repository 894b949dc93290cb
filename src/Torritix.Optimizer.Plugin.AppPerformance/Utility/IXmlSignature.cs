using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;

namespace Torritix.Optimizer.Plugin.AppPerformance.Utility
{
    /// <summary>
    /// Sign a xml file with signature
    /// </summary>
    public interface IXmlSignature
    {
        /// <summary>
        /// Takes XML text and returns the signed XML as text.
        /// </summary>
        string SignXml(string xmlText);
    }
}

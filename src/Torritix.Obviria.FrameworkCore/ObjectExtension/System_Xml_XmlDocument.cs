using System.Xml;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Xml_XmlDocument
    {
        /// <summary>
        /// Reader of the product's encrypted configuration. No decoder of that format is written: the
        /// document is left as read and the result is false, so callers use it as plain XML.
        /// </summary>
        public static bool Decrypt(this XmlDocument document, byte[] key, byte[] iv, byte[] readKey)
        {
            return false;
        }
    }
}

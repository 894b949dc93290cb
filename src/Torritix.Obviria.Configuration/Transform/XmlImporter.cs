using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torritix.Obviria.Configuration.Transform
{
    /// <summary>
    /// Reads settings from XML: below the root element, each element is an item named by its path
    /// ("Scope.Setting"); an array's items are the child elements of its setting.
    /// </summary>
    public sealed class XmlImporter : ConfigStreamImporter
    {
        private IEnumerator<XElement> _Elements;

        public XmlImporter(Stream inStream, bool leaveOpen = false) : base(inStream, leaveOpen)
        {
        }

        public override ImportItem Read()
        {
            if (_Elements == null)
            {
                _Elements = XDocument.Load(Stream).Root.Descendants().GetEnumerator();
            }
            return _Elements.MoveNext() ? new XmlImportItem(_Elements.Current) : null;
        }

        private sealed class XmlImportItem : ImportItem
        {
            private readonly XElement _Element;

            public XmlImportItem(XElement element)
                : base(string.Join(".", element.AncestorsAndSelf().Reverse().Skip(1).Select(item => item.Name.LocalName)))
            {
                this._Element = element;
            }

            public override object GetValue(Type valueType)
            {
                return ValueConverter.FromXml(_Element, valueType);
            }
        }
    }
}

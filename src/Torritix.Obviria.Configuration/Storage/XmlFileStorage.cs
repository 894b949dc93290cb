using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// Keeps the values in an XML file, one element per setting ("A.B" is element B inside A). The
    /// file is read once and written on every change, so the values survive a restart.
    /// </summary>
    public sealed class XmlFileStorage : ConfigStorage
    {
        private const string ROOT_ELEMENT = "Configuration";
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(XmlFileStorage));

        private readonly string _Path;
        private readonly XDocument _Document;

        public XmlFileStorage(string path)
        {
            this._Path = path ?? throw new ArgumentNullException(nameof(path));
            this._Document = Load(path);
        }

        public override bool TryRead(string name, Type type, out object value)
        {
            lock (_Document)
            {
                var element = Find(name, false);
                value = element == null ? null : ValueConverter.FromXml(element, type);
                return element != null;
            }
        }

        public override void Write(string name, object value)
        {
            lock (_Document)
            {
                ValueConverter.ToXml(Find(name, true), value);
                Save();
            }
        }

        public override void Remove(string name)
        {
            lock (_Document)
            {
                var element = Find(name, false);
                if (element != null)
                {
                    element.Remove();
                    Save();
                }
            }
        }

        /// <summary>
        /// A missing file starts empty; so does an unreadable one, which the next write replaces.
        /// </summary>
        private static XDocument Load(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    return XDocument.Load(path);
                }
                catch (XmlException e)
                {
                    _Logger.Error("Load: " + path + " is no readable XML, starting empty", e);
                }
            }
            return new XDocument(new XElement(ROOT_ELEMENT));
        }

        private XElement Find(string name, bool create)
        {
            var element = _Document.Root;
            foreach (var part in name.Split('.'))
            {
                var child = element.Element(part);
                if (child == null)
                {
                    if (!create)
                    {
                        return null;
                    }
                    element.Add(child = new XElement(part));
                }
                element = child;
            }
            return element;
        }

        private void Save()
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(_Path));
            Directory.CreateDirectory(directory);
            _Document.Save(_Path);
        }
    }
}

/*
 * Reads and writes XML-serialized objects and configuration files, where a file on disk may be
 * encrypted. ReadEncryptedXmlFile is the shared reading path: it loads decryption parameters from
 * an embedded resource, runs the decrypt step on the loaded document and hands back an in-memory
 * copy positioned at its start. Deserialize and ConfigureInMemoryStorage consume that stream,
 * while Serialize writes plain indented UTF-8 XML. Deserialize and Serialize catch exceptions
 * raised inside their try blocks and log them, leaving the caller with default(T) or an unwritten
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.Logger;
using File = System.IO.File;

namespace Torritix.Enterprise.Client.Framework.Serialization
{
    public static class Xml
    {
        /// <summary>
        /// Specified Class passed in with the XmlFile Information.
        /// </summary>
        /// <typeparam name="T">Specified Class of data being passed to serialize.</typeparam>
        /// <param name="xmlFile">XML file with the specified class.</param>
        /// <returns>Deserialized or empty version of the specified class.</returns>
        public static T Deserialize<T>(FileInfo xmlFile)
        {
            try
            {
                // A null, blank-named or missing file is logged as a warning and yields
                // default(T), which is null for reference types, without reaching the catch
                // blocks.
                if ((xmlFile == null) || string.IsNullOrWhiteSpace(xmlFile.FullName) ||
                    (xmlFile.Exists == false))
                {
                    var path = xmlFile == null ? string.Empty : xmlFile.FullName;

                    _Logger.Warn("Deserialize: File doesn't exist. " + path);
                    return default(T);
                }

                var ser = new XmlSerializer(typeof(T));
                // The decryption flag is not used here; the stream holds the document as saved
                // after the decrypt step either way.
                ReadEncryptedXmlFile(xmlFile.FullName, out var ms);
                var result = (T)ser.Deserialize(ms);

                ms.Dispose();

                return result;
            }
            catch (System.Security.SecurityException secex)
            {
                _Logger.Error($"Deserialize: Failed to read {typeof(T).Name}.  Access is denied.", secex);
            }
            catch (ArgumentException argEx)
            {
                _Logger.Error("Deserialize: Only one NameTable property can be set.", argEx);
            }
            catch (Exception e)
            {
                _Logger.Error(string.Format("{0}: Failed to read {1} from file {2}",
                    nameof(Deserialize),
                    typeof(T).Name,
                    xmlFile),
                    e);
            }

            return default(T);
        }


        /// <summary>
        /// Specified Class passed in with the XmlFile Information.
        /// </summary>
        /// <typeparam name="T">Specified Class of data being passed to serialize.</typeparam>
        /// <param name="value">Class with that data that will be serialized</param>
        /// <param name="xmlFile">XML file with the specified class.</param>
        public static void Serialize<T>(T value, FileInfo xmlFile)
        {
            // These checks only log a warning; the write below still runs, and FileMode.Create
            // creates a missing file or truncates an existing one. xmlFile must not be null,
            // because its members are read before the try.
            if (string.IsNullOrWhiteSpace(xmlFile.FullName) || (xmlFile.Exists == false) ||
                xmlFile.IsReadOnly || xmlFile.Attributes.HasFlag(FileAttributes.Hidden) ||
                xmlFile.Attributes.HasFlag(FileAttributes.Directory))
            {
                _Logger.Warn(string.Format("{0}: Cannot write to {1}",
                    nameof(Deserialize),
                    xmlFile));
            }

            try
            {
                var ser = new XmlSerializer(typeof(T));

                using (var fs = xmlFile.Open(FileMode.Create, FileAccess.Write, FileShare.None))
                using (var xtw = new XmlTextWriter(fs, System.Text.Encoding.UTF8) { Formatting = Formatting.Indented })
                {
                    var ns = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace suppresses the default xsi
                    // and xsd namespace declarations on the root element.
                    ns.Add(string.Empty, string.Empty);
                    ser.Serialize(xtw, value, ns);
                }
            }
            catch (ArgumentException ae)
            {
                _Logger.Error("Could not write to memory stream.", ae);
            }
            catch (InvalidOperationException ioe)
            {
                // XmlSerializer reports type and content errors as an InvalidOperationException
                // with the cause inside, so the inner exception is what gets logged; an exception
                // without one is not logged.
                var ie = ioe.InnerException;
                if (ie != null)
                {
                    _Logger.Error(string.Format("{0}: Failed to Serialize {1} from file {2}",
                        nameof(Serialize),
                        typeof(T).Name,
                        xmlFile),
                        ie);
                }
            }
            catch (Exception e)
            {
                _Logger.Error(string.Format("{0}: Failed to write {1} to file {2}",
                    nameof(Deserialize),
                    typeof(T).Name,
                    xmlFile),
                    e); ;
            }
        }


        public static void ConfigureInMemoryStorage<T>(string filePath)
        {
            // Order matters: the reset clears T's current configuration, and the in-memory storage
            // must be configured before Import so the imported values land in it.
            ConfigManager.ResetAll(typeof(T), true);
            ConfigManager.Configure(
              typeof(T),
              new FirstReadLastWriteSelector(new ConfigStorage[] { new InMemoryStorage() }),
              true);
            // Stream.Null gives finally something to dispose. Out arguments are passed by
            // reference, so s already holds the MemoryStream that ReadEncryptedXmlFile assigns on
            // entry, and it is disposed even if reading or importing throws.
            var s = Stream.Null;
            try
            {
                ReadEncryptedXmlFile(filePath, out s);
                ConfigManager.Import(typeof(T), new XmlImporter(s, false), true);
            }
            finally { s.Dispose(); }
        }


        public static bool ReadEncryptedXmlFile(string filePath, out Stream xmlStream)
        {
            string key = "";
            string iv = "";
            string readKey = "";
            var document = new XmlDocument();
            var isEncrypted = false;

            xmlStream = new MemoryStream();
            Assembly a = Assembly.GetExecutingAssembly();
            // Single throws unless exactly one embedded resource name ends with this suffix.
            var name = a.GetManifestResourceNames().Single((str) => str.EndsWith(_XmlDecryptProps));

            using (Stream stream = a.GetManifestResourceStream(name))
            {
                // Element names are matched by substring, and later matches overwrite earlier
                // ones, so the last element containing each marker supplies its value; other
                // elements are ignored.
                foreach (var xmlDecryptProp in XDocument.Load(stream).Descendants().ToList())
                {
                    if (xmlDecryptProp.Name.ToString().Contains("ConfigEncryptKey"))
                    {
                        key = xmlDecryptProp.Value;
                    }
                    else if (xmlDecryptProp.Name.ToString().Contains("ConfigEncryptIV"))
                    {
                        iv = xmlDecryptProp.Value;
                    }
                    else if (xmlDecryptProp.Name.ToString().Contains("ConfigReadKey"))
                    {
                        readKey = xmlDecryptProp.Value;
                    }
                }
            }

            using (var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                document.Load(fileStream);

                // Decrypt receives the hex-decoded parameters. The document is saved below
                // whatever Decrypt returns, and only its return value sets isEncrypted.
                if (Obviria.FrameworkCore.ObjectExtension.System_Xml_XmlDocument.Decrypt(document,
                    ConvertEx.HexStringDecode(key),
                    ConvertEx.HexStringDecode(iv),
                    ConvertEx.HexStringDecode(readKey)))
                {
                    isEncrypted = true;
                }

                document.Save(xmlStream);
                // Rewinds the stream so callers read the document from its start rather than from
                // the end just written.
                xmlStream.Position = 0;
            }

            return isEncrypted;
        }


        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Xml));
        private static string _XmlDecryptProps = "Torritix.Enterprise.Client.Framework.props";
    }
}

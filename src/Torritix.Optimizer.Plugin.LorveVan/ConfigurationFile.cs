using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Torritix.Obviria.Logger;
using LorveVan;

namespace Torritix.Optimizer.Plugin.LorveVan
{
    /// <summary>
    /// This is class that deserializes from an XML config file to a config object. This class
    /// will validate that the XML file matches the schema represented by the same object.
    /// </summary>
    public static class ConfigurationFile
    {
        private static readonly ILog _Logger;
        private static readonly IPathValidator _PathValidator;

        static ConfigurationFile()
        {
            _Logger = LogManager.GetLogger(typeof(ConfigurationFile));
            _PathValidator = new PathValidator();
        }

        ///<summary>Sets a valid object to 'config' and returns true if the file is readable and is valid, or returns false and sets 'config' to null.</summary>
        public static bool ReadFromFile<T>(out T config, string filePath)
        {
            try
            {
                // The validated path, not the caller's string, is opened below.
                if (!_PathValidator.ValidateExistedFilePath(filePath, out string validatedPath, true))
                {
                    _Logger.Warn("ReadFromFile: File doesn't exist: " + filePath);
                    config = default;
                    return false;
                }

                var serializer = new XmlSerializer(typeof(T));
                var xmlReaderSettings = new XmlReaderSettings
                {
                    ValidationType = ValidationType.Schema,
                };
                // Inline and xsi:schemaLocation schemas are both used for validation, and
                // validation errors throw into the catch, so an invalid file returns false.
                xmlReaderSettings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
                xmlReaderSettings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
                xmlReaderSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;

                using (var reader = XmlReader.Create(validatedPath, xmlReaderSettings))
                {
                    // Deserialization errors, including schema validation failures, are caught
                    // below and turn into false with config set to default.
                    config = (T)serializer.Deserialize(reader);
                }

                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error("ReadFromFile: Failed to read " + typeof(T).Name + " from file " + filePath, ex);
                config = default;
                return false;
            }
        }

        /// <summary>Returns true if the object was successfully written as XML. Returns false if the file could not be written.</summary>
        public static bool WriteToFile<T>(T config, string filePath)
        {
            try
            {
                var ns = new XmlSerializerNamespaces();
                // An empty prefix mapped to an empty namespace stops the serializer adding the xsi
                // and xsd namespace declarations to the root.
                ns.Add(string.Empty, string.Empty);
                var serializer = new XmlSerializer(typeof(T));

                byte[] data;
                // Serialising into memory first means a serialisation error never truncates or
                // replaces an existing file.
                using (var stream = new MemoryStream())
                using (var writer = new FullEndXmlTextWriter(stream, Encoding.UTF8) { Formatting = Formatting.Indented })
                {
                    serializer.Serialize(writer, config, ns);
                    data = stream.ToArray();
                }

                // Validation runs only after serialisation succeeds; a rejected path returns false
                // without logging.
                if (!_PathValidator.ValidatePath(filePath, out string validatedPath, true))
                {
                    return false;
                }

                File.WriteAllBytes(validatedPath, data);
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error("WriteToFile: Failed to write " + typeof(T).Name + " to file " + filePath, ex);
                return false;
            }
        }

        /// <summary>
        /// Writes every element with an explicit closing tag, e.g. &lt;Name&gt;&lt;/Name&gt; rather
        /// than &lt;Name /&gt;.
        /// </summary>
        private class FullEndXmlTextWriter : XmlTextWriter
        {
            public FullEndXmlTextWriter(Stream stream, Encoding encoding)
                : base(stream, encoding)
            {
            }

            public override void WriteEndElement()
            {
                try
                {
                    base.WriteFullEndElement();
                }
                catch
                {
                    _Logger.Error("Failed to close one element and pops the corresponding namespace scope.");
                    throw;
                }
            }
        }
    }
}

using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Setting values to and from text: invariant culture, dates in round-trip form, and an array as
    /// one child element per item.
    /// </summary>
    internal static class ValueConverter
    {
        private const string ITEM_ELEMENT = "Item";

        /// <summary>
        /// Brings a value handed in from outside (often text) to the setting's type.
        /// </summary>
        public static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is string text)
            {
                return FromText(text, type);
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public static object FromXml(XElement element, Type type)
        {
            if (!type.IsArray)
            {
                return FromText(element.Value, type);
            }

            var items = element.Elements().ToList();
            var array = Array.CreateInstance(type.GetElementType(), items.Count);
            for (int index = 0; index < items.Count; index++)
            {
                array.SetValue(FromText(items[index].Value, type.GetElementType()), index);
            }
            return array;
        }

        public static void ToXml(XElement element, object value)
        {
            element.RemoveAll();
            if (value is IEnumerable items && !(value is string))
            {
                foreach (var item in items)
                {
                    element.Add(new XElement(ITEM_ELEMENT, ToText(item)));
                }
            }
            else
            {
                element.Value = ToText(value);
            }
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(DateTime))
            {
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        private static string ToText(object value)
        {
            if (value is DateTime time)
            {
                return XmlConvert.ToString(time, XmlDateTimeSerializationMode.RoundtripKind);
            }
            return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
        }
    }
}

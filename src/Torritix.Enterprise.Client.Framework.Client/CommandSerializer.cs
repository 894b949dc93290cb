using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Enterprise.Client.Framework.Client
{
    /// <summary>
    /// The JSON form of the arguments and results of contract calls. The contract types take their
    /// values through a constructor; a value whose declared type is object carries its own type,
    /// so an Int32 or an enum comes back as itself. Only the types of the contracts, the framework
    /// and plain data types of the base library are read back. Enums are written by name, so a
    /// value of a type the reading side does not hold (a plugin's own enum at the CLI or the WMI
    /// provider) comes back as its name, which the plugin's setting takes back.
    /// </summary>
    public static class CommandSerializer
    {
        private static readonly JsonSerializer _Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new ContractResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new ContractBinder(),
            DateParseHandling = DateParseHandling.None,
            Converters = { new SettingsNameConverter(), new OptionalConverter(), new VersionConverter(), new StringEnumConverter() }
        });

        public static string Serialize(object value, Type declaredType)
        {
            using (var text = new StringWriter())
            {
                using (var writer = new JsonTextWriter(text))
                {
                    if (declaredType == typeof(object))
                    {
                        TypedValueConverter.Instance.WriteJson(writer, value, _Serializer);
                    }
                    else
                    {
                        _Serializer.Serialize(writer, value, declaredType);
                    }
                }

                return text.ToString();
            }
        }

        public static object Deserialize(string json, Type declaredType)
        {
            if (declaredType == typeof(void))
            {
                return null;
            }

            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                return declaredType == typeof(object)
                    ? TypedValueConverter.Instance.ReadJson(reader, declaredType, null, _Serializer)
                    : _Serializer.Deserialize(reader, declaredType);
            }
        }

        /// <summary>
        /// Writes null, strings and booleans as they are (JSON keeps their type), any other value
        /// with its type name ($a, $t) beside it ($v).
        /// </summary>
        private sealed class TypedValueConverter : JsonConverter
        {
            public static readonly TypedValueConverter Instance = new TypedValueConverter();

            public override bool CanConvert(Type objectType) => objectType == typeof(object);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null || value is string || value is bool)
                {
                    writer.WriteValue(value);
                    return;
                }

                serializer.SerializationBinder.BindToName(value.GetType(), out var assemblyName, out var typeName);
                writer.WriteStartObject();
                writer.WritePropertyName("$a");
                writer.WriteValue(assemblyName);
                writer.WritePropertyName("$t");
                writer.WriteValue(typeName);
                writer.WritePropertyName("$v");
                serializer.Serialize(writer, value, value.GetType());
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                if (token.Type != JTokenType.Object)
                {
                    return token.ToObject<object>();
                }

                var type = ((ContractBinder)serializer.SerializationBinder).BindToHeldType((string)token["$a"], (string)token["$t"]);
                return type == null ? token["$v"].ToObject<object>() : token["$v"].ToObject(type, serializer);
            }
        }

        private sealed class SettingsNameConverter : JsonConverter<SettingsName>
        {
            public override void WriteJson(JsonWriter writer, SettingsName value, JsonSerializer serializer)
            {
                writer.WriteValue((string)value);
            }

            public override SettingsName ReadJson(JsonReader reader, Type objectType, SettingsName existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return (string)reader.Value;
            }
        }

        /// <summary>
        /// An Optional without a value is null; one with a value is the value.
        /// </summary>
        private sealed class OptionalConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Optional<>);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if ((bool)value.GetType().GetProperty(nameof(Optional<int>.HasValue)).GetValue(value))
                {
                    serializer.Serialize(writer, value.GetType().GetProperty(nameof(Optional<int>.Value)).GetValue(value), value.GetType().GetGenericArguments()[0]);
                }
                else
                {
                    writer.WriteNull();
                }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                return token.Type == JTokenType.Null
                    ? Activator.CreateInstance(objectType)
                    : Activator.CreateInstance(objectType, token.ToObject(objectType.GetGenericArguments()[0], serializer));
            }
        }

        private sealed class ContractResolver : DefaultContractResolver
        {
            /// <summary>
            /// A class without a default constructor is built through its constructor with the
            /// most parameters (several contract types have more than one).
            /// </summary>
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && contract.DefaultCreator == null && contract.CreatorParameters.Count == 0)
                {
                    var constructor = objectType.GetConstructors().OrderByDescending(item => item.GetParameters().Length).FirstOrDefault();
                    if (constructor != null)
                    {
                        contract.OverrideCreator = arguments => constructor.Invoke(arguments);
                        foreach (var parameter in CreateConstructorParameters(constructor, contract.Properties))
                        {
                            contract.CreatorParameters.Add(parameter);
                        }
                    }
                }

                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                return Typed(base.CreateProperty(member, memberSerialization));
            }

            protected override JsonProperty CreatePropertyFromConstructorParameter(JsonProperty matchingMemberProperty, ParameterInfo parameterInfo)
            {
                return Typed(base.CreatePropertyFromConstructorParameter(matchingMemberProperty, parameterInfo));
            }

            private static JsonProperty Typed(JsonProperty property)
            {
                if (property.PropertyType == typeof(object))
                {
                    property.Converter = TypedValueConverter.Instance;
                }

                return property;
            }
        }

        /// <summary>
        /// Reads back the types of this product's assemblies and of Serialize.Linq, and of the base
        /// library only plain values and generic collections of such types.
        /// </summary>
        private sealed class ContractBinder : DefaultSerializationBinder
        {
            private static readonly Type[] _BaseTypes = { typeof(string), typeof(decimal), typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid), typeof(Version) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                return Allowed(base.BindToType(assemblyName, typeName));
            }

            /// <summary>Null for a type whose assembly this side does not hold.</summary>
            public Type BindToHeldType(string assemblyName, string typeName)
            {
                Type type;
                try
                {
                    type = base.BindToType(assemblyName, typeName);
                }
                catch (JsonSerializationException)
                {
                    return null;
                }

                return Allowed(type);
            }

            private static Type Allowed(Type type)
            {
                if (!IsAllowed(type))
                {
                    throw new JsonSerializationException("The type " + type + " is not read from a command");
                }

                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                var name = type.Assembly.GetName().Name;
                var allowed = name.StartsWith("Torritix.", StringComparison.Ordinal) || name == "Serialize.Linq"
                    || type.IsPrimitive || type.IsEnum || _BaseTypes.Contains(type)
                    || (type.IsGenericType && (type.Namespace == "System.Collections.Generic" || type.Namespace == "System.Collections.ObjectModel" || type.GetGenericTypeDefinition() == typeof(Nullable<>)));
                return allowed && type.GetGenericArguments().All(IsAllowed);
            }
        }
    }
}

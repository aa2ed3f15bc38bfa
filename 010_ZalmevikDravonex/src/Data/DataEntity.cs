using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zalmevik.Dravonex.Data
{
    /// <summary>
    /// A bag of named values: the record that travels between the cloud, the connector and its
    /// plug-ins. Names are strings (enum names are taken by their text); values are any object,
    /// read back converted to the type the caller asks for. In JSON it is a plain object.
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(DataEntityJsonConverter))]
    public class DataEntity : ICloneable, ISerializable
    {
        protected ConcurrentDictionary<string, object> m_properties;

        public DataEntity()
        {
            m_properties = new ConcurrentDictionary<string, object>();
        }

        public DataEntity(IDictionary<string, object> props)
        {
            m_properties = props == null ? new ConcurrentDictionary<string, object>() : new ConcurrentDictionary<string, object>(props);
        }

        public ConcurrentDictionary<string, object> Properties => m_properties;

        public int PropertyCount => m_properties.Count;

        public IEnumerable<string> PropertyNames => m_properties.Keys.ToList();

        /// <summary>
        /// The entity's key in the cloud table it comes from (its "RowKey" value).
        /// </summary>
        public string RowKey
        {
            get { return Get<string>("RowKey", null); }
            set { Set("RowKey", value); }
        }

        #region Get / Set

        public DataEntity Set(string name, object value)
        {
            m_properties[name] = value;
            return this;
        }

        public DataEntity Set(Enum name, object value)
        {
            return Set(name.ToString(), value);
        }

        public bool Has(string name)
        {
            return m_properties.ContainsKey(name);
        }

        public bool Has(Enum name)
        {
            return Has(name.ToString());
        }

        public bool Remove(string name)
        {
            object removed;
            return m_properties.TryRemove(name, out removed);
        }

        /// <summary>
        /// The value as text, or null when absent.
        /// </summary>
        public string Get(string name)
        {
            return Get<string>(name, null);
        }

        public string Get(Enum name)
        {
            return Get(name.ToString());
        }

        public T Get<T>(string name)
        {
            return Get(name, default(T));
        }

        public T Get<T>(Enum name)
        {
            return Get<T>(name.ToString());
        }

        /// <summary>
        /// The value converted to T, or <paramref name="defaultValue"/> when absent or null.
        /// A value that is present but does not convert throws.
        /// </summary>
        public T Get<T>(string name, T defaultValue)
        {
            T value;
            if (TryGet(name, out value) && !ReferenceEquals(m_properties[name], null))
                return value;
            return defaultValue;
        }

        public T Get<T>(Enum name, T defaultValue)
        {
            return Get(name.ToString(), defaultValue);
        }

        public bool TryGet<T>(string name, out T value)
        {
            object raw;
            if (name == null || !m_properties.TryGetValue(name, out raw))
            {
                value = default(T);
                return false;
            }
            try
            {
                value = (T)ConvertValue(raw, typeof(T));
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is ArgumentException || e is JsonException)
            {
                // A value of another kind (a string asked for as a list) is no value of type T.
                value = default(T);
                return false;
            }
        }

        public bool TryGet<T>(Enum name, out T value)
        {
            return TryGet(name.ToString(), out value);
        }

        public IEnumerable<T> GetIEnumerable<T>(string name)
        {
            return Get<IEnumerable<T>>(name, Enumerable.Empty<T>());
        }

        /// <summary>
        /// The runtime type of the stored value, or null when absent or null.
        /// </summary>
        public Type GetTypeOf(string name)
        {
            object raw;
            return m_properties.TryGetValue(name, out raw) && raw != null ? raw.GetType() : null;
        }

        /// <summary>
        /// Copies the named value from <paramref name="source"/> when it holds one.
        /// </summary>
        public void Copy(DataEntity source, string name)
        {
            object raw;
            if (source != null && source.m_properties.TryGetValue(name, out raw))
            {
                Set(name, raw);
            }
        }

        #endregion

        #region Conversion

        internal static object ConvertValue(object raw, Type target)
        {
            if (raw == null)
                return target.IsValueType ? Activator.CreateInstance(target) : null;
            if (target.IsInstanceOfType(raw))
                return raw;

            Type underlying = Nullable.GetUnderlyingType(target) ?? target;
            if (raw is JToken token)
                return token.ToObject(target);
            if (underlying == typeof(string))
                return raw is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : raw.ToString();
            if (underlying.IsEnum)
            {
                if (raw is string s)
                    return Enum.Parse(underlying, s, true);
                return Enum.ToObject(underlying, raw);
            }
            if (raw is string text)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(underlying);
                if (converter.CanConvertFrom(typeof(string)))
                    return converter.ConvertFromString(null, CultureInfo.InvariantCulture, text);
            }
            if (raw is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
                return Convert.ChangeType(raw, underlying, CultureInfo.InvariantCulture);

            Type elementType = GetElementType(target);
            if (elementType != null && raw is IEnumerable items && !(raw is string))
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (object item in items)
                {
                    list.Add(ConvertValue(item, elementType));
                }
                if (target.IsArray)
                {
                    Array array = Array.CreateInstance(elementType, list.Count);
                    list.CopyTo(array, 0);
                    return array;
                }
                if (target.IsInstanceOfType(list))
                    return list;
                return Activator.CreateInstance(target, list);
            }
            if (raw is DataEntity entity && !target.IsInstanceOfType(entity))
                return entity.MarshalTo(target);

            return JToken.FromObject(raw).ToObject(target);
        }

        private static Type GetElementType(Type target)
        {
            if (target.IsArray)
                return target.GetElementType();
            if (target.IsGenericType)
            {
                Type def = target.GetGenericTypeDefinition();
                if (def == typeof(List<>) || def == typeof(IEnumerable<>) || def == typeof(IList<>) || def == typeof(ICollection<>) || def == typeof(IReadOnlyList<>) || def == typeof(IReadOnlyCollection<>) || def == typeof(HashSet<>))
                    return target.GetGenericArguments()[0];
            }
            return null;
        }

        /// <summary>
        /// A DataEntity of the object's public properties (and fields, by <paramref name="flags"/>).
        /// </summary>
        public static DataEntity MarshalFrom(object model, ModelToEntityFlags flags = ModelToEntityFlags.IncludeProperties | ModelToEntityFlags.IncludeReadOnly | ModelToEntityFlags.FlattenHierarchy)
        {
            var result = new DataEntity();
            if (model == null)
                return result;
            BindingFlags binding = BindingFlags.Instance | BindingFlags.Public;
            if ((flags & ModelToEntityFlags.FlattenHierarchy) == 0)
                binding |= BindingFlags.DeclaredOnly;
            Type type = model.GetType();
            if ((flags & ModelToEntityFlags.IncludeProperties) != 0)
            {
                foreach (PropertyInfo prop in type.GetProperties(binding))
                {
                    if (!prop.CanRead || prop.GetIndexParameters().Length > 0)
                        continue;
                    if (!prop.CanWrite && (flags & ModelToEntityFlags.IncludeReadOnly) == 0)
                        continue;
                    object value = prop.GetValue(model, null);
                    if (value != null || (flags & ModelToEntityFlags.IncludeNull) != 0)
                        result.Set(prop.Name, value);
                }
            }
            if ((flags & ModelToEntityFlags.IncludeFields) != 0)
            {
                foreach (FieldInfo field in type.GetFields(binding))
                {
                    if (field.IsInitOnly && (flags & ModelToEntityFlags.IncludeReadOnly) == 0)
                        continue;
                    object value = field.GetValue(model);
                    if (value != null || (flags & ModelToEntityFlags.IncludeNull) != 0)
                        result.Set(field.Name, value);
                }
            }
            return result;
        }

        /// <summary>
        /// A new T whose writable public properties and fields are set from the same-named values.
        /// </summary>
        public T MarshalTo<T>()
        {
            return (T)MarshalTo(typeof(T));
        }

        private object MarshalTo(Type type)
        {
            object model = Activator.CreateInstance(type);
            foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                object raw;
                if (prop.CanWrite && prop.GetIndexParameters().Length == 0 && m_properties.TryGetValue(prop.Name, out raw))
                    prop.SetValue(model, ConvertValue(raw, prop.PropertyType), null);
            }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object raw;
                if (!field.IsInitOnly && m_properties.TryGetValue(field.Name, out raw))
                    field.SetValue(model, ConvertValue(raw, field.FieldType));
            }
            return model;
        }

        #endregion

        #region Copy / Dump

        /// <summary>
        /// Makes a deep copy: nested entities and lists are copied, other values are shared.
        /// </summary>
        public virtual DataEntity DeepCopy()
        {
            var copy = new DataEntity();
            foreach (var kv in m_properties)
            {
                copy.m_properties[kv.Key] = DeepCopyValue(kv.Value);
            }
            return copy;
        }

        private static object DeepCopyValue(object value)
        {
            if (value is DataEntity entity)
                return entity.DeepCopy();
            if (value is ICloneable cloneable && !(value is string))
                return cloneable.Clone();
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                    copy.Add(DeepCopyValue(item));
                return copy;
            }
            return value;
        }

        /// <summary>
        /// Copies the top-level properties; nested values are shared.
        /// </summary>
        public virtual object Clone()
        {
            return new DataEntity(m_properties);
        }

        /// <summary>
        /// One line: {name: value, ...}.
        /// </summary>
        public string Dump()
        {
            return "{" + string.Join(", ", m_properties.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + ": " + DumpValue(kv.Value))) + "}";
        }

        /// <summary>
        /// As <see cref="Dump()"/>, with the values of the named properties (passwords) hidden.
        /// </summary>
        public string Dump(params string[] hiddenNames)
        {
            return "{" + string.Join(", ", m_properties.OrderBy(kv => kv.Key, StringComparer.Ordinal)
                .Select(kv => kv.Key + ": " + (hiddenNames.Contains(kv.Key) ? "<hidden>" : DumpValue(kv.Value)))) + "}";
        }

        /// <summary>
        /// One "name: value" line per property, each line starting with <paramref name="prefix"/>;
        /// nested entities go one <paramref name="indent"/> deeper.
        /// </summary>
        public string DumpFormatted(string prefix, string indent)
        {
            prefix = prefix ?? string.Empty;
            var sb = new StringBuilder();
            foreach (var kv in m_properties.OrderBy(kv => kv.Key, StringComparer.Ordinal))
            {
                if (kv.Value is DataEntity nested)
                {
                    sb.AppendFormat("{0}{1}{2}:\r\n", prefix, indent, kv.Key);
                    sb.Append(nested.DumpFormatted(prefix + indent, indent));
                }
                else
                {
                    sb.AppendFormat("{0}{1}{2}: {3}\r\n", prefix, indent, kv.Key, DumpValue(kv.Value));
                }
            }
            return sb.ToString();
        }

        private static string DumpValue(object value)
        {
            if (value == null)
                return "null";
            if (value is DataEntity entity)
                return entity.Dump();
            if (value is IEnumerable items && !(value is string))
                return "[" + string.Join(", ", items.Cast<object>().Select(DumpValue)) + "]";
            return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        public override string ToString()
        {
            return string.Format("(DataEntity: {0} properties)", PropertyCount);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// One serialization entry per property (JSON values read back as for the JSON converter).
        /// </summary>
        protected DataEntity(SerializationInfo info, StreamingContext context)
        {
            m_properties = new ConcurrentDictionary<string, object>();
            foreach (SerializationEntry entry in info)
            {
                JToken token = entry.Value as JToken;
                m_properties[entry.Name] = token != null ? DataEntityJsonConverter.ToClr(token, JsonSerializer.CreateDefault()) : entry.Value;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            foreach (var kv in m_properties)
            {
                info.AddValue(kv.Key, kv.Value);
            }
        }

        #endregion
    }

    /// <summary>
    /// Writes a DataEntity as a JSON object of its properties and reads it back: nested objects
    /// become DataEntities (unless they name their own $type), arrays become List&lt;object&gt;.
    /// </summary>
    public class DataEntityJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(DataEntity).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var entity = (DataEntity)value;
            writer.WriteStartObject();
            if ((serializer.TypeNameHandling & (TypeNameHandling.Objects | TypeNameHandling.Auto)) != 0)
            {
                // Callers that keep type names (RPC results typed object) get the entity back as one.
                Type type = value.GetType();
                writer.WritePropertyName("$type");
                writer.WriteValue(type.FullName + ", " + type.Assembly.GetName().Name);
            }
            foreach (var kv in entity.Properties)
            {
                writer.WritePropertyName(kv.Key);
                serializer.Serialize(writer, kv.Value);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            JObject obj;
            if (reader.TokenType == JsonToken.PropertyName)
            {
                // The serializer has already read this object's "$type" and hands over the rest.
                obj = new JObject();
                while (reader.TokenType == JsonToken.PropertyName)
                {
                    string name = (string)reader.Value;
                    reader.Read();
                    obj[name] = JToken.ReadFrom(reader);
                    reader.Read();
                }
            }
            else
            {
                obj = JObject.Load(reader);
            }
            DataEntity entity = objectType == typeof(DataEntity) || objectType.IsAbstract ? new DataEntity() : (DataEntity)Activator.CreateInstance(objectType);
            foreach (var prop in obj.Properties())
            {
                if (prop.Name == "$type")
                    continue;
                entity.Set(prop.Name, ToClr(prop.Value, serializer));
            }
            return entity;
        }

        internal static object ToClr(JToken token, JsonSerializer serializer)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    if (token["$type"] != null)
                        return token.ToObject<object>(serializer);
                    var entity = new DataEntity();
                    foreach (var prop in ((JObject)token).Properties())
                        entity.Set(prop.Name, ToClr(prop.Value, serializer));
                    return entity;
                case JTokenType.Array:
                    return token.Select(t => ToClr(t, serializer)).ToList();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}

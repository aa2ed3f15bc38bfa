using System;
using System.Collections.Generic;
using System.Globalization;

using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAudit.Common.Logic.Api.AD
{
    /// <summary>
    /// Attributes of an installation SCP.
    /// </summary>
    internal enum InstallationAttribute
    {
        CreateTimeStamp,
        Version,
        InstallId,
        Name,
        License,
        Databases,
        ReportingDatabaseServer,
        ReportingDatabaseName,
        ReportingEngine,
        DisableVideoAudit,
        PopupMessage,
        PopupMessageFile,
        PopupImage,
        PopupImageFile,
        PopupEnabled,
    }

    /// <summary>
    /// Entries of a crammed database (one value of the installation's binding information).
    /// </summary>
    internal enum DatabaseAttribute
    {
        InstanceGuid,
        InstanceName,
        BindingInfo,
        BindingType,
        SiteName,
        Subnet,
    }

    /// <summary>
    /// Entries of a crammed audit database that the base database entries do not cover.
    /// </summary>
    internal enum AuditDatabaseAttribute
    {
        NonActiveBindingInfo,
        TrustedAgent,
        TrustedCollector,
        SystemTypeAffinity,
    }

    /// <summary>
    /// Attributes of a collector SCP.
    /// </summary>
    internal enum CollectorAttribute
    {
        Version,
        InstanceGuid,
        Setting,
        ProtocolVersion,
    }

    /// <summary>
    /// Where each attribute of a directory object (or entry of a crammed value) is kept: a
    /// directory attribute, and, for crammed attributes, the key of its "key:value" entries.
    /// A crammed value that holds several entries (a crammed database) separates them with
    /// CRAM_SEPARATOR; each value is kept encoded (CrammedAttribute.Encode).
    /// </summary>
    internal class Schema<TAttribute>
    {
        internal const char CRAM_SEPARATOR = '|';

        private class Definition
        {
            public AttributeType Attribute;
            public string CramKey;
        }

        private readonly Dictionary<TAttribute, Definition> m_definitions = new Dictionary<TAttribute, Definition>();

        protected void AddDefinition(TAttribute attribute, AttributeType attributeType)
        {
            AddDefinition(attribute, attributeType, null);
        }

        protected void AddDefinition(TAttribute attribute, string cramKey)
        {
            AddDefinition(attribute, null, cramKey);
        }

        protected void AddDefinition(TAttribute attribute, AttributeType attributeType, string cramKey)
        {
            m_definitions[attribute] = new Definition { Attribute = attributeType, CramKey = cramKey };
        }

        /// <summary>
        /// The value of an attribute of a directory object; default(T) when it is not set.
        /// </summary>
        public T GetValue<T>(DirectoryObject directoryObject, TAttribute attribute)
        {
            Definition definition = m_definitions[attribute];
            List<string> values = new List<string>();
            ValueCollection collection = directoryObject.Properties[definition.Attribute];
            if (collection != null)
            {
                foreach (object value in collection)
                {
                    if (value is DateTime)
                    {
                        values.Add(((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
                    }
                    else if (value != null)
                    {
                        values.Add(value.ToString());
                    }
                }
            }
            if (definition.CramKey != null)
            {
                List<string> entries = new List<string>();
                foreach (CrammedAttribute entry in CrammedAttribute.DecodeAttributes(values))
                {
                    if (string.Equals(entry.Name, definition.CramKey, StringComparison.OrdinalIgnoreCase))
                    {
                        entries.Add(entry.Value);
                    }
                }
                values = entries;
            }
            return Convert<T>(values);
        }

        /// <summary>
        /// The value of an entry of a crammed value; default(T) when it holds none.
        /// </summary>
        public T GetValue<T>(string crammed, TAttribute attribute)
        {
            Definition definition = m_definitions[attribute];
            List<string> values = new List<string>();
            if (!string.IsNullOrEmpty(crammed))
            {
                foreach (CrammedAttribute entry in CrammedAttribute.DecodeAttributes(crammed.Split(CRAM_SEPARATOR)))
                {
                    if (string.Equals(entry.Name, definition.CramKey, StringComparison.OrdinalIgnoreCase))
                    {
                        values.Add(CrammedAttribute.Decode(entry.Value));
                    }
                }
            }
            return Convert<T>(values);
        }

        private static T Convert<T>(List<string> values)
        {
            Type type = typeof(T);
            if (type == typeof(string[]))
            {
                return (T)(object)values.ToArray();
            }
            if (values.Count == 0 || string.IsNullOrEmpty(values[0]))
            {
                return default(T);
            }
            string text = values[0];
            object result;
            if (type == typeof(string))
            {
                result = text;
            }
            else if (type == typeof(Guid))
            {
                result = new Guid(text);
            }
            else if (type == typeof(bool))
            {
                result = text == "1" || string.Equals(text, bool.TrueString, StringComparison.OrdinalIgnoreCase);
            }
            else if (type == typeof(DateTime))
            {
                result = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            else
            {
                result = System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            return (T)result;
        }
    }
}

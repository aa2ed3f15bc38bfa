using System;
using System.Xml.Serialization;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
    /// <summary>
    /// The audit event catalogue read from the embedded AuditTrailEvents.xml (the same file shape
    /// that AuditTrail's event definitions use) by SqlScript.GenerateAuditTrailScripts.
    /// </summary>
    [XmlRoot("AuditTrailEventMessage", IsNullable = false)]
    public class AuditTrailEventMessage
    {
        [XmlArrayItem("Product")]
        public Product[] Products;
    }

    public class Product
    {
        public string Name;
        public string Vendor;
        public string Version;

        [XmlArrayItem("AuditEventGroup")]
        public AuditEventGroup[] AuditEventGroups;

        [XmlArrayItem("Category")]
        public Category[] Categories;
    }

    public class AuditEventGroup
    {
        public int ID;
        public string Name;
        public string Description;
        public int LocaleID;
    }

    public class Category
    {
        public string Name;
        public ushort CategoryID;

        [XmlArrayItem("EventID")]
        public EventId[] EventIDs;
    }

    public class EventId
    {
        [XmlElement("EventID")]
        public int Id;
        public short Level;
        public string EventName;
        /// <summary>Success or Failure.</summary>
        public string Result;
        /// <summary>Windows or Unix.</summary>
        public string AuditType;
        public bool HasRole;

        [XmlArrayItem("Parameter")]
        public Parameter[] Parameters;

        [XmlArrayItem("Format")]
        public Format[] Formats;

        [XmlArrayItem("EventGroup")]
        public EventGroup[] EventGroups;
    }

    public class Parameter
    {
        [XmlElement("Parameter")]
        public int Id;
        public string Name;
        public int Type;
        public string Description;
    }

    public class Format
    {
        public int Locale;
        public string Message;
        public string Description;
    }

    public class EventGroup
    {
        public int ID;
        public bool Visible;
    }
}

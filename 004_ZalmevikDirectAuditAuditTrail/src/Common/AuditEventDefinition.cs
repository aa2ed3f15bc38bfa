/*
 * XML-serializable model of the audit event definition file. Its root is an AuditTrailEventMessage
 * element that nests Product, Category and EventID elements, and each event carries its own
 * Parameter and Format lists. The XmlArrayItem attributes fix the element names of list items, so
 * changing them changes the expected file format.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zalmevik.DirectAudit.AuditTrail.Common
{
    [Serializable()]
    public class AuditEventXMLDefinitionDisplayFormat
    {
        /// <summary>
        /// Compared with CultureInfo.CurrentCulture.LCID to choose which display format to use.
        /// </summary>
        public int Locale { get; set; }

        /// <summary>
        /// A composite format string whose {n} placeholders are filled with the event's flattened
        /// parameters.
        /// </summary>
        public String Message { get; set; }

        public String Description { get; set; }
    }

    [Serializable()]
    public class AuditEventDefinitionParameter
    {
        public int Parameter { get; set; }

        public String Name { get; set; }

        public int Type { get; set; }

        public String Description { get; set; }
    }

    [Serializable()]
    public class AuditEventDefinitionEvent
    {
        public int EventID { get; set; }

        /// <summary>
        /// Values 1 to 6 follow eLevel; any other value is treated as information.
        /// </summary>
        public Int16 Level { get; set; }

        public String EventName { get; set; }

        /// <summary>
        /// Order matters: definitions are paired with event values by position, not by their
        /// Parameter number.
        /// </summary>
        [XmlArrayItem(ElementName = "Parameter", IsNullable = true, Type = typeof(AuditEventDefinitionParameter))]
        public List<AuditEventDefinitionParameter> Parameters { get; set; }

        [XmlArrayItem(ElementName = "Format", IsNullable = false, Type = typeof(AuditEventXMLDefinitionDisplayFormat))]
        public List<AuditEventXMLDefinitionDisplayFormat> Formats { get; set; }
    }

    [Serializable()]
    public class AuditEventDefinitionCategory
    {
        public String Name { get; set; }

        /// <summary>
        /// Multiplied by 3000 and added to EventID to form the Windows event ID.
        /// </summary>
        public UInt16 CategoryID { get; set; }

        [XmlArrayItem(ElementName = "EventID", IsNullable = false, Type = typeof(AuditEventDefinitionEvent))]
        public List<AuditEventDefinitionEvent> EventIDs { get; set; }
    }

    [Serializable()]
    public class AuditEventDefinitionProduct
    {
        public String Name { get; set; }

        public String Vendor { get; set; }

        public String Version { get; set; }

        [XmlArrayItem(ElementName = "Category", IsNullable = false, Type = typeof(AuditEventDefinitionCategory))]
        public List<AuditEventDefinitionCategory> Categories { get; set; }
    }

    [Serializable()]
    [XmlRoot("AuditTrailEventMessage", IsNullable = false)]
    public class AuditEventDefinition
    {
        [XmlArrayItem(ElementName = "Product", IsNullable = false, Type = typeof(AuditEventDefinitionProduct))]
        public List<AuditEventDefinitionProduct> Products { get; set; }
    }
}

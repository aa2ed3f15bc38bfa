using System;
using System.DirectoryServices;
using System.Globalization;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAudit.Common.Logic.Api.AD
{
    #region Collector definitions

    /// <summary>
    /// Collector attribute list class definition
    /// </summary>
    internal class CollectorSchema : Schema<CollectorAttribute>
    {
        #region Version ID

        /// <summary>
        /// Consts are compile-time values, so this static initializer does not depend on
        /// CRAM_FORMAT and CRAM_KEY_VERSION being declared first. The result is
        /// "Version:Zalmevik.Vegas.Server.1".
        /// </summary>
        internal const string VERSION = "Zalmevik.Vegas.Server.1";
        internal static readonly String VersionValue = String.Format(CultureInfo.InvariantCulture, CRAM_FORMAT, CRAM_KEY_VERSION, VERSION);

        #endregion Version ID

        #region Cram key

        internal const string CRAM_KEY_VERSION = "Version";             // Version
        internal const string CRAM_KEY_INSTANCE_GUID = "InstanceGuid";  // Database instance guid
        internal const string CRAM_KEY_MODULE_GUID = "ModuleGuid";  // Module guid
        internal const string CRAM_KEY_PROTOCOL_VERSION = "ProtocolVersion";  // Collector protocol version
        internal const string CRAM_FORMAT = "{0}:{1}";

        #endregion Cram key

        #region ClassType and AttributeType

        /// <summary>
        /// ClassType of SCP
        /// </summary>
        internal static readonly ClassType ObjectClass = ClassType.Scp;

        /// <summary>
        /// Version attribute type
        /// </summary>
        internal static readonly AttributeType VersonAttribute = AttributeType.Keywords;

        /// <summary>
        /// Database guid attribute type
        /// </summary>
        internal static readonly AttributeType DatabaseAttribute = AttributeType.Keywords;

        /// <summary>
        /// Module guid attribute type
        /// </summary>
        internal static readonly AttributeType ModuleAttribute = AttributeType.Keywords;

        internal static readonly AttributeType[] ReadAttributes = {
                                                         AttributeType.Keywords,
                                                         AttributeType.ServiceBindingInformation
                                                      };
        #endregion ClassType and AttributeType

        #region Cram methods

        /// <summary>
        /// Returns string which contains the database instance guid value with proper format
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        internal static String GetDatabaseGuidValue(Guid guid)
        {
            // This produces "InstanceGuid:" followed by the guid in its default hyphenated form,
            // 13 + 36 = 49 characters. It must match the InstanceGuid key the schema reads back.
            return String.Format(CultureInfo.InvariantCulture, CRAM_FORMAT, CRAM_KEY_INSTANCE_GUID, guid.ToString());
        }

        /// <summary>
        /// Returns string which contains the module guid value with proper format
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        internal static String GetModuleGuidValue(Guid guid)
        {
            return String.Format(CultureInfo.InvariantCulture, CRAM_FORMAT, CRAM_KEY_MODULE_GUID, guid.ToString());
        }


        #endregion Cram methods

        #region Constructor

        /// <summary>
        /// Constructs the attribute list
        /// </summary>
        public CollectorSchema()
            : base()
        {
            // Version, InstanceGuid and ProtocolVersion share the Keywords attribute and are told
            // apart by their cram key. Setting has no key and takes the whole
            // ServiceBindingInformation value.
            AddDefinition(CollectorAttribute.Version, AttributeType.Keywords, CRAM_KEY_VERSION);
            AddDefinition(CollectorAttribute.InstanceGuid, AttributeType.Keywords, CRAM_KEY_INSTANCE_GUID);
            AddDefinition(CollectorAttribute.ProtocolVersion, AttributeType.Keywords, CRAM_KEY_PROTOCOL_VERSION);
            AddDefinition(CollectorAttribute.Setting, AttributeType.ServiceBindingInformation);
        }

        #endregion Constructor
    }

    #endregion Collector definitions

    /// <summary>
    /// Collector class represent the data associated with collector 
    /// </summary>
    public class Collector
    {
        #region Variables

        /// <summary>
        /// Host name
        /// </summary>
        private string m_hostName;

        /// <summary>
        /// Port number, -1 when not specified
        /// </summary>
        private int m_portNumber = -1;

        /// <summary>
        /// Principal name
        /// </summary>
        private string m_principalName;

        /// <summary>
        /// Database guid
        /// </summary>
        private Guid m_databaseGuid;

        /// <summary>
        /// Protocol version the collector publishes
        /// </summary>
        private string m_protocolVersion;

        /// <summary>
        /// The directory object
        /// </summary>
        private DirectoryObject m_directoryObject;

        /// <summary>
        /// Collector attrubute information
        /// </summary>
        private readonly CollectorSchema m_schema = new CollectorSchema();

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="directoryObject">Collector SCP directory object</param>
        internal Collector(DirectoryObject directoryObject)
        {
            m_directoryObject = directoryObject;

            // directoryObject must not be null, since it is dereferenced here and for its Parent
            // below.
            Log.Verbose("Collector SCP: {0}", directoryObject.DN);

            // Get the directory service parent, for SCP the parent is a computer
            m_hostName = (string)directoryObject.Parent.Properties[AttributeType.DnsHostName];

            // Get the ServiceBindingInformation
            String serviceBindingInformation = m_schema.GetValue<String>(
                directoryObject,
                CollectorAttribute.Setting
            );
            // The value is split on the first colon only, so the principal may itself contain
            // colons. For example, "5063:host/srv:x" gives port 5063 and principal "host/srv:x". A
            // null value throws here.
            int seperator = serviceBindingInformation.IndexOf(':');
            if (seperator >= 0)
            {
                int portNumber;
                // If the text before the colon is not an int, the port stays -1, but that text is
                // still dropped from the principal.
                if (Int32.TryParse(serviceBindingInformation.Substring(0, seperator), out portNumber))
                {
                    m_portNumber = portNumber;
                }
                m_principalName = serviceBindingInformation.Substring(seperator + 1);
            }
            else
            {
                // With no colon the whole value is the principal and the port stays -1.
                m_principalName = serviceBindingInformation;
            }
            // Get the database guid
            m_databaseGuid = m_schema.GetValue<Guid>(
                directoryObject,
                CollectorAttribute.InstanceGuid
            );
            // Get the protocol version (null when the collector publishes none)
            m_protocolVersion = m_schema.GetValue<string>(directoryObject, CollectorAttribute.ProtocolVersion);
            Log.Verbose("Collector: {0} {1}", serviceBindingInformation, m_databaseGuid);
        }
        #endregion Constructor

        #region Properties

        #region DatabaseGuid

        /// <summary>
        /// Gets the protocol version the collector publishes (null: none)
        /// </summary>
        public string ProtocolVersion
        {
            get
            {
                return m_protocolVersion;
            }
        }

        /// <summary>
        /// Gets the database guid
        /// </summary>
        public Guid DatabaseGuid
        {
            get
            {
                return m_databaseGuid;
            }
        }

        #endregion DatabaseGuid

        #region HostName

        /// <summary>
        /// Gets the host name 
        /// </summary>
        public String HostName
        {
            get
            {
                return m_hostName;
            }
        }

        #endregion HostName

        #region PortNumber

        /// <summary>
        /// Gets the port number 
        /// </summary>
        public int PortNumber
        {
            get
            {
                return m_portNumber;
            }
        }
     
        #endregion PortNumber

        #region PrincipalName

        /// <summary>
        /// Gets the principal name 
        /// </summary>
        public String PrincipalName
        {
            get
            {
                return m_principalName;
            }
        }

        #endregion PrincipalName


        #region DirectoryObject

        /// <summary>
        /// Gets the directory object 
        /// </summary>
        public DirectoryObject DirectoryObject
        {
            get
            {
                return m_directoryObject;
            }
        }

        #endregion DirectoryObject

        #endregion Properties
    }
}

/*
 * Provides a fixed registry of directory class types, each pairing a class name with a schema GUID
 * and the attribute used as its relative distinguished name. The static constructor builds every
 * entry once and indexes it in two dictionaries: one keyed by name, ignoring case, and one keyed
 * by GUID. The static properties and the internal Get overloads read those dictionaries and hand
 * out the shared instances. Equality and hashing use only the name, so a copy rebuilt by the
 * serialization constructor compares equal to the registered entry with the same name.
 */
namespace Zalmevik.Garratia.DirectoryServices
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// <para>Class types that are defined in Active Directory.</para>
    /// <para>Fields are defined for the class types for which Active Directory 
    /// currently has an alias defined.</para>
    /// </summary>
    [Serializable]
	public class ClassType : ISerializable
	{
        /// <summary>
        /// <para>Fields are defined for the rest of the class types .</para>
        /// </summary>
        private const string CLS_UNKNOWN = "--unknown--";
        /// <summary>
        /// Each constant is both the name stored in its entry and the key its property reads back.
        /// Changing one string therefore changes both sides together. The values must stay distinct
        /// when case is ignored, or the static constructor's Add fails.
        /// </summary>
        private const string CLS_TOP = "top";
        private const string CLS_SCHEMACLASS = "classSchema";
        private const string CLS_CROSSREF = "crossRef";
        private const string CLS_TRUSTEDDOMAIN = "trustedDomain";
        private const string CLS_NTDSDA = "ntdsdsa";
        /// <summary>
        /// This class is registered in the static constructor, but no public property reads it.
        /// Callers reach it only through Get(string), Get(Guid) or GetClasses.
        /// </summary>
        private const string CLS_DSUISETTINGS = "dSUISettings";
        private const string CLS_DOMAINDNS = "domainDNS";
        private const string CLS_CONTAINER = "container";
        private const string CLS_BUILTIN_DOMAIN = "builtinDomain";
        private const string CLS_COMPUTER = "computer";
        private const string CLS_PERSON = "person";
        private const string CLS_USER = "user";
        private const string CLS_GROUP = "group";
        private const string CLS_SCP = "serviceConnectionPoint";
        private const string CLS_CLASSSTORE = "classStore";
        private const string CLS_OU = "organizationalUnit";
        private const string CLS_MSSFU30DOMAININFO = "msSFU30DomainInfo";
        private const string CLS_COUNTRY = "country";
        private const string CLS_ORGANIZATION = "organization";
        private const string CLS_POSIXACCOUNT = "posixAccount";
        private const string CLS_POSIXGROUP = "posixGroup";
        private const string CLS_SECURITY_PRINCIPAL = "securityPrincipal";
        private const string CLS_FOREIGN_SECURITY_PRINCIPAL = "foreignSecurityPrincipal";
        private const string CLS_MSMQ_MIGRATED_USER = "msmqMigratedUser";
        private const string CLS_SAM_DOMAIN_BASE = "samDomainBase";
        private const string CLS_SITE = "site";
        private const string CLS_DISPLAY_SPECIFIER = "displaySpecifier";
        private const string CLS_SERVER = "server";
        /// <summary>
        /// The lookup ignores case, so "MSDS-AZROLE" finds the same entry as "msDS-AzRole". The
        /// hyphen and every other character must still match.
        /// </summary>
        private const string CLS_AZ_ADMIN_MANAGER = "msDS-AzAdminManager";
        private const string CLS_AZ_APPLICATION = "msDS-AzApplication";
        private const string CLS_AZ_OPERATION = "msDS-AzOperation";
        private const string CLS_AZ_TASK = "msDS-AzTask";
        private const string CLS_AZ_ROLE = "msDS-AzRole";
        private const string CLS_AZ_SCOPE = "msDS-AzScope";

		#region Static members

        /// <summary>
        /// This is the name index. Its comparer ignores case, so Get("USER"), Get("User") and
        /// Get("user") all return the one entry stored under "user".
        /// </summary>
        private static Dictionary<string, ClassType> g_classesByName;
        /// <summary>
        /// This is the GUID index. It holds the same instances as g_classesByName because each
        /// block in the static constructor adds every new entry to both dictionaries in the same
        /// step.
        /// </summary>
        private static Dictionary<Guid, ClassType> g_classesBySchemaId;
 
   		/// <summary>
   		/// Runs once, before the first use of any static member. Each block creates an instance,
   		/// fills its three fields and adds it under both keys. Dictionary.Add throws on a duplicate
   		/// key, so a repeated name (even one differing only in case) or a repeated GUID would make
   		/// the type initializer fail. Every later use of ClassType would then throw
   		/// TypeInitializationException.
   		/// </summary>
   		static ClassType()
		{
            // InvariantCultureIgnoreCase makes name lookups case-insensitive without depending on
            // the current thread's culture.
            g_classesByName = new Dictionary<string,ClassType>(StringComparer.InvariantCultureIgnoreCase);
            g_classesBySchemaId = new Dictionary<Guid, ClassType>();

            // Fallback entry: it uses AttributeType.Unknown as its rdn, and the Unknown property
            // returns it.
            ClassType cls = new ClassType();
            cls.m_name = CLS_UNKNOWN;
            cls.m_guid = Guid.Empty;
            cls.m_rdn = AttributeType.Unknown;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_TOP;
            // Guid(string) parses each literal during type initialization. A malformed string
            // would throw FormatException and break the whole type.
            cls.m_guid = new Guid("bf967ab7-0de6-11d0-a285-00aa003049e2");
            // Most entries use AttributeType.CommonName as their rdn. The exceptions are
            // organizationalUnit, which uses AttributeType.OU, and the two posix classes, which
            // use AttributeType.Unknown.
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_SCHEMACLASS;
            cls.m_guid = new Guid("bf967a83-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_CROSSREF;
            cls.m_guid = new Guid("bf967a8d-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_TRUSTEDDOMAIN;
            cls.m_guid = new Guid("bf967ab8-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_NTDSDA;
            cls.m_guid = new Guid("f0f8ffab-1191-11d0-a060-00aa006c33ed");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_DSUISETTINGS;
            cls.m_guid = new Guid("09b10f14-6f93-11d2-9905-0000f87a57d4");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_DOMAINDNS;
            cls.m_guid = new Guid("19195a5b-6da0-11d0-afd3-00c04fd930c9");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_CONTAINER;
            cls.m_guid = new Guid("bf967a8b-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_BUILTIN_DOMAIN;
            cls.m_guid = new Guid("bf967a81-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);
            
            cls = new ClassType();
            cls.m_name = CLS_AZ_ADMIN_MANAGER;
            cls.m_guid = new Guid("cfee1051-5f28-4bae-a863-5d0cc18a8ed1");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_AZ_APPLICATION;
            cls.m_guid = new Guid("ddf8de9b-cba5-4e12-842e-28d8b66f75ec");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_AZ_OPERATION;
            cls.m_guid = new Guid("860abe37-9a9b-4fa4-b3d2-b8ace5df9ec5");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_AZ_TASK;
            cls.m_guid = new Guid("1ed3a473-9b1b-418a-bfa0-3a37b95a5306");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_AZ_ROLE;
            cls.m_guid = new Guid("8213eac9-9d55-44dc-925c-e9a52b927644");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_AZ_SCOPE;
            cls.m_guid = new Guid("4feae054-ce55-47bb-860e-5b12063a51de");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_COMPUTER;
            cls.m_guid = new Guid("bf967a86-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_PERSON;
            cls.m_guid = new Guid("bf967aa7-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_USER;
            cls.m_guid = new Guid("bf967aba-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_GROUP;
            cls.m_guid = new Guid("bf967a9c-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_SCP;
            cls.m_guid = new Guid("28630ec1-41d5-11d1-a9c1-0000f80367c1");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_CLASSSTORE;
            cls.m_guid = new Guid("bf967a84-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_OU;
            cls.m_guid = new Guid("bf967aa5-0de6-11d0-a285-00aa003049e2");
            // This is the only entry whose RdnAttribute is AttributeType.OU.
            cls.m_rdn = AttributeType.OU;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_MSSFU30DOMAININFO;
            cls.m_guid = new Guid("36297dce-656b-4423-ab65-dabb2770819e");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_COUNTRY;
            cls.m_guid = new Guid("bf967a8c-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_ORGANIZATION;
            cls.m_guid = new Guid("bf967aa3-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_POSIXACCOUNT;
            cls.m_guid = new Guid("ad44bb41-67d5-4d88-b575-7b20674e76d8");
            // The posix classes carry AttributeType.Unknown as their rdn. Code reading
            // RdnAttribute for them gets the same value as for the Unknown entry.
            cls.m_rdn = AttributeType.Unknown;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_POSIXGROUP;
            cls.m_guid = new Guid("2a9350b8-062c-4ed0-9903-dde10d06deba");
            cls.m_rdn = AttributeType.Unknown;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_SECURITY_PRINCIPAL;
            cls.m_guid = new Guid("bf967ab0-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_FOREIGN_SECURITY_PRINCIPAL;
            cls.m_guid = new Guid("89e31c12-8530-11d0-afda-00c04fd930c9");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_MSMQ_MIGRATED_USER;
            cls.m_guid = new Guid("50776997-3c3d-11d2-90cc-00c04fd91ab1");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_SAM_DOMAIN_BASE;
            cls.m_guid = new Guid("bf967a91-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_SITE;
            cls.m_guid = new Guid("bf967ab3-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_DISPLAY_SPECIFIER;
            cls.m_guid = new Guid("e0fa1e8a-9b45-11d0-afdd-00c04fd930c9");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);

            cls = new ClassType();
            cls.m_name = CLS_SERVER;
            cls.m_guid = new Guid("bf967a92-0de6-11d0-a285-00aa003049e2");
            cls.m_rdn = AttributeType.CommonName;
            g_classesByName.Add(cls.m_name, cls);
            g_classesBySchemaId.Add(cls.m_guid, cls);
        }
    	#endregion

        #region Public Properties to access the defined ClassType static fields
        
    	/// <summary>
    	/// Each property looks up its constant in g_classesByName, so every call returns the same
    	/// shared instance. The indexer would throw KeyNotFoundException for a missing key, but
    	/// every constant read here is registered in the static constructor.
    	/// </summary>
    	public static ClassType Unknown
    	{
    		get
    		{
    			return(ClassType.g_classesByName[CLS_UNKNOWN]);
    		}
    	}

		public static ClassType Top
		{
			get
			{
				return(ClassType.g_classesByName[CLS_TOP]);
			}
		}

		public static ClassType SchemaClass
		{
			get
			{
				return(ClassType.g_classesByName[CLS_SCHEMACLASS]);
			}
		}

		public static ClassType CrossRef
		{
			get
			{
				return(ClassType.g_classesByName[CLS_CROSSREF]);
			}
		}

		public static ClassType TrustedDomain
		{
			get
			{
				return(ClassType.g_classesByName[CLS_TRUSTEDDOMAIN]);
			}
		}

		/// <summary>
		/// The constant is all lower-case; because the comparer ignores case, the stored key needs
		/// no particular casing.
		/// </summary>
		public static ClassType NtdsDsa
		{
			get
			{
				return(ClassType.g_classesByName[CLS_NTDSDA]);
			}
		}

		public static ClassType DomainDns
		{
			get
			{
				return(ClassType.g_classesByName[CLS_DOMAINDNS]);
			}
		}

		public static ClassType Container
		{
			get
			{
				return(ClassType.g_classesByName[CLS_CONTAINER]);
			}
		}

		public static ClassType BuiltinDomain
		{
			get
			{
				return(ClassType.g_classesByName[CLS_BUILTIN_DOMAIN]);
			}
		}

        /// <summary>
        /// The Az properties read the hyphenated constants; they resolve like the others because
        /// each is added in the static constructor.
        /// </summary>
        public static ClassType AzAdminManager
        {
            get
            {
                return (ClassType.g_classesByName[CLS_AZ_ADMIN_MANAGER]);
            }
        }

        public static ClassType AzApplication
        {
            get
            {
                return (ClassType.g_classesByName[CLS_AZ_APPLICATION]);
            }
        }

        public static ClassType AzOperation
        {
            get
            {
                return (ClassType.g_classesByName[CLS_AZ_OPERATION]);
            }
        }

        public static ClassType AzTask
        {
            get
            {
                return (ClassType.g_classesByName[CLS_AZ_TASK]);
            }
        }

        public static ClassType AzRole
        {
            get
            {
                return (ClassType.g_classesByName[CLS_AZ_ROLE]);
            }
        }

        public static ClassType AzScope
        {
            get
            {
                return (ClassType.g_classesByName[CLS_AZ_SCOPE]);
            }
        }
        
        /// <summary>
        /// Computer, Person, User and Group resolve to entries that all use CommonName as their
        /// rdn.
        /// </summary>
        public static ClassType Computer
		{
			get
			{
				return(ClassType.g_classesByName[CLS_COMPUTER]);
			}
		}

        public static ClassType Person
        {
            get
            {
                return(ClassType.g_classesByName[CLS_PERSON]);
            }
        }

		public static ClassType User
		{
			get
			{
				return(ClassType.g_classesByName[CLS_USER]);
			}
		}

		public static ClassType Group
		{
			get
			{
				return(ClassType.g_classesByName[CLS_GROUP]);
			}
		}

		public static ClassType Scp
		{
			get
			{
				return(ClassType.g_classesByName[CLS_SCP]);
			}
		}

		public static ClassType ClassStore
		{
			get
			{
				return(ClassType.g_classesByName[CLS_CLASSSTORE]);
			}
		}

		/// <summary>
		/// Returns the entry whose RdnAttribute is AttributeType.OU rather than CommonName.
		/// </summary>
		public static ClassType OU
		{
			get
			{
				return(ClassType.g_classesByName[CLS_OU]);
			}
		}

		public static ClassType MsSfu30DomainInfo
		{
			get
			{
				return(ClassType.g_classesByName[CLS_MSSFU30DOMAININFO]);
			}
		}

		public static ClassType Country
		{
			get
			{
				return(ClassType.g_classesByName[CLS_COUNTRY]);
			}
		}

		public static ClassType Organization
		{
			get
			{
				return(ClassType.g_classesByName[CLS_ORGANIZATION]);
			}
		}

		/// <summary>
		/// Its RdnAttribute is AttributeType.Unknown, so code that builds names from RdnAttribute
		/// gets the Unknown value for this class.
		/// </summary>
		public static ClassType PosixAccount
		{
			get
			{
				return(ClassType.g_classesByName[CLS_POSIXACCOUNT]);
			}
		}

		public static ClassType PosixGroup
		{
			get
			{
				return(ClassType.g_classesByName[CLS_POSIXGROUP]);
			}
		}

        public static ClassType SecurityPrincipal
        {
            get
            {
                return (ClassType.g_classesByName[CLS_SECURITY_PRINCIPAL]);
            }
        }
        
        public static ClassType ForeignSecurityPrincipal
        {
            get
            {
                return (ClassType.g_classesByName[CLS_FOREIGN_SECURITY_PRINCIPAL]);
            }
        }

        public static ClassType MsmqMigratedUser
        {
            get
            {
                return (ClassType.g_classesByName[CLS_MSMQ_MIGRATED_USER]);
            }
        }

        public static ClassType SamDomainBase
        {
            get
            {
                return (ClassType.g_classesByName[CLS_SAM_DOMAIN_BASE]);
            }
        }

        public static ClassType Site
        {
            get
            {
                return (ClassType.g_classesByName[CLS_SITE]);
            }
        }

        public static ClassType DisplaySpecifier
        {
            get
            {
                return (ClassType.g_classesByName[CLS_DISPLAY_SPECIFIER]);
            }
        }

        public static ClassType Server
        {
            get
            {
                return (ClassType.g_classesByName[CLS_SERVER]);
            }
        }

        #endregion
        #region Constructor

        // protected since declarations reside in the derived classes
        protected ClassType()
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The name is also the whole identity used by ==, !=, Equals and GetHashCode.
        /// </summary>
        public string Name
		{
			get
			{
				return(this.m_name);
			}
		}

        /// <summary>
        /// This is the key under which the entry sits in g_classesBySchemaId; Get(Guid) matches
        /// against it.
        /// </summary>
        protected internal Guid SchemaGuid
        {
            get
            {
                return (this.m_guid);
            }
        }

        /// <summary>
        /// Holds CommonName, OU or Unknown for the registered entries, as set in the static
        /// constructor.
        /// </summary>
        protected internal AttributeType RdnAttribute
        {
            get
            {
                return (this.m_rdn);
            }
        }

        #endregion

        #region Class methods
        
        // For use by DirectoryService to find class types
        // with the given name
        // Returns a ClassType if found; otherwise null.
        internal static ICollection<ClassType> GetClasses()
        {
            // Returns the Values view of the name dictionary rather than a new list. It includes
            // entries that have no public property, such as dSUISettings. Dictionary does not
            // specify the enumeration order, and adding through the returned ICollection throws
            // NotSupportedException.
            return (ClassType.g_classesByName.Values);
        }

        /// <summary>
        /// Matching ignores case through the dictionary's comparer. When the name is absent,
        /// TryGetValue sets cls to null, and that null is returned. A null name throws
        /// ArgumentNullException from the dictionary.
        /// </summary>
        internal static ClassType Get(string name)
        {
            ClassType cls;
            ClassType.g_classesByName.TryGetValue(name, out cls);
            return (cls);
        }

        /// <summary>
        /// Matches the whole GUID exactly and returns null for any GUID not registered in the
        /// static constructor.
        /// </summary>
        internal static ClassType Get(Guid schemaId)
        {
            ClassType cls;
            if (ClassType.g_classesBySchemaId.TryGetValue(schemaId, out cls) == false)
            {
                cls = null;
            }
            return (cls);
        }
        #endregion

        #region Member comparison

        /// <summary>
        /// The casts to object test for null without calling this operator again, which would
        /// recurse. Two nulls are equal, and a null is never equal to an instance. Otherwise the
        /// names are compared with string ==, which is ordinal and case-sensitive. For example,
        /// Get("USER") == ClassType.User is true because the lookup returns the instance named
        /// "user".
        /// </summary>
        public static bool operator == (ClassType cls1, ClassType cls2)
        {
            bool equal;

            bool cls1NonInit = ((object)cls1 == null);
            bool cls2NonInit = ((object)cls2 == null);

            // If both objects are non-initialized, they are equal.
            if ((cls1NonInit == true) && (cls2NonInit == true))
            {
                equal = true;
            }
            // If one of the objects is non-initialized, they are not equal.
            else if ((cls1NonInit == true) || (cls2NonInit == true))
            {
                equal = false;
            }
            // If both objects are initialized, compare their names.
            else
            {
                equal = (cls1.Name == cls2.Name);
            }

            return (equal);
        }

        /// <summary>
        /// This mirrors operator == with each result negated. The two must be changed together, or
        /// a != b could stop being !(a == b).
        /// </summary>
        public static bool operator != (ClassType cls1, ClassType cls2)
        {
            bool notEqual;

            bool cls1NonInit = ((object)cls1 == null);
            bool cls2NonInit = ((object)cls2 == null);

            // If both objects are non-initialized, they are equal.
            if ((cls1NonInit == true) && (cls2NonInit == true))
            {
                notEqual = false;
            }
            // If one of the objects is non-initialized, they are not equal.
            else if ((cls1NonInit == true) || (cls2NonInit == true))
            {
                notEqual = true;
            }
            // If both objects are initialized, compare their names.
            else
            {
                notEqual = (cls1.Name != cls2.Name);
            }

            return (notEqual);
        }

        /// <summary>
        /// The is test fails for null and for other types, so both return false. Instances compare
        /// by m_name, matching operator ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool equal = false;
            if (obj is ClassType)
            {
                ClassType cls = (ClassType)obj;
                equal = (this.m_name == cls.m_name);
            }
            return (equal);
        }

        /// <summary>
        /// Hashes the same case-sensitive name that Equals compares, so equal instances give equal
        /// hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.m_name.GetHashCode());
        }
        #endregion

        #region Miscellaneous member functions

       /// <summary>
       /// Dereferences cls directly, so a null argument throws NullReferenceException.
       /// </summary>
       protected static string GetName(ClassType cls)
        {
            return(cls.Name);
        }
		
        // For debugging
        public override string ToString()
        {
            // Returns the class name, for example "organizationalUnit" for ClassType.OU.
            return(this.Name);
        }
        #endregion

        #region Serialization

        #region Constructor

        /// <summary>
        /// Builds a new instance instead of returning the registered one. Because equality uses
        /// names, the copy still equals the registered entry with the same name. The three key
        /// strings must match those written in GetObjectData, or GetString and GetValue throw
        /// SerializationException.
        /// </summary>
        protected ClassType(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            this.m_name = info.GetString("ClassType::m_name");
            // The GUID travels as its string form. Guid.ToString() writes the hyphenated form,
            // which Guid(string) parses back to the same value.
            this.m_guid = new Guid(info.GetString("ClassType::m_guid"));
            this.m_rdn = (AttributeType)info.GetValue("ClassType::m_rdn", typeof(AttributeType));
        }
        #endregion

        #region Serialize

        /// <summary>
        /// Writes the name, the GUID as text and the rdn under the keys that the serialization
        /// constructor reads back.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            info.AddValue("ClassType::m_name", this.m_name);
            info.AddValue("ClassType::m_guid", this.m_guid.ToString());
            info.AddValue("ClassType::m_rdn", this.m_rdn, typeof(AttributeType));
        }
        #endregion

        #endregion

        #region Private members

        #region Private fields

        private string m_name;
        private Guid m_guid;
        /// <summary>
        /// Set only by the static constructor and the serialization constructor; RdnAttribute
        /// exposes it.
        /// </summary>
        private AttributeType m_rdn;   // attribute that is used as rdn for the object
        
        #endregion

        #endregion
	}
}

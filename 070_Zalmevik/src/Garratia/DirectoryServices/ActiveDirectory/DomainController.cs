/*
 * Represents a domain controller server and resolves its domain from RootDSE on first use. A
 * static constructor checks once per process whether the local machine is a domain controller by
 * reading the product type from the registry. IsLocalMachineDomainController returns that cached
 * answer. Serialization adds nothing beyond the base data, so a deserialized instance rebuilds its
 * domain on first read.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Runtime.Serialization;

namespace Zalmevik.Garratia.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// Represents a Domain Controller.
    /// </summary>
    [Serializable]
    public class DomainController : Server, ISerializable
    {
        private const string PRODUCT_OPTIONS_KEY = @"System\CurrentControlSet\Control\ProductOptions";
        private const string PRODUCT_TYPE = "ProductType";
        private const string DC_PRODUCT_TYPE = "LanmanNT";

        /// <summary>
        /// Set only by the static constructor; it stays false if the registry key or value is
        /// missing, or if reading it fails.
        /// </summary>
        private static readonly bool m_isDomainController;
        private ADDomain m_domain;

        protected internal DomainController(DirectoryService ds, string server)
            : base(ds, server)
        {
        }

        static DomainController()
        {
            try
            {
                string productType = string.Empty;
                using (RegistryKey productOpts = Registry.LocalMachine.OpenSubKey(PRODUCT_OPTIONS_KEY))
                {
                    if (productOpts != null)
                    {
                        productType = productOpts.GetValue(PRODUCT_TYPE) as string;
                    }
                }

                // Only the value LanmanNT, compared ignoring case, marks a domain controller; any
                // other product type gives false.
                m_isDomainController = !String.IsNullOrEmpty(productType) && productType.Equals(DC_PRODUCT_TYPE, StringComparison.OrdinalIgnoreCase);

                Log.Verbose(m_isDomainController ? "This computer is a domain controller." : "This computer is not a domain controller.");
            }
            catch (Exception e)
            {
                // Errors are logged rather than thrown, so a failed read leaves the flag false
                // instead of making the type fail to initialize.
                Log.Error("Unable to determine whether local machine is a domain controller: {0}", e);
            }
        }

        protected DomainController(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            base.GetObjectData(info, context);
        }

        public override NamingContext LocalNamingContext
        {
            get
            {
                // Reading this triggers the lazy RootDSE lookup in Domain.
                return Domain;
            }
        }

        /// <summary>
        /// Retrieves an instance of an ADDomain that corresponds to the Domain name of a domain controller.
        /// </summary>
        public ADDomain Domain
        {
            get
            {
                if (m_domain == null)
                {
                    // Also stores the server's DNS host name in the base field as a side effect.
                    m_serverHostName = (string)RootDse.Properties[AttributeType.DnsHostName];
                    string ncName = (string)RootDse.Properties[AttributeType.DefaultNamingContext];
                    // Converts the DN to a DNS name. For example, DC=corp,DC=example,DC=com loses
                    // its first DC= to give corp,DC=example,DC=com, then each ,DC= becomes a dot,
                    // giving corp.example.com.
                    string dName = ncName.Substring("DC=".Length).Replace(",DC=", ".");

                    m_domain = ADDomain.CreateInstance(m_ds, ncName, dName, m_serverHostName);
                }

                return m_domain;
            }
        }

        // Whether local machine is a domain controller.
        public static bool IsLocalMachineDomainController()
        {
            return m_isDomainController;
        }
    }
}

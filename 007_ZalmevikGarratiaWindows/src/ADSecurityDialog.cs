/*
 * Builds the Active Directory version of a SecurityDialog. One of two constructors captures either
 * a DirectoryObject or a raw DirectoryEntry with a server host name, and then
 * InitializeInformation fills the base class's name, server, editing flags and offered rights. The
 * overrides supply the generic-rights mapping, read the object's security descriptor as bytes, and
 * write an edited descriptor back and commit it. Whichever stored object is non-null decides the
 * path taken, and the DirectoryObject is always checked first.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.Garratia.Windows
{
    // ADSecurityDialog
    //
    /// <summary>
    /// Implement security dialog for Active Directory objects.
    /// </summary>
    public class ADSecurityDialog : SecurityDialog
    {
        /// <summary>
        /// Set only by the DirectoryObject constructor. When non-null, it takes precedence over
        /// m_deObject in every method.
        /// </summary>
        private DirectoryObject m_dsObject;
        /// <summary>
        /// Used as ServerName only in the DirectoryEntry case. An empty string is treated the same
        /// as null.
        /// </summary>
        private string m_server;
        private DirectoryEntry m_deObject;

        /// <summary>
        /// Initialize an instance of ADSecurityDialog for a DirectoryObject.
        /// </summary>
        /// <param name="dsObject">The object to be modified.</param>
        public ADSecurityDialog(DirectoryObject dsObject)
        {
            // Looks the object up again by its DN through its own DirectoryService instead of
            // keeping the passed instance. A null dsObject fails here with a
            // NullReferenceException.
            m_dsObject = dsObject.DirectoryService.GetDirectoryObject(dsObject.DN);
            InitializeInformation();
        }

        /// <summary>
        /// Initialize an instance of ADSecurityDialog for a DirectoryEntry instance.
        /// </summary>
        /// <param name="serverHostName">The host server name.</param>
        /// <param name="deObject">The object to be modified.</param>
        public ADSecurityDialog(string serverHostName, DirectoryEntry deObject)
        {
            m_server = serverHostName;
            m_deObject = deObject;
            InitializeInformation();
        }

        /// <summary>
        /// Must run last in each constructor, because ObjectName and ServerName are derived from
        /// whichever field the constructor just set.
        /// </summary>
        private void InitializeInformation()
        {
            // The displayed name is the object's RDN. It is null when neither object is set.
            ObjectName = (m_dsObject != null) ? (string)m_dsObject.Properties[AttributeType.Rdn] :
                ((m_deObject != null) ? DirectoryEntryHelper.GetStringProperty(m_deObject, AttributeType.Rdn) : null);
            // With a DirectoryObject, the server always comes from its directory service, and the
            // stored m_server is not consulted.
            ServerName = (m_dsObject != null) ? m_dsObject.DirectoryService.ServerHostName :
                ((!string.IsNullOrEmpty(m_server)) ? m_server : null);

            // Lets the editor change the owner and the auditing entries, shows the advanced pages,
            // and treats the object as a container hosted on a domain controller.
            EditingOptions = EditingFlags.SI_EDIT_OWNER | EditingFlags.SI_EDIT_AUDITS | EditingFlags.SI_CONTAINER |
                EditingFlags.SI_ADVANCED | EditingFlags.SI_NO_ACL_PROTECT | EditingFlags.SI_PAGE_TITLE | EditingFlags.SI_SERVER_IS_DC;

            List<AccessRight> rights = new List<AccessRight>();
            AccessRight ar;
            // Rights flagged general appear on the basic permissions page, and rights flagged
            // specific appear on the advanced page. An entry carrying both flags appears on both
            // pages.
            var genericBit = AccessFlags.SI_ACCESS_GENERAL;
            var specificBit = AccessFlags.SI_ACCESS_SPECIFIC;

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_FULL_CONTROL;
            ar.Flags = genericBit | specificBit;
            ar.Mask = 0xF01FF;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_READ;
            ar.Flags = genericBit;
            ar.Mask = 131092;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_WRITE;
            ar.Flags = genericBit;
            ar.Mask = 0x28;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_CREATE_ALL_CHILD;
            ar.Flags = genericBit | specificBit;
            ar.Mask = (uint)AdsRights.ADS_RIGHT_DS_CREATE_CHILD;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_DEL_ALL_CHILD;
            ar.Flags = genericBit | specificBit;
            ar.Mask = (uint)AdsRights.ADS_RIGHT_DS_DELETE_CHILD;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACESS_LIST_CONTENTS;
            ar.Flags = specificBit;
            ar.Mask = (uint)AdsRights.ADS_RIGHT_ACTRL_DS_LIST;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_READ_ALL_PROP;
            ar.Flags = specificBit;
            ar.Mask = (uint)AdsRights.ADS_RIGHT_DS_READ_PROP;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_WRITE_ALL_PROP;
            ar.Flags = specificBit;
            ar.Mask = (uint)AdsRights.ADS_RIGHT_DS_WRITE_PROP;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_DEL;
            ar.Flags = specificBit;
            ar.Mask = (uint)AdsRights.ADS_RIGHT_DELETE;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_DEL_SUBTREE;
            ar.Flags = specificBit;
            ar.Mask = (uint)AdsRights.ADS_RIGHT_DS_DELETE_TREE;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_READ_PERMISSION;
            ar.Flags = specificBit;
            ar.Mask = (uint)AdsRights.ADS_RIGHT_READ_CONTROL;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_MODIFY_PERMISSION;
            ar.Flags = specificBit;
            ar.Mask = (uint)AdsRights.ADS_RIGHT_WRITE_DAC;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_MODIFY_OWNER;
            ar.Flags = specificBit;
            ar.Mask = (uint)AdsRights.ADS_RIGHT_WRITE_OWNER;
            rights.Add(ar);

            ar = new AccessRight();
            ar.Name = Properties.Resources.ACCESS_ALL_VALID_WRITE;
            ar.Flags = specificBit;
            ar.Mask = (uint)AdsRights.ADS_RIGHT_DS_SELF;
            rights.Add(ar);

            // The list is assigned to the base class only once, after every entry has been added.
            AccessRights = rights;
        }

        /// <summary>
        /// Each generic right maps to its own ADS generic bit rather than being expanded into
        /// specific directory rights. The same mapping is returned whatever object GUID or ACE
        /// flags are passed, and both ref parameters are left unchanged.
        /// </summary>
        protected override GenericMapping GetGenericMapping(ref Guid objectGuid, ref byte aceFlags)
        {
            GenericMapping genericMapping = new GenericMapping();
            genericMapping.GenericRead = (uint)AdsRights.ADS_RIGHT_GENERIC_READ;
            genericMapping.GenericWrite = (uint)AdsRights.ADS_RIGHT_GENERIC_WRITE;
            genericMapping.GenericExecute = (uint)AdsRights.ADS_RIGHT_GENERIC_EXECUTE;
            genericMapping.GenericAll = (uint)AdsRights.ADS_RIGHT_GENERIC_ALL;

            return genericMapping;
        }

        /// <summary>
        /// Ignores the requested sections and requireDefault, and returns the whole descriptor in
        /// binary form. It returns null when neither object is set.
        /// </summary>
        protected override byte[] GetSecurity(AccessControlSections accessControl, bool requireDefault)
        {
            if (m_dsObject != null)
                return (byte[])m_dsObject.ObjectSecurity;

            if (m_deObject != null)
                return m_deObject.ObjectSecurity.GetSecurityDescriptorBinaryForm();

            return null;
        }

        protected override void SetSecurity(IntPtr pSecurityDescriptor, uint len, AccessControlSections sections)
        {
            // Copies exactly len bytes from the native buffer into a managed array, because both
            // ObjectSecurity setters take a byte array.
            byte[] pBytes = new byte[len];
            Marshal.Copy(pSecurityDescriptor, pBytes, 0, (int)len);

            if (m_dsObject != null)
            {
                // Only the sections the editor reports as changed are applied. Commit then writes
                // the change to the directory.
                m_dsObject.ObjectSecurity.SetBinaryForm(pBytes, sections);
                m_dsObject.Commit();
            }
            else if (m_deObject != null)
            {
                m_deObject.ObjectSecurity.SetSecurityDescriptorBinaryForm(pBytes, sections);
                // CommitChanges pushes the modified descriptor through the DirectoryEntry's own
                // cache to the server.
                m_deObject.CommitChanges();
            }
            else
            {
                // Reached only when neither constructor field was set, so there is nothing to
                // write to.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// ADS RIGHT FLAGS
        /// </summary>
        #region ADS RIGHT

        public enum AdsRights : uint
        {
            /// <summary>
            /// Values follow the ADSI rights bits: standard rights sit in bits 16 to 24, generic
            /// rights in the top four bits, and directory-specific rights in the low nine bits.
            /// </summary>
            ADS_RIGHT_DELETE = 0x00010000,
            ADS_RIGHT_READ_CONTROL = 0x00020000,
            ADS_RIGHT_WRITE_DAC = 0x00040000,
            ADS_RIGHT_WRITE_OWNER = 0x00080000,
            ADS_RIGHT_SYNCHRONIZE = 0x00100000,
            ADS_RIGHT_ACCESS_SYSTEM_SECURITY = 0x01000000,

            /// <summary>
            /// The enum needs a uint underlying type, because 0x80000000 is larger than
            /// int.MaxValue.
            /// </summary>
            ADS_RIGHT_GENERIC_READ = 0x80000000,
            ADS_RIGHT_GENERIC_WRITE = 0x40000000,
            ADS_RIGHT_GENERIC_EXECUTE = 0x20000000,
            ADS_RIGHT_GENERIC_ALL = 0x10000000,

            /// <summary>
            /// The mapped rights such as create child, delete child, list, read property and write
            /// property are cast from these members into AccessRight masks above.
            /// </summary>
            ADS_RIGHT_DS_CREATE_CHILD = 0x00000001,
            ADS_RIGHT_DS_DELETE_CHILD = 0x00000002,
            ADS_RIGHT_ACTRL_DS_LIST = 0x00000004,
            ADS_RIGHT_DS_SELF = 0x00000008,
            ADS_RIGHT_DS_READ_PROP = 0x00000010,
            ADS_RIGHT_DS_WRITE_PROP = 0x00000020,
            ADS_RIGHT_DS_DELETE_TREE = 0x00000040,
            ADS_RIGHT_DS_LIST_OBJECT = 0x00000080,
            ADS_RIGHT_DS_CONTROL_ACCESS = 0x00000100
        }
        #endregion // ADS RIGHT
    }
}

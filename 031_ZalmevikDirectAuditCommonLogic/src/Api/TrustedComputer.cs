/*
 * Represents a computer or a group that is trusted, identified by an id of the form guid@domain,
 * and decides whether a directory object belongs to it. Built from an id string, it fetches its
 * name and type from the directory service on first read. Built from a directory object, it fills
 * them at once. HasMember compares GUIDs directly for a computer and searches the member list for
 * a group. Loading happens at most once, even when the lookup fails.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Permissions;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAudit.Common.Logic.Api
{
    public class TrustedComputer
    {
        DirectoryService m_ds;

        string m_id;
        Guid m_objectGuid;
        string m_objectDomain;
        TrustedComputerType m_type;
        string m_name;
        bool m_loaded = false;

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        internal static string GetId(DirectoryObject directoryObject)
        {
            return GetId(directoryObject.ObjectGuid, directoryObject.DN.Domain);
        }

        internal static string GetId(Guid objectGuid, string domain)
        {
            // Produces the GUID in its default hyphenated form, then "@", then the domain; the
            // id-string constructor splits this format apart again.
            return String.Format(CultureInfo.InvariantCulture, "{0}@{1}", objectGuid, domain);
        }

        public TrustedComputer(DirectoryService ds, string id)
        {
            m_ds = ds;
            m_id = id;
            // The id must contain '@' after a valid GUID. Without '@', parts[1] throws
            // IndexOutOfRangeException, and bad GUID text throws FormatException.
            String[] parts = id.Split(new char[] { '@' });
            m_objectGuid = new Guid(parts[0]);
            m_objectDomain = parts[1];
            // Holds the GUID text until LoadData finds the object and replaces it with the RDN; a
            // failed lookup keeps the GUID text.
            m_name = m_objectGuid.ToString();
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public TrustedComputer(DirectoryObject directoryObject)
        {
            m_ds = directoryObject.DirectoryService;
            m_objectGuid = directoryObject.ObjectGuid;
            m_objectDomain = directoryObject.DN.Domain;
            m_id = GetId(directoryObject.ObjectGuid, directoryObject.DN.Domain);
            LoadData(directoryObject);
        }

        public string Id { get { return m_id; } }
        public Guid ObjectGuid { get { return m_objectGuid; } }
        public string Domain { get { return m_objectDomain; } }

        public TrustedComputerType Type
        {
            [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
            get
            {
                LoadData();
                return m_type;
            }
        }

        public string Name
        {
            [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
            get
            {
                LoadData();
                return m_name;
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public bool HasMember(DirectoryObject directoryObject)
        {
            bool hasMember = false;

            // Reading Type triggers the lazy load. Any other type, including the default left when
            // the object was not found, returns false.
            switch (Type)
            {
                case TrustedComputerType.Computer:
                    hasMember = directoryObject.ObjectGuid == ObjectGuid;
                    break;

                case TrustedComputerType.Group:
                    // A null object means the lookup failed and was already logged, so the result
                    // stays false; the using block disposes the group object.
                    using (DirectoryObject groupObject = GetDirectoryObject())
                    {
                        if (groupObject != null)
                        {
                            // Membership is a GUID match among the members Group.GetMembers
                            // returns for this group and the candidate's class type.
                            hasMember = Group.GetMembers(groupObject, directoryObject.ClassType).Any(member => member.ObjectGuid == directoryObject.ObjectGuid);
                        }
                    }
                    break;
            }
            return hasMember;
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        private DirectoryObject GetDirectoryObject()
        {
            DirectoryObject directoryObject = m_ds.GetDirectoryObject(m_objectGuid);
            if (directoryObject == null)
            {
                Log.Error("Failed to get directory object of trusted computer by {0} and {1}.", m_objectGuid, m_objectDomain);
            }
            return directoryObject;
        }

        private void LoadData()
        {
            if (!m_loaded)
            {
                // The flag is set before the lookup, so a failed or throwing lookup is never
                // retried, and name and type keep their earlier values.
                m_loaded = true;
                using (DirectoryObject directoryObject = GetDirectoryObject())
                {
                    LoadData(directoryObject);
                }
            }
        }

        /// <summary>
        /// Also called by the directory-object constructor. A null object leaves all fields
        /// unchanged, and other class types change only the name.
        /// </summary>
        private void LoadData(DirectoryObject directoryObject)
        {
            m_loaded = true;
            if (directoryObject != null)
            {
                m_name = (string)directoryObject.Properties[AttributeType.Rdn];
                if (directoryObject.ClassType == ClassType.Computer)
                {
                    m_type = TrustedComputerType.Computer;
                }
                else if (directoryObject.ClassType == ClassType.Group)
                {
                    m_type = TrustedComputerType.Group;
                }
            }
        }
    }
}

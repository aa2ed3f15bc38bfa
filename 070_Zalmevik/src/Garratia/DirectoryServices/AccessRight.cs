using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// The rights an access query asks for: parallel lists of rights, object type, inherited
    /// object type and scope. All entries must be granted (AND).
    /// </summary>
    public class AccessRight
    {
        private readonly List<ActiveDirectoryRights> m_rights = new List<ActiveDirectoryRights>();
        private readonly List<Guid> m_objectTypes = new List<Guid>();
        private readonly List<Guid> m_inheritedObjectTypes = new List<Guid>();
        private readonly List<AccessScope> m_scopes = new List<AccessScope>();

        private AccessRight()
        {
        }

        public ActiveDirectoryRights[] Rights
        {
            get { return m_rights.ToArray(); }
        }

        public Guid[] ObjectTypes
        {
            get { return m_objectTypes.ToArray(); }
        }

        public Guid[] InheritedObjectTypes
        {
            get { return m_inheritedObjectTypes.ToArray(); }
        }

        public AccessScope[] Scopes
        {
            get { return m_scopes.ToArray(); }
        }

        private void Add(ActiveDirectoryRights rights, Guid objectType, Guid inheritedObjectType, AccessScope scope)
        {
            m_rights.Add(rights);
            m_objectTypes.Add(objectType);
            m_inheritedObjectTypes.Add(inheritedObjectType);
            m_scopes.Add(scope);
        }

        public static AccessRight Get(ActiveDirectoryRights rights, Guid objectType, Guid inheritedObjectType, AccessScope scope)
        {
            AccessRight right = new AccessRight();
            right.Add(rights, objectType, inheritedObjectType, scope);
            return right;
        }

        /// <summary>
        /// One right holding every entry of the given rights.
        /// </summary>
        public static AccessRight And(params AccessRight[] rights)
        {
            AccessRight all = new AccessRight();
            foreach (AccessRight right in rights)
            {
                all.m_rights.AddRange(right.m_rights);
                all.m_objectTypes.AddRange(right.m_objectTypes);
                all.m_inheritedObjectTypes.AddRange(right.m_inheritedObjectTypes);
                all.m_scopes.AddRange(right.m_scopes);
            }
            return all;
        }

        /// <summary>
        /// The same right asked for each member attribute of the property set objectType; no
        /// entries when objectType is no property set.
        /// </summary>
        public static AccessRight ExpandPropertySet(ActiveDirectoryRights rights, Guid objectType, Guid inheritedObjectType, AccessScope scope)
        {
            AccessRight expanded = new AccessRight();
            AttributeSet set = objectType == Guid.Empty ? null : AttributeSet.Get(objectType);
            if (set != null)
            {
                foreach (AttributeType member in set.Members)
                {
                    expanded.Add(rights, member.SchemaGuid, inheritedObjectType, scope);
                }
            }
            return expanded;
        }
    }
}

/*
 * Translates the program's own permission types into System.DirectoryServices access-rule values.
 * Static lookup tables are filled once by the static constructor. They map each AccessMask flag to
 * an ActiveDirectoryRights flag and each AccessMode to an AccessControlType. FromPermission turns
 * one IPermission into an AccessRight by translating its mask and passing its two object-type
 * GUIDs and a scope to AccessRight.Get. FromTask does this for every permission of a task and
 * combines the results with AccessRight.And.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.Serialization;
using Zalmevik.DirectControl.Interface;
using System.Security.AccessControl;
using System;

namespace Zalmevik.DirectControl.Util.AD
{
    public static class AccessRightTransform
    {
        /// <summary>
        /// Carries the AccessMode that MapAccessModeToAccessControlType could not translate, and
        /// reports it in Message both by name and as an integer.
        /// </summary>
        [Serializable]
        public class AccessModeNotMatchException : System.ApplicationException
        {
            AccessMode m_mode;
            public AccessModeNotMatchException(
                AccessMode mode
                )
            {
                m_mode = mode;
            }
            protected AccessModeNotMatchException(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                info.AddValue("accessMode", m_mode);
            }
            /// <summary>
            /// This property hides Exception.Message rather than overriding it, so its text is seen
            /// only when the exception is accessed through its own type.
            /// </summary>
            public string Message
            {
                get
                {
                    return string.Format("Unrecognized AccessMode: {0}(Hex: {1})", m_mode.ToString(), (int)m_mode);
                }
            }
        }

        /// <summary>
        /// Carries an AccessMask value and reports it in Message by name and as an integer.
        /// </summary>
        [Serializable]
        public class AccessMaskNotMatchException : System.ApplicationException
        {
            AccessMask m_right;
            public AccessMaskNotMatchException(
                AccessMask right
                )
            {
                m_right = right;
            }
            protected AccessMaskNotMatchException(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                info.AddValue("accessRight", m_right);
            }
            public string Message
            {
                get
                {
                    return string.Format("Unrecognized AccessRight: {0}(Hex: {1})", m_right.ToString(), (int)m_right);
                }
            }
        }

        /// <summary>
        /// Maps each single AccessMask flag to its ActiveDirectoryRights counterpart.
        /// MapAccessMaskToActiveDirectoryRights reads it for every enum value contained in a mask.
        /// </summary>
        static readonly Dictionary<AccessMask, ActiveDirectoryRights> g_MASK_DICT =
            new Dictionary<AccessMask, ActiveDirectoryRights>();
        /// <summary>
        /// Only Grant and Deny are added, so any other AccessMode makes
        /// MapAccessModeToAccessControlType throw.
        /// </summary>
        static readonly Dictionary<AccessMode, AccessControlType> g_MODE_DICT =
            new Dictionary<AccessMode, AccessControlType>();
        static readonly Dictionary<InheritFlags, QueryScope> g_INHERIT_DICT =
            new Dictionary<InheritFlags, QueryScope>();

        /// <summary>
        /// Runs once, before the class is first used. Dictionary.Add throws on a repeated key, so
        /// each AccessMask and AccessMode may appear here only once.
        /// </summary>
        static AccessRightTransform()
        {
            g_MASK_DICT.Add(AccessMask.Delete, ActiveDirectoryRights.Delete);
            g_MASK_DICT.Add(AccessMask.ReadControl, ActiveDirectoryRights.ReadControl);
            g_MASK_DICT.Add(AccessMask.WriteDacl, ActiveDirectoryRights.WriteDacl);
            g_MASK_DICT.Add(AccessMask.WriteOwner, ActiveDirectoryRights.WriteOwner);
            g_MASK_DICT.Add(AccessMask.Synchronize, ActiveDirectoryRights.Synchronize);
            g_MASK_DICT.Add(AccessMask.GenericRead, ActiveDirectoryRights.GenericRead);
            g_MASK_DICT.Add(AccessMask.GenericWrite, ActiveDirectoryRights.GenericWrite);
            g_MASK_DICT.Add(AccessMask.GenericExecute, ActiveDirectoryRights.GenericExecute);
            g_MASK_DICT.Add(AccessMask.GenericAll, ActiveDirectoryRights.GenericAll);
            g_MASK_DICT.Add(AccessMask.CreateChild, ActiveDirectoryRights.CreateChild);
            g_MASK_DICT.Add(AccessMask.DeleteChild, ActiveDirectoryRights.DeleteChild);
            g_MASK_DICT.Add(AccessMask.ListChildren, ActiveDirectoryRights.ListChildren);
            g_MASK_DICT.Add(AccessMask.Self, ActiveDirectoryRights.Self);
            g_MASK_DICT.Add(AccessMask.ReadProperty, ActiveDirectoryRights.ReadProperty);
            g_MASK_DICT.Add(AccessMask.WriteProperty, ActiveDirectoryRights.WriteProperty);
            g_MASK_DICT.Add(AccessMask.DeleteTree, ActiveDirectoryRights.DeleteTree);
            g_MASK_DICT.Add(AccessMask.ListObject, ActiveDirectoryRights.ListObject);
            g_MASK_DICT.Add(AccessMask.ExtendedRight, ActiveDirectoryRights.ExtendedRight);

            g_MODE_DICT.Add(AccessMode.Grant, AccessControlType.Allow);
            g_MODE_DICT.Add(AccessMode.Deny, AccessControlType.Deny);
            g_INHERIT_DICT.Add(InheritFlags.ThisObjectOnly, QueryScope.ThisObjectOnly);
        }

        /// <summary>
        /// Builds the result bit by bit. Every declared AccessMask value whose bits are all set in
        /// mask contributes its mapped flag, ORed into an int. For example, mask = Delete |
        /// WriteDacl matches those two entries and yields ActiveDirectoryRights.Delete | WriteDacl.
        /// Bits that form no declared AccessMask value are dropped. A matching value with no
        /// dictionary entry makes the indexer throw KeyNotFoundException.
        /// </summary>
        internal static ActiveDirectoryRights MapAccessMaskToActiveDirectoryRights(
            AccessMask mask
            )
        {
            int right = 0;

            // Enum.GetValues returns every declared member, so a member equal to zero, if one
            // exists, passes the containment test for any mask.
            AccessMask[] ents = (AccessMask[])Enum.GetValues(typeof(AccessMask));
            foreach (AccessMask ent in ents)
            {
                if ((ent & mask) == ent)
                    right |= (int)(g_MASK_DICT[ent]);
            }

            // Enum.ToObject converts the accumulated int to the flags enum without checking that
            // each bit is a named member.
            return (ActiveDirectoryRights)Enum.ToObject(typeof(ActiveDirectoryRights), right);
        }

        /// <summary>
        /// Grant becomes Allow and Deny becomes Deny. Any other value raises
        /// AccessModeNotMatchException carrying that value.
        /// </summary>
        internal static AccessControlType MapAccessModeToAccessControlType(
            AccessMode mode
            )
        {
            if (g_MODE_DICT.ContainsKey(mode))
                return g_MODE_DICT[mode];
            else
                throw new AccessModeNotMatchException(mode);
        }

        /// <summary>
        /// Only the mask is translated. The object-type GUID, the inherited-object-type GUID and
        /// the scope are passed on as they are.
        /// </summary>
        public static AccessRight FromPermission(IPermission permission, QueryScope scope)
        {
            ActiveDirectoryRights right = MapAccessMaskToActiveDirectoryRights(permission.AccessMask);
            Guid objectType = permission.ObjectTypeGuid;
            Guid inheritType = permission.InheritObjectTypeGuid;
            return AccessRight.Get(right, objectType, inheritType, scope);
        }

        // Only for user/group as trustee!!!
        public static AccessRight FromTask(ITask task)
        {
            // Each permission is converted with QueryScope.None, and the results are then combined
            // in list order by AccessRight.And.
            List<AccessRight> rights = new List<AccessRight>();

            foreach (IPermission perm in task.PermissionList)
            {
                rights.Add(FromPermission(perm, QueryScope.None));
            }
            return AccessRight.And(rights.ToArray());
        }
    }
}

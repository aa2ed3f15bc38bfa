using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Generic;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Base class for the security descriptor of a directory object
    /// </summary>
    public abstract class ObjectSecurity
    {
        #region abstract methods

        /// <summary>
        /// Return the collection of explicit access rule
        /// </summary>
        /// <returns>Collection of IAccessRule</returns>
        public abstract ICollection<IAccessRule> GetExplicitAccessRules();

        /// <summary>
        /// Return the collection of all access rule, including those inherited
        /// </summary>
        /// <returns>Collection of IAccessRule</returns>
        public abstract ICollection<IAccessRule> GetAccessRules();

        /// <summary>
        /// Return the binary form of NT security descriptor
        /// </summary>
        /// <returns>Binary form of NT security descriptor</returns>
        public abstract byte[] GetBinaryForm();

        /// <summary>
        /// Apply information of binary security descriptor
        /// </summary>
        /// <param name="binaryForm">NT Security Descriptor in binary form</param>
        /// <param name="includeSections">Sections of the NT Security Descriptor
        /// to be replaced with the new info.</param>
        public abstract void SetBinaryForm(byte[] binaryForm, AccessControlSections includeSections);

        /// <summary>
        /// Get owner information for this object
        /// </summary>
        /// <returns>SID of owner</returns>
        public abstract SecurityIdentifier GetOwner();

        /// <summary>
        /// Check the ACL permission granted for specified target
        /// </summary>
        /// <param name="access">Access requested</param>
        /// <param name="objectType">GUID of target (zero Guid for general access request)</param>
        /// <param name="inheritedObjectType">GUID of object class inherited by the target</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        /// <returns>True if specified access can be granted</returns>
        protected abstract bool InternalAccessCheck(Access access, Guid objectType, Guid inheritedObjectType,
                                                    AccessScope scope, SecurityIdentifier sid);

        /// <summary>
        /// Add new Access Rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="objectType">GUID of target (zero Guid for general access request)</param>
        /// <param name="inheritedObjectType">GUID of object class inherited by the target</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        protected abstract void InternalAddAccessRule(Access access, Guid objectType, Guid inheritedObjectType,
                                                    AccessScope scope, SecurityIdentifier sid);

        /// <summary>
        /// Remove Access Rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="accessType">Access Type (Denied or Allowed)</param>
        /// <param name="objectType">GUID of target (zero Guid for general access request)</param>
        /// <param name="inheritedObjectType">GUID of object class inherited by the target</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        protected abstract void InternalRemoveAccessRule(Access access, AccessType accessType, Guid objectType, Guid inheritedObjectType,
                                                    AccessScope scope, SecurityIdentifier sid);

        #endregion abstract methods

        /// <summary>
        /// Cast to byte[] (binary form) of NT security descriptor
        /// </summary>
        /// <param name="raw">Access Control Object</param>
        /// <returns>byte[] (binary) form of ACL</returns>
        public static implicit operator byte[](ObjectSecurity raw)
        {
            // A null security object converts to a null array rather than throwing.
            if (raw != null)
            {
                return raw.GetBinaryForm();
            }
            return null;
        }

        /// <summary>
        /// Add new attribute access rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="attribute">Target attribute type</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        [Obsolete("Use SecurityIdentifier instead", false)]
        public void AddAccessRule(Access access, AttributeType attribute, ClassType applyToClass,
                            AccessScope scope, Sid sid)
        {
            // The obsolete Sid overloads convert through the string form and then use the
            // SecurityIdentifier overloads, so both paths behave the same.
            AddAccessRule(access, attribute, applyToClass, scope, new SecurityIdentifier(sid.ToString()));
        }

        /// <summary>
        /// Add new childclass access rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="childClass">Target child class</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        [Obsolete("Use SecurityIdentifier instead", false)]
        public void AddAccessRule(Access access, ClassType childClass, ClassType applyToClass,
                            AccessScope scope, Sid sid)
        {
            AddAccessRule(access, childClass, applyToClass, scope, new SecurityIdentifier(sid.ToString()));
        }

        /// <summary>
        /// Add new object class access rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        [Obsolete("Use SecurityIdentifier instead", false)]
        public void AddAccessRule(Access access, ClassType applyToClass, AccessScope scope, Sid sid)
        {
            AddAccessRule(access, applyToClass, scope, new SecurityIdentifier(sid.ToString()));
        }

        /// <summary>
        /// Add new access rule impacting no any specific target
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="scope">True if applied to descendent objects</param>
        /// <param name="sid">Trustee</param>
        [Obsolete("Use SecurityIdentifier instead", false)]
        public void AddAccessRule(Access access, AccessScope scope, Sid sid)
        {
            AddAccessRule(access, scope, new SecurityIdentifier(sid.ToString()));
        }

        /// <summary>
        /// Remove attribute access rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="attribute">Target attribute type</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        [Obsolete("Use SecurityIdentifier instead", false)]
        public void RemoveAccessRule(Access access, AttributeType attribute, ClassType applyToClass, 
                            AccessScope scope, Sid sid)
        {
            RemoveAccessRule(access, attribute, applyToClass, scope,
                                            new SecurityIdentifier(sid.ToString()));
        }

        /// <summary>
        /// Remove childclass access rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="childClass">Target child class</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        [Obsolete("Use SecurityIdentifier instead", false)]
        public void RemoveAccessRule(Access access, ClassType childClass, ClassType applyToClass, 
            AccessScope scope, Sid sid)
        {
            RemoveAccessRule(access, childClass, applyToClass, scope,
                                            new SecurityIdentifier(sid.ToString()));
        }

        /// <summary>
        /// Remove object class access rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        [Obsolete("Use SecurityIdentifier instead", false)]
        public void RemoveAccessRule(Access access, ClassType applyToClass, AccessScope scope, Sid sid)
        {
            RemoveAccessRule(access, applyToClass, scope, new SecurityIdentifier(sid.ToString()));
        }

        /// <summary>
        /// Remove access rule impacting no any specific target
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="scope">True if applied to descendent objects</param>
        /// <param name="sid">Trustee</param>
        [Obsolete("Use SecurityIdentifier instead", false)]
        public void RemoveAccessRule(Access access, AccessScope scope, Sid sid)
        {
            RemoveAccessRule(access, scope, new SecurityIdentifier(sid.ToString()));
        }

        /// <summary>
        /// Check the ACL permission granted for specified target
        /// </summary>
        /// <param name="access">Access requested</param>
        /// <param name="childClass">Child class target</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        /// <returns>True if specified access can be granted</returns>
        [Obsolete("Use SecurityIdentifier instead", false)]
        public bool AccessCheck(Access access, ClassType childClass, ClassType applyToClass,
                                                    AccessScope scope, Sid sid)
        {
            return AccessCheck(access, childClass, applyToClass, scope, 
                                                new SecurityIdentifier(sid.ToString()));
        }

        /// <summary>
        /// Check the ACL permission granted for specified target
        /// </summary>
        /// <param name="access">Access requested</param>
        /// <param name="attribute">Attribute target</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        /// <returns>True if specified access can be granted</returns>
        [Obsolete("Use SecurityIdentifier instead", false)]
        public bool AccessCheck(Access access, AttributeType attribute, ClassType applyToClass,
                                                    AccessScope scope, Sid sid)
        {
            return AccessCheck(access, attribute, applyToClass, scope,
                                                new SecurityIdentifier(sid.ToString()));
        }

        /// <summary>
        /// Check the ACL permission granted for specified target
        /// </summary>
        /// <param name="access">Access requested</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        /// <returns>True if specified access can be granted</returns>
        [Obsolete("Use SecurityIdentifier instead", false)]
        public bool AccessCheck(Access access, ClassType applyToClass, AccessScope scope, Sid sid)
        {
            return AccessCheck(access, applyToClass, scope, new SecurityIdentifier(sid.ToString()));
        }

        /// <summary>
        /// Check the ACL permission granted for any target
        /// </summary>
        /// <param name="access">Access requested</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        /// <returns>True if specified access can be granted</returns>
        [Obsolete("Use SecurityIdentifier instead", false)]
        public bool AccessCheck(Access access, AccessScope scope, Sid sid)
        {
            return AccessCheck(access, scope, new SecurityIdentifier(sid.ToString()));
        }

        /// <summary>
        /// Add new attribute access rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="attribute">Target attribute type</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        public void AddAccessRule(Access access, AttributeType attribute, ClassType applyToClass,
                                                AccessScope scope, SecurityIdentifier sid)
        {
            // A null attribute or class becomes Guid.Empty, which the Internal methods take as "no
            // specific target".
            Guid attributeGuid = (attribute == null)? 
                                    Guid.Empty : attribute.SchemaGuid;
            Guid classGuid = (applyToClass == null)? Guid.Empty : applyToClass.SchemaGuid;
            InternalAddAccessRule(access, attributeGuid, classGuid,
                                                scope, sid);
        }

        /// <summary>
        /// Add new childclass access rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="childClass">Target child class</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        public void AddAccessRule(Access access, ClassType childClass, ClassType applyToClass,
                                    AccessScope scope, SecurityIdentifier sid)
        {
            Guid childClassGuid = (childClass == null)? Guid.Empty : childClass.SchemaGuid;
            Guid applyClassGuid = (applyToClass == null)? Guid.Empty : applyToClass.SchemaGuid;
            InternalAddAccessRule(access, childClassGuid, applyClassGuid,
                                                scope, sid);
        }

        /// <summary>
        /// Add new object class access rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        public void AddAccessRule(Access access, ClassType applyToClass, AccessScope scope, SecurityIdentifier sid)
        {
            Guid classGuid = (applyToClass == null)? Guid.Empty : applyToClass.SchemaGuid;

            // Try to group rules by Guid to avoid Access mean
            // dropping by Windows autonomously
            Access neutralAccess = Access.WriteProperty | Access.ReadProperty 
                                | Access.CreateChild | Access.Delete | Access.DeleteChild 
                                | Access.DeleteTree | Access.ModifyPermission | Access.FullControl;
            // Each extended right is added as its own rule keyed by its right GUID, since those
            // rights only apply when the rule names the right; they cannot share a rule with the
            // generic bits.
            if ((access & Access.ResetPassword) != 0)
            {
                InternalAddAccessRule(Access.ResetPassword, ExtendedRight.ResetPassword.Guid,
                    classGuid, scope, sid);
            }
            if ((access & Access.ChangePassword) != 0)
            {
                InternalAddAccessRule(Access.ChangePassword, ExtendedRight.ChangePassword.Guid,
                    classGuid, scope, sid);
            }
            if ((access & Access.SendAs) != 0)
            {
                InternalAddAccessRule(Access.SendAs, ExtendedRight.SendAs.Guid,
                    classGuid, scope, sid);
            }
            if ((access & Access.ReceiveAs) != 0)
            {
                InternalAddAccessRule(Access.ReceiveAs, ExtendedRight.ReceiveAs.Guid,
                    classGuid, scope, sid);
            }
            // All remaining generic bits go into one rule with no object type, so only this part
            // of the mask is stored untyped; extended bits never leak into it.
            if ((access & neutralAccess) != 0)
            {
                InternalAddAccessRule(access & neutralAccess, Guid.Empty, classGuid,
                     scope, sid);
            }
        }

        /// <summary>
        /// Add new access rule impacting no any specific target
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="scope">True if applied to descendent objects</param>
        /// <param name="sid">Trustee</param>
        public void AddAccessRule(Access access, AccessScope scope, SecurityIdentifier sid)
        {
            // Try to group rules by Guid to avoid Access mean
            // dropping by Windows autonomously
            // ModifyPermission and FullControl are added as untyped, class-independent rules, each
            // separately.
            if ((access & Access.ModifyPermission) != 0)
            {
                InternalAddAccessRule(Access.ModifyPermission, Guid.Empty,
                     Guid.Empty, scope, sid);
            }
            if ((access & Access.FullControl) != 0)
            {
                InternalAddAccessRule(Access.FullControl, Guid.Empty,
                     Guid.Empty, scope, sid);
            }
            if ((access & ~(Access.ModifyPermission | Access.FullControl)) != 0)
            {
                // Extended rights recurse into the class overload with a null class, so each gets
                // its own right-GUID rule with an empty inherited type. The remaining generic bits
                // go into one untyped rule there.
                AddAccessRule(access & ~(Access.ModifyPermission | Access.FullControl), null, scope, sid);
            }
        }

        /// <summary>
        /// Remove attribute access rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="attribute">Target attribute type</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        public void RemoveAccessRule(Access access, AttributeType attribute, ClassType applyToClass,
                                                AccessScope scope, SecurityIdentifier sid)
        {
            Guid attributeGuid = (attribute == null)? 
                                    Guid.Empty : attribute.SchemaGuid;
            Guid classGuid = (applyToClass == null)? Guid.Empty : applyToClass.SchemaGuid;
            // These overloads remove only Allow rules; Deny rules with the same target stay in
            // place.
            InternalRemoveAccessRule(access, AccessType.Allow, attributeGuid, classGuid,
                                                scope, sid);
        }

        /// <summary>
        /// Remove childclass access rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="childClass">Target child class</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        public void RemoveAccessRule(Access access, ClassType childClass, ClassType applyToClass,
                                    AccessScope scope, SecurityIdentifier sid)
        {
            Guid childClassGuid = (childClass == null)? Guid.Empty : childClass.SchemaGuid;
            Guid applyClassGuid = (applyToClass == null)? Guid.Empty : applyToClass.SchemaGuid;
            InternalRemoveAccessRule(access, AccessType.Allow, childClassGuid, applyClassGuid,
                                                scope, sid);
        }

        /// <summary>
        /// Remove object class access rule
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        public void RemoveAccessRule(Access access, ClassType applyToClass, AccessScope scope, SecurityIdentifier sid)
        {
            Guid classGuid = (applyToClass == null)? Guid.Empty : applyToClass.SchemaGuid;

            // Try to group rules by Guid to avoid Access mean
            // dropping by Windows autonomously
            Access neutralAccess = Access.WriteProperty | Access.ReadProperty 
                                | Access.CreateChild | Access.Delete | Access.DeleteChild 
                                | Access.DeleteTree | Access.ModifyPermission | Access.FullControl;
            if ((access & Access.ResetPassword) != 0)
            {
                InternalRemoveAccessRule(Access.ResetPassword, AccessType.Allow, ExtendedRight.ResetPassword.Guid,
                    classGuid, scope, sid);
            }
            if ((access & Access.ChangePassword) != 0)
            {
                InternalRemoveAccessRule(Access.ChangePassword, AccessType.Allow, ExtendedRight.ChangePassword.Guid,
                    classGuid, scope, sid);
            }
            if ((access & Access.SendAs) != 0)
            {
                InternalRemoveAccessRule(Access.SendAs, AccessType.Allow, ExtendedRight.SendAs.Guid,
                    classGuid, scope, sid);
            }
            if ((access & Access.ReceiveAs) != 0)
            {
                InternalRemoveAccessRule(Access.ReceiveAs, AccessType.Allow, ExtendedRight.ReceiveAs.Guid,
                    classGuid, scope, sid);
            }
            if ((access & neutralAccess) != 0)
            {
                InternalRemoveAccessRule(access & neutralAccess, AccessType.Allow,
                    Guid.Empty,  classGuid, scope, sid);
            }
        }

        /// <summary>
        /// Remove access rule impacting no any specific target
        /// </summary>
        /// <param name="access">Access mask to be added</param>
        /// <param name="scope">True if applied to descendent objects</param>
        /// <param name="sid">Trustee</param>
        public void RemoveAccessRule(Access access, AccessScope scope, SecurityIdentifier sid)
        {
            if ((access & Access.ModifyPermission) != 0)
            {
                InternalRemoveAccessRule(Access.ModifyPermission, AccessType.Allow,
                     Guid.Empty, Guid.Empty, scope, sid);
            }
            if ((access & Access.FullControl) != 0)
            {
                InternalRemoveAccessRule(Access.FullControl, AccessType.Allow,
                     Guid.Empty, Guid.Empty, scope, sid);
            }
            if ((access & ~(Access.ModifyPermission | Access.FullControl)) != 0)
            {
                // Mirrors the add path, so a rule added through the untyped overload is removed
                // with the same split into separate rules.
                RemoveAccessRule(access & ~(Access.ModifyPermission | Access.FullControl), null, scope, sid);
            }
        }

        /// <summary>
        /// Remove specified access rule
        /// </summary>
        /// <param name="rule">Access rule to be removed</param>
        public void RemoveAccessRule(IAccessRule rule)
        {
            // The attribute GUID wins over the child class GUID; a rule with both set is removed
            // by its attribute target.
            Guid attributeGuid = (rule.Attribute != null && rule.Attribute.SchemaGuid != Guid.Empty) ?
                rule.Attribute.SchemaGuid : 
                (rule.ChildClass != null && rule.ChildClass.SchemaGuid != Guid.Empty)?
                    rule.ChildClass.SchemaGuid : Guid.Empty;
            // ApplyToClass is read without a null check, so the rule must carry a class.
            Guid classGuid = rule.ApplyToClass.SchemaGuid;
            InternalRemoveAccessRule(rule.Access, rule.AccessType, attributeGuid, classGuid,
                                                rule.Scope, rule.Trustee);
        }

        /// <summary>
        /// Check the ACL permission granted for specified target
        /// </summary>
        /// <param name="access">Access requested</param>
        /// <param name="childClass">Child class target</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        /// <returns>True if specified access can be granted</returns>
        public bool AccessCheck(Access access, ClassType childClass, ClassType applyToClass,
                                AccessScope scope, SecurityIdentifier sid)
        {
            Guid childClassGuid = (childClass == null)? Guid.Empty : childClass.SchemaGuid;
            Guid applyClassGuid = (applyToClass == null)? Guid.Empty : applyToClass.SchemaGuid;
            return InternalAccessCheck(access, childClassGuid, applyClassGuid,
                                                scope, sid);

        }

        /// <summary>
        /// Check the ACL permission granted for specified target
        /// </summary>
        /// <param name="access">Access requested</param>
        /// <param name="attribute">Attribute target</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        /// <returns>True if specified access can be granted</returns>
        public bool AccessCheck(Access access, AttributeType attribute, ClassType applyToClass,
                                                    AccessScope scope, SecurityIdentifier sid)
        {
            Guid attributeGuid = (attribute == null)? 
                                    Guid.Empty : attribute.SchemaGuid;
            Guid classGuid = (applyToClass == null)? Guid.Empty : applyToClass.SchemaGuid;
            return InternalAccessCheck(access, attributeGuid, classGuid,
                                                scope, sid);
        }

        /// <summary>
        /// Check the ACL permission granted for specified target
        /// </summary>
        /// <param name="access">Access requested</param>
        /// <param name="applyToClass">The classtype to ultimately apply to</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        /// <returns>True if specified access can be granted</returns>
        public bool AccessCheck(Access access, ClassType applyToClass, AccessScope scope, SecurityIdentifier sid)
        {
            Guid applyClassGuid = (applyToClass == null)? Guid.Empty : applyToClass.SchemaGuid;

            // Try to group rules by Guid to avoid Access mean
            // dropping by Windows autonomously
            Access neutralAccess = Access.WriteProperty | Access.ReadProperty 
                                | Access.CreateChild | Access.Delete | Access.DeleteChild 
                                | Access.DeleteTree | Access.ModifyPermission | Access.FullControl;
            // The result starts true, so a mask with no recognised bits passes the check without
            // any ACL lookup.
            bool result = true;
            if ((access & Access.ResetPassword) != 0)
            {
                result = InternalAccessCheck(Access.ResetPassword, ExtendedRight.ResetPassword.Guid,
                    applyClassGuid, scope, sid);
            }
            // Each later check runs only while the earlier ones passed; the first denial returns
            // false without further checks.
            if (result && (access & Access.ChangePassword) != 0)
            {
                result &= InternalAccessCheck(Access.ChangePassword, ExtendedRight.ChangePassword.Guid,
                    applyClassGuid, scope, sid);
            }
            if (result && (access & Access.SendAs) != 0)
            {
                result &= InternalAccessCheck(Access.SendAs, ExtendedRight.SendAs.Guid,
                    applyClassGuid, scope, sid);
            }
            if (result && (access & Access.ReceiveAs) != 0)
            {
                result &= InternalAccessCheck(Access.ReceiveAs, ExtendedRight.ReceiveAs.Guid,
                    applyClassGuid, scope, sid);
            }
            if (result && (access & neutralAccess) != 0)
            {
                // The generic bits are checked together as one request, so all of them must be
                // granted for this step to pass.
                result &= InternalAccessCheck(access & neutralAccess, Guid.Empty, applyClassGuid,
                     scope, sid);
            }
            return result;
        }

        /// <summary>
        /// Check the ACL permission granted for any target
        /// </summary>
        /// <param name="access">Access requested</param>
        /// <param name="scope">True if apply to descendent</param>
        /// <param name="sid">Trustee</param>
        /// <returns>True if specified access can be granted</returns>
        public bool AccessCheck(Access access, AccessScope scope, SecurityIdentifier sid)
        {
            bool result = true;
            // Try to group rules by Guid to avoid Access mean
            // dropping by Windows autonomously
            if ((access & Access.ModifyPermission) != 0)
            {
                result = InternalAccessCheck(Access.ModifyPermission, Guid.Empty,
                     Guid.Empty, scope, sid);
            }
            if (result && (access & Access.FullControl) != 0)
            {
                result &= InternalAccessCheck(Access.FullControl, Guid.Empty,
                     Guid.Empty, scope, sid);
            }
            if (result && (access & ~(Access.ModifyPermission | Access.FullControl)) != 0)
            {
                // Extended rights are checked through the class overload with no class, each
                // against its own right GUID; the remaining generic bits are checked there too.
                result &= AccessCheck(access & ~(Access.ModifyPermission | Access.FullControl), null, scope, sid);
            }
            return result;
        }

        /// <summary>
        /// Protect-Constructor for Derived class
        /// </summary>
        protected ObjectSecurity() { }
    }
}

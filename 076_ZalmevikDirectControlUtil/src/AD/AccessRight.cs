/*
 * Builds and combines Active Directory access-right descriptions as four parallel lists, where
 * index i across the rights, object-type, inherited-object-type and scope lists forms one entry.
 * Public static factories resolve class, property, property-set and extended-right names to schema
 * GUIDs and pass them to a per-kind array factory or to Get. The constructor is private, so
 * instances come only from these factories, And and ExpandPropertySet. And merges several
 * instances into one, folding entries that share both GUIDs, and ExpandPropertySet turns a
 * property-set entry into one entry per member property. Equals and GetHashCode ignore the order
 * of entries, so two instances built in different orders compare equal.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace Zalmevik.DirectControl.Util.AD
{
    /// <summary>
    /// One access right with extflags
    /// </summary>
    public class AccessRight
    {
        /// <summary> 
        /// There can be multiple (rights, objectType, inheritedObjectTypes) pairs in an access right.
        /// </summary>
        private List<ActiveDirectoryRights> m_rights;
        /// <summary>
        /// Object-type GUID per entry: a child class, property, property-set or extended-right
        /// schema GUID depending on the factory, or whatever GUID Get was given; kept index-aligned
        /// with m_rights.
        /// </summary>
        private List<Guid> m_objectTypes; 
        /// <summary>
        /// GUID of the class each entry applies to, resolved from the applyToClass argument; kept
        /// index-aligned with m_rights.
        /// </summary>
        private List<Guid> m_inheritedObjectTypes;
        /// <summary>
        /// Scope per entry; And combines two scopes with bitwise OR when their entries share both
        /// GUIDs and the same right.
        /// </summary>
        private List<QueryScope> m_scopes;


        /// <summary> 
        /// Marked private to disable inherited default constructor 
        /// </summary>
        private AccessRight()
        {
            // All four lists start empty and every factory adds exactly one item to each per
            // entry, which keeps them the same length as ValidateArgument requires.
            m_rights = new List<ActiveDirectoryRights>();
            m_objectTypes = new List<Guid>();
            m_inheritedObjectTypes = new List<Guid>();
            m_scopes = new List<QueryScope>();
        }

 
        /// <summary> members in access right </summary>
        public ActiveDirectoryRights[] Rights
        {
            // ToArray returns a new array, so callers cannot change the internal list; And and
            // Equals rely on the four arrays lining up by index.
            get { return m_rights.ToArray();  }
        }

        /// <summary> members in access right </summary>
        public Guid[] ObjectTypes
        {
            get { return m_objectTypes.ToArray();  }
        }

        /// <summary> members in access right </summary>
        public Guid[] InheritedObjectTypes
        {
            get { return m_inheritedObjectTypes.ToArray();  }
        }

        /// <summary> members in access right </summary>
        public QueryScope[] Scopes
        {
            get { return m_scopes.ToArray(); }
        }

        
        #region Child

        /// <summary> Added a chid access right of an Active Directory object </summary>
        public static AccessRight CreateChild(string childstring)
        {
            // Passes an empty class name, which ClassName.SchemaIdGuid resolves, and reaches the
            // default scope ThisObjectOnly through the two-argument overload.
            return CreateChild(childstring, string.Empty);
        }

        /// <summary> Added a chid access right of an Active Directory object </summary>
        public static AccessRight CreateChild(string childstring, QueryScope scope)
        {
            return CreateChild(childstring, string.Empty, scope);
        }


        /// <summary> Added a chid access right of an Active Directory object </summary>
        public static AccessRight CreateChild(string childstring, string applyToClass)
        {
            return CreateChild(childstring, applyToClass, QueryScope.ThisObjectOnly);
        }

        /// <summary> Added a chid access right of an Active Directory object </summary>
        public static AccessRight CreateChild(string childstring, string applyToClass, QueryScope scope)
        {
            // Wraps the single values in one-element arrays so the array overload does all length
            // checks and GUID lookups.
            return CreateChild(new string[] { childstring }, new string[] { applyToClass } , new QueryScope[] { scope });
        }

        /// <summary> Added a chid access right of an Active Directory object </summary>
        public static AccessRight CreateChild(string[] childstrings, string[] applyToClasses, QueryScope[] scopes)
        {
            AccessRight accessRight = new AccessRight();
            // Element i of each array forms one entry, so all three must be the same length; a
            // mismatch throws before any schema lookup, and three empty arrays give an AccessRight
            // with no entries.
            if (childstrings.Length != applyToClasses.Length || childstrings.Length != scopes.Length)
            {
                throw new ArgumentException("AccessQuery.CanCreateChild argument count mis-match.");
            }
            for (int i = 0; i < childstrings.Length; i++)
            {
                // Each child class becomes its own entry; entries are not merged here, so naming a
                // class twice gives two identical entries until And folds them.
                accessRight.m_rights.Add(ActiveDirectoryRights.CreateChild);
                accessRight.m_objectTypes.Add(ClassName.SchemaIdGuid(childstrings[i]));
                accessRight.m_inheritedObjectTypes.Add(ClassName.SchemaIdGuid(applyToClasses[i]));
                accessRight.m_scopes.Add(scopes[i]);
            }
            return accessRight;
        }

        #endregion

        #region Delete Child

        /// <summary> Removed a chid access right of an Active Directory object </summary>
        public static AccessRight DeleteChild(string childstring)
        {
            return DeleteChild(childstring, string.Empty);
        }

        /// <summary> Removed a chid access right of an Active Directory object </summary>
        public static AccessRight DeleteChild(string childstring, string applyToClass)
        {
            // Single-value overloads default to ThisObjectOnly, unlike the array overload, which
            // takes a scope per entry.
            return DeleteChild(childstring, applyToClass, QueryScope.ThisObjectOnly);
        }

        /// <summary> Removed a chid access right of an Active Directory object </summary>
        public static AccessRight DeleteChild(string childstring, QueryScope scope)
        {
            return DeleteChild(childstring, string.Empty, scope);
        }

        /// <summary> Removed a chid access right of an Active Directory object </summary>
        public static AccessRight DeleteChild(string childClassType, string applyToClass, QueryScope scope)
        {
            return DeleteChild(new string[] { childClassType }, new string[] { applyToClass }, new QueryScope[] { scope });
        }

        /// <summary> Removed a chid access right of an Active Directory object </summary>
        public static AccessRight DeleteChild(string[] childstrings, string[] applyToClasses, QueryScope[] scopes)
        {
            AccessRight accessRight = new AccessRight();
            // Same length rule as CreateChild; index i yields one DeleteChild entry for child
            // class i, applied to class i with scope i.
            if (childstrings.Length != applyToClasses.Length || scopes.Length != childstrings.Length)
            {
                throw new ArgumentException("AccessQuery.CanDeleteChild argument count mis-match.");
            }
            for (int i = 0; i < childstrings.Length; i++)
            {
                accessRight.m_rights.Add(ActiveDirectoryRights.DeleteChild);
                accessRight.m_objectTypes.Add(ClassName.SchemaIdGuid(childstrings[i]));
                accessRight.m_inheritedObjectTypes.Add(ClassName.SchemaIdGuid(applyToClasses[i]));
                accessRight.m_scopes.Add(scopes[i]);
            }
            return accessRight;
        }
        #endregion

        #region Read Property set
        /// <summary> Read properties of an Active Directory object </summary>
        public static AccessRight ReadPropertySet(PropertySet.PropertySetType propertySet)
        {
            return ReadPropertySet(propertySet, string.Empty);
        }

        /// <summary> Read properties of an Active Directory object </summary>
        public static AccessRight ReadPropertySet(PropertySet.PropertySetType propertySet, QueryScope scope)
        {
            return ReadPropertySet(propertySet, string.Empty, scope);
        }
        /// <summary> Read properties set of an Active Directory class </summary>
        public static AccessRight ReadPropertySetOf(string applyToClass, params PropertySet.PropertySetType[] propertySets)
        {
            // Repeats the one class for every requested property set and gives each entry scope
            // All, unlike the single-value overloads, which default to ThisObjectOnly; an empty
            // params list yields an empty AccessRight.
            string[] applyToClasses = new string[propertySets.Length];
            QueryScope[] scopes = new QueryScope[propertySets.Length];
            for (int i = 0; i < propertySets.Length; i++)
            {
                applyToClasses[i] = applyToClass;
                scopes[i] = QueryScope.All;
            }
            return ReadPropertySet(propertySets, applyToClasses, scopes);
        }

        /// <summary> Read properties of an Active Directory object </summary>
        public static AccessRight ReadPropertySet(PropertySet.PropertySetType propertySet, string applyToClass)
        {
            return ReadPropertySet(propertySet, applyToClass, QueryScope.ThisObjectOnly);
        }

        /// <summary> Read properties of an Active Directory object </summary>
        public static AccessRight ReadPropertySet(PropertySet.PropertySetType propertySet, string applyToClass, QueryScope scope)
        {
            return ReadPropertySet(new PropertySet.PropertySetType[] { propertySet }, new string[] { applyToClass }, new QueryScope[] { scope });
        }

        /// <summary> Read properties of an Active Directory object </summary>
        public static AccessRight ReadPropertySet(PropertySet.PropertySetType[] propertySets, string[] applyToClasses, QueryScope[] scopes)
        {
            AccessRight accessRight = new AccessRight();
            if (propertySets.Length != applyToClasses.Length || propertySets.Length != scopes.Length)
            {
                throw new ArgumentException("AccessQuery.CanReadProperty argument count mis-match.");
            }
            for (int i = 0; i < propertySets.Length; i++)
            {
                accessRight.m_rights.Add(ActiveDirectoryRights.ReadProperty);
                // The property set's own GUID is stored as the object type rather than its member
                // properties; ExpandPropertySet can later split such an entry into one entry per
                // member.
                accessRight.m_objectTypes.Add(PropertySet.Get(propertySets[i]).SchemaIdGuid);
                accessRight.m_inheritedObjectTypes.Add(ClassName.SchemaIdGuid(applyToClasses[i]));
                accessRight.m_scopes.Add(scopes[i]);
            }
            return accessRight;
        }

        #endregion

        #region Write Property set
        /// <summary> Write to the properties set of an Active Directory object </summary>
        public static AccessRight WritePropertySet(PropertySet.PropertySetType propertySet)
        {
            return WritePropertySet(propertySet, string.Empty);
        }

        /// <summary> Write to the properties set of an Active Directory object </summary>
        public static AccessRight WritePropertySet(PropertySet.PropertySetType propertySet, QueryScope scope)
        {
            return WritePropertySet(propertySet, string.Empty, scope);
        }

        /// <summary> Write properties set of an Active Directory class </summary>
        public static AccessRight WritePropertySetOf(string applyToClass, params PropertySet.PropertySetType[] propertySets)
        {
            // Same expansion as ReadPropertySetOf: one entry per set, all on applyToClass with
            // scope All.
            string[] applyToClasses = new string[propertySets.Length];
            QueryScope[] scopes = new QueryScope[propertySets.Length];
            for (int i = 0; i < propertySets.Length; i++)
            {
                applyToClasses[i] = applyToClass;
                scopes[i] = QueryScope.All;
            }
            return WritePropertySet(propertySets, applyToClasses, scopes);
        }

        /// <summary> Write to the properties set of an Active Directory object </summary>
        public static AccessRight WritePropertySet(PropertySet.PropertySetType propertySet, string applyToClass)
        {
            return WritePropertySet(propertySet, applyToClass, QueryScope.ThisObjectOnly);
        }

        /// <summary> Write to the properties set of an Active Directory object </summary>
        public static AccessRight WritePropertySet(PropertySet.PropertySetType propertySet, string applyToClass, QueryScope scope)
        {
            return WritePropertySet(new PropertySet.PropertySetType[] { propertySet }, new string[] { applyToClass }, new QueryScope[] { scope });
        }

        /// <summary> Write to the properties set of an Active Directory object </summary>
        public static AccessRight WritePropertySet(PropertySet.PropertySetType[] propertySets, string[] applyToClasses, QueryScope[] scopes)
        {
            AccessRight accessRight = new AccessRight();
            if (propertySets.Length != applyToClasses.Length || propertySets.Length != scopes.Length)
            {
                throw new ArgumentException("AccessQuery.CanReadProperty argument count mis-match.");
            }
            for (int i = 0; i < propertySets.Length; i++)
            {
                accessRight.m_rights.Add(ActiveDirectoryRights.WriteProperty);
                // As in ReadPropertySet, the set's GUID, not its members, becomes the object type.
                accessRight.m_objectTypes.Add(PropertySet.Get(propertySets[i]).SchemaIdGuid);
                accessRight.m_inheritedObjectTypes.Add(ClassName.SchemaIdGuid(applyToClasses[i]));
                accessRight.m_scopes.Add(scopes[i]);
            }
            return accessRight;
        }
        #endregion

        #region Property
        /// <summary> Read property of an Active Directory object </summary>
        public static AccessRight ReadProperty(string property)
        {
            return ReadProperty(property, string.Empty);
        }

        /// <summary> Read property of an Active Directory object </summary>
        public static AccessRight ReadProperty(string property, QueryScope scope)
        {
            return ReadProperty(property, string.Empty, scope);
        }
        /// <summary> Read properties of an Active Directory class </summary>
        public static AccessRight ReadPropertyOf(string applyToClass, params string[] properties)
        {
            // Builds one entry per property name, all applied to the same class with scope All.
            string[] applyToClasses = new string[properties.Length];
            QueryScope[] scopes = new QueryScope[properties.Length];
            for (int i = 0; i < properties.Length; i++)
            {
                applyToClasses[i] = applyToClass;
                scopes[i] = QueryScope.All;
            }
            return ReadProperty(properties, applyToClasses, scopes);
        }
        /// <summary> Read property of an Active Directory object </summary>
        public static AccessRight ReadProperty(string property, string applyToClass)
        {
            return ReadProperty(property, applyToClass, QueryScope.ThisObjectOnly);
        }

        /// <summary> Read property of an Active Directory object </summary>
        public static AccessRight ReadProperty(string property, string applyToClass, QueryScope scope)
        {
            return ReadProperty(new string[] { property }, new string[] { applyToClass }, new QueryScope[] { scope });
        }

        /// <summary> Read property of an Active Directory object </summary>
        public static AccessRight ReadProperty(string[] properties, string[] applyToClasses, QueryScope[] scopes)
        {
            AccessRight accessRight = new AccessRight();
            if (properties.Length != applyToClasses.Length || properties.Length != scopes.Length)
            {
                throw new ArgumentException("AccessQuery.CanReadProperty argument count mis-match.");
            }
            for (int i = 0; i < properties.Length; i++)
            {
                accessRight.m_rights.Add(ActiveDirectoryRights.ReadProperty);
                // Individual properties resolve through PropertyName, whereas the property-set
                // factories store the set's GUID.
                accessRight.m_objectTypes.Add(PropertyName.SchemaIdGuid(properties[i]));
                accessRight.m_inheritedObjectTypes.Add(ClassName.SchemaIdGuid(applyToClasses[i]));
                accessRight.m_scopes.Add(scopes[i]);
            }
            return accessRight;
        }

        /// <summary> Write to property of an Active Directory object </summary>
        public static AccessRight WriteProperty(string property)
        {
            return WriteProperty(property, string.Empty);
        }

        /// <summary> Write to property of an Active Directory object </summary>
        public static AccessRight WriteProperty(string property, QueryScope scope)
        {
            return WriteProperty(property, string.Empty, scope);
        }
        /// <summary> Write properties of an Active Directory class </summary>
        public static AccessRight WritePropertyOf(string applyToClass, params string[] properties)
        {
            // One WriteProperty entry per property name, all on applyToClass with scope All.
            string[] applyToClasses = new string[properties.Length];
            QueryScope[] scopes = new QueryScope[properties.Length];
            for (int i = 0; i < properties.Length; i++)
            {
                applyToClasses[i] = applyToClass;
                scopes[i] = QueryScope.All;
            }
            return WriteProperty(properties, applyToClasses, scopes);
        }
        /// <summary> Write to property of an Active Directory object </summary>
        public static AccessRight WriteProperty(string property, string applyToClass)
        {
            return WriteProperty(property, applyToClass, QueryScope.ThisObjectOnly);
        }

        /// <summary> Write to property of an Active Directory object </summary>
        public static AccessRight WriteProperty(string property, string applyToClass, QueryScope scope)
        {
            return WriteProperty(new string[] { property }, new string[] { applyToClass }, new QueryScope[] { scope });
        }

        /// <summary> Write to property of an Active Directory object </summary>
        public static AccessRight WriteProperty(string[] properties, string[] applyToClasses, QueryScope[] scopes)
        {
            AccessRight accessRight = new AccessRight();
            if (properties.Length != applyToClasses.Length || properties.Length != scopes.Length)
            {
                throw new ArgumentException("AccessQuery.CanWriteProperty argument count mis-match.");
            }
            for (int i = 0; i < properties.Length; i++)
            {
                Guid propertyGuid = PropertyName.SchemaIdGuid(properties[i]);
                Guid classGuid = ClassName.SchemaIdGuid(applyToClasses[i]);
                QueryScope scope = scopes[i];

                accessRight.m_rights.Add(ActiveDirectoryRights.WriteProperty);
                accessRight.m_objectTypes.Add(propertyGuid);
                accessRight.m_inheritedObjectTypes.Add(classGuid);
                accessRight.m_scopes.Add(scope);
            }
            return accessRight;
        }
        #endregion

        #region ExtendedRight
        /// <summary>
        /// See http://msdn.microsoft.com/en-us/library/ms680052(VS.85).aspx
        /// </summary>
        public static AccessRight ValidatedWriteProperty(string propertyName, QueryScope scope)
        {
            // Maps to ActiveDirectoryRights.Self on the named property's schema GUID, with an
            // empty class name for the inherited type.
            return DoCustomActionOnProperty(ActiveDirectoryRights.Self, propertyName, string.Empty, scope);
        }

        /// <summary>
        /// Generic read access of an Active Directory object
        /// </summary>
        public static AccessRight GenericRead(QueryScope scope)
        {
            // A single GenericRead entry with Guid.Empty as both object type and inherited type,
            // so no schema name lookup takes place.
            return Get(ActiveDirectoryRights.GenericRead, Guid.Empty, Guid.Empty, scope);
        }

        /// <summary> Perform the operation on an extended right of an Active Directory object </summary>
        public static AccessRight ExtendedRightOn(string rightName, QueryScope scope)
        {
            // Looks up the extended right's GUID by name and stores it as the object type, with
            // Guid.Empty as the inherited type.
            return Get(ActiveDirectoryRights.ExtendedRight, ExtendedRight.RightGuid(rightName), Guid.Empty, scope);
        }
        #endregion

        #region Custom
        /// <summary> Custom access right on property </summary>
        public static AccessRight DoCustomActionOnProperty(ActiveDirectoryRights right, string propertyName, string applyToClass, QueryScope scope)
        {
            // Lets the caller choose any ActiveDirectoryRights value; the property and class names
            // still go through the schema GUID lookup.
            return Get(right, PropertyName.SchemaIdGuid(propertyName), ClassName.SchemaIdGuid(applyToClass), scope);
        }
        /// <summary> Custom access right on property </summary>
        public static AccessRight DoCustomActionOnClass(ActiveDirectoryRights right, string className, string applyToClass, QueryScope scope)
        {
            // Same as the property form, but className is resolved as a class, as CreateChild
            // does.
            return Get(right, ClassName.SchemaIdGuid(className), ClassName.SchemaIdGuid(applyToClass), scope);
        }
        #endregion

        #region Internal helper for constructing access right

        /// <summary> Construct AccessRight for all access rights </summary>
        internal static AccessRight Get(ActiveDirectoryRights right, Guid objectType, Guid inheritedType, QueryScope scope)
        {
            // Single-entry building block for the extended, generic and custom factories; it
            // performs no lookups or checks, so the caller supplies already resolved GUIDs.
            AccessRight r = new AccessRight();
            r.m_rights.Add(right);
            r.m_objectTypes.Add(objectType);
            r.m_inheritedObjectTypes.Add(inheritedType);
            r.m_scopes.Add(scope);
            return r;
        }

        /// <summary> Union of all the rights </summary>
        internal static AccessRight And(params AccessRight[] rights)
        {
            // For each incoming entry it walks the existing entries that share both GUIDs: a
            // matching scope gets the right ORed in, otherwise a matching right gets the scope
            // ORed in, otherwise the search continues and finally a new entry is appended.
            // Example: ReadProperty and WriteProperty on property P, both ThisObjectOnly, become
            // one entry ReadProperty|WriteProperty; ReadProperty on P with ThisObjectOnly and then
            // with All becomes one entry whose scope is ThisObjectOnly|All.
            AccessRight accessRight = new AccessRight();
            foreach (AccessRight right in rights)
            {
                // An input whose lists differ in length throws ArgumentException before any of its
                // entries are merged, and the partly built result is discarded.
                right.ValidateArgument();
                for (int i = 0; i < right.Rights.Length; i++)
                {
                    ActiveDirectoryRights newRight = right.Rights[i];
                    Guid newObjectType = right.ObjectTypes[i];
                    Guid newInheritedObjectType = right.InheritedObjectTypes[i];
                    QueryScope newScope = right.Scopes[i];

                    int index = accessRight.FindIndexByObjectType(newObjectType, newInheritedObjectType);
                    bool newRightAdded = true;
                    while (index >= 0)
                    {
                        // Scope is tested before right, so an exact duplicate is caught here, and
                        // ORing in the same right leaves the entry unchanged.
                        if (newScope == accessRight.m_scopes[index])
                        {
                            newRightAdded = false;
                            accessRight.m_rights[index] |= newRight;
                            break;
                        }
                        else if (newRight == accessRight.m_rights[index])
                        {
                            newRightAdded = false;
                            accessRight.m_scopes[index] |= newScope;
                            break;
                        }
                        // Resumes one past the current index, so each candidate is examined once
                        // and the loop ends when FindIndexByObjectType returns -1.
                        index = accessRight.FindIndexByObjectType(newObjectType, newInheritedObjectType, index + 1);
                    }
                    if (newRightAdded)
                    {
                        accessRight.m_rights.Add(newRight);
                        accessRight.m_objectTypes.Add(newObjectType);
                        accessRight.m_inheritedObjectTypes.Add(newInheritedObjectType);
                        accessRight.m_scopes.Add(newScope);
                    }
                }
            }
            return accessRight;
        }

        /// <summary> Expand PropertySet to a rights </summary>
        internal static AccessRight ExpandPropertySet(ActiveDirectoryRights adRight, Guid objectType, Guid inheritedObjectType, QueryScope scope)
        {
            AccessRight accessRight = new AccessRight();
            // Any objectType that is not a property set yields an empty AccessRight, so a plain
            // property or class GUID expands to nothing.
            if (AccessQuery.IsGuidAPropertySet(objectType))
            {
                // Each member name becomes one entry that copies adRight, inheritedObjectType and
                // scope, with only the object type replaced by the member's schema GUID; a set of
                // three members gives three entries.
                string[] realPropertyNames = PropertySet.Get(objectType).Members;
                ActiveDirectoryRights[] rights = new ActiveDirectoryRights[realPropertyNames.Length];
                Guid[] objectTypes = new Guid[realPropertyNames.Length];
                Guid[] inheritedObjectTypes = new Guid[realPropertyNames.Length];
                QueryScope[] scopes = new QueryScope[realPropertyNames.Length];

                for (int i = 0; i < realPropertyNames.Length; i++)
                {
                    rights[i] = adRight;
                    objectTypes[i] = PropertyName.SchemaIdGuid(realPropertyNames[i]);
                    inheritedObjectTypes[i] = inheritedObjectType;
                    scopes[i] = scope;
                }
                accessRight.m_rights.AddRange(from i in rights where true select i);
                accessRight.m_objectTypes.AddRange(from i in objectTypes where true select i);
                accessRight.m_inheritedObjectTypes.AddRange(from i in inheritedObjectTypes where true select i);
                accessRight.m_scopes.AddRange(from i in scopes where true select i);
            }
            return accessRight;
        }


        #endregion

        #region Override helper functions
        /// <summary>
        /// Compare with another object, must be type AccessRight and contain exactly the same rights
        /// </summary>
        public override bool Equals(object obj)
        {
            // Starts true so the containment loops only need to clear it; a null obj or one that
            // is not an AccessRight falls through to base.Equals, which compares references.
            bool equal = true;
            AccessRight right1 = obj as AccessRight;
            if (right1 != null)
            {
                // Only obj's lists are checked here; if they differ in length this throws
                // ArgumentException instead of returning false.
                right1.ValidateArgument();
                if (m_rights.Count != right1.m_rights.Count)
                {
                    equal = false;
                }
                else
                {
                    // Counts must match, then every entry of obj must be found in this instance
                    // and every entry of this instance in obj, so order does not matter: entries
                    // [A, B] equal [B, A].
                    for (int i = 0; i < right1.m_rights.Count; i++)
                    {
                        ActiveDirectoryRights right = right1.m_rights[i];
                        Guid objectType = right1.m_objectTypes[i];
                        Guid inheritedObjectType = right1.m_inheritedObjectTypes[i];
                        QueryScope scope = right1.m_scopes[i];
                        if (this.Find(right, objectType, inheritedObjectType, scope) < 0)
                        {
                            equal = false;
                            break;
                        }
                    }
                    if (equal)
                    {
                        for (int i = 0; i < m_rights.Count; i++)
                        {
                            ActiveDirectoryRights right = m_rights[i];
                            Guid objecttype = m_objectTypes[i];
                            Guid inheritedObjectType = m_inheritedObjectTypes[i];
                            QueryScope scope = m_scopes[i];
                            if (right1.Find(right, objecttype, inheritedObjectType, scope) < 0)
                            {
                                equal = false;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                equal = base.Equals(obj);
            }
            return equal;
        }

        /// <summary>
        /// A simple combination of all the string in these arrays.
        /// Hopefully no duplicated key can be generated.
        /// </summary>
        public override int GetHashCode()
        {
            // Adds the hash of every element of all four arrays; addition ignores order, as Equals
            // does.
            long h = 0;
            const int mask = 0x1fffffff;
            // Each element hash is at most 2^31 in magnitude, and four arrays of at most
            // 0x1fffffff entries bound the sum by about 2^62, so the long accumulator cannot
            // overflow; longer arrays leave the hash at 0.
            if (this.Rights.Length <= mask)
            {
                foreach (Guid right in this.ObjectTypes)
                {
                    h += right.GetHashCode();
                }

                foreach (Guid right in this.InheritedObjectTypes)
                {
                    h += right.GetHashCode();
                }

                foreach (ActiveDirectoryRights right in this.Rights)
                {
                    h += right.GetHashCode();
                }

                foreach (QueryScope scope in this.Scopes)
                {
                    h += scope.GetHashCode();
                }
            }
            // Outside a checked context the cast keeps the low 32 bits of the sum.
            return (int)h;
        }


        /// <summary>
        /// Searches from index 0 and returns the first entry where both GUIDs match, or -1.
        /// </summary>
        private int FindIndexByObjectType(Guid objectType, Guid inheritedObjectType)
        {
            return FindIndexByObjectType(objectType, inheritedObjectType, 0);
        }
        /// <summary>
        /// Finds each GUID's next match separately and jumps to the larger position, since no
        /// shared index can lie before it. Example: object type matches at 1 and 3, inherited type
        /// at 2 and 3; from 0 it gets 1 and 2 and jumps to 2, then gets 3 and 2 and jumps to 3,
        /// then both give 3 and it returns 3. startIndex may equal the list length, where FindIndex
        /// returns -1.
        /// </summary>
        private int FindIndexByObjectType(Guid objectType, Guid inheritedObjectType, int startIndex)
        {
            int index = startIndex;
            while (index >= 0)
            {
                int index1 = m_objectTypes.FindIndex(index, objectType.Equals);
                int index2 = m_inheritedObjectTypes.FindIndex(index, inheritedObjectType.Equals);
                if (index1 < 0 || index2 < 0)
                {
                    index = -1;
                }
                else if (index1 == index2)
                {
                    index = index1;
                    break;
                }
                else
                {
                    index = Math.Max(index1, index2);
                }
            }
            return index;
        }

        private int Find(ActiveDirectoryRights right, Guid objectType, Guid inheritedObjectType, QueryScope scope)
        {
            return Find(right, objectType, inheritedObjectType, scope, 0);
        }

        /// <summary>
        /// Visits the entries with matching GUIDs and stops at the first whose right and scope are
        /// also equal, returning its index or -1; the loop increment moves one past a GUID match
        /// that fails that test. Rights are compared as whole values, so an entry holding
        /// ReadProperty|WriteProperty is not found when searching for ReadProperty alone.
        /// </summary>
        private int Find(ActiveDirectoryRights right, Guid objectType, Guid inheritedObjectType, QueryScope scope, int startIndex)
        {
            int index;
            for (index = startIndex; index >= 0; index++)
            {
                index = FindIndexByObjectType(objectType, inheritedObjectType, index);
                if (index < 0 || (m_rights[index] == right && m_scopes[index] == scope))
                {
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Reports presence only, 0 or 1, even when several identical entries exist.
        /// </summary>
        private int CountOf(ActiveDirectoryRights right, Guid objectType, Guid inheritedObjectType, QueryScope scope)
        {
            if (Find(right, objectType, inheritedObjectType, scope) < 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Enforces the rule that all four lists have the same length; And and Equals call it
        /// before indexing the lists in parallel.
        /// </summary>
        private void ValidateArgument()
        {
            if (m_rights.Count != m_objectTypes.Count)
                throw new ArgumentException("AccessRight argument are not matching");
            if (m_rights.Count != m_inheritedObjectTypes.Count)
                throw new ArgumentException("AccessRight argument are not matching");
            if (m_rights.Count != m_scopes.Count)
                throw new ArgumentException("AccessRight argument are not matching");
        }
        #endregion
    }
}

/*
 * Wraps one directory object reached through System.DirectoryServices, identified by its path, and
 * binds to the underlying DirectoryEntry only when a member first needs it. Attribute reads go
 * through RetrieveAttribute and the Properties dictionary, which caches values. Assignments made
 * through Properties are also recorded as dirty and reach the directory only when Commit runs;
 * Commit can also rename the entry. CanRead and CanWrite compare attribute names against the
 * entry's AllowedAttributes and AllowedAttributesEffective lists. COM errors pass through
 * HandleCOMException, which turns a few known codes into typed exceptions and leaves the rest to
 * be rethrown.
 */
using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using Zalmevik.DirectControl.Util.AD;
using DSAuthenticationTypes = System.DirectoryServices.AuthenticationTypes;
using DSSearchScope = System.DirectoryServices.SearchScope;
using Zalmevik.DirectControl.Util.Properties;

namespace Zalmevik.DirectControl.Util.DirectoryServices
{
    /// <summary>
    /// Represents a directory object.
    /// </summary>
    public class DirectoryObject : IDisposable
    {
        /// <summary>
        /// Instances are made only through the CreateInstance factories, which set the service, the
        /// path and, when one is available, the entry.
        /// </summary>
        private DirectoryObject()
        {
        }

        /// <summary>
        /// Stores only the path. InternalDirectoryEntry binds the entry later, after checking that
        /// the path exists.
        /// </summary>
        internal static DirectoryObject CreateInstance(DirectoryService ds, string path)
        {
            DirectoryObject obj = new DirectoryObject();
            obj.m_ds = ds;
            obj.m_path = path;
            return obj;
        }

        /// <summary>
        /// Takes both the path and the entry from a search result. The entry returned by
        /// GetDirectoryEntry is disposed together with this object.
        /// </summary>
        internal static DirectoryObject CreateInstance(
            DirectoryService ds,
            SearchResult result)
        {
            DirectoryObject obj = new DirectoryObject();
            obj.m_ds = ds;
            obj.m_path = result.Path;
            obj.m_de = result.GetDirectoryEntry();
            return obj;
        }

        /// <summary>
        /// Adopts an existing entry, so disposing this object disposes that entry too. Parent and
        /// CreateChild build their objects this way.
        /// </summary>
        internal static DirectoryObject CreateInstance(
            DirectoryService ds,
            DirectoryEntry de)
        {
            DirectoryObject obj = new DirectoryObject();
            obj.m_ds = ds;
            obj.m_path = de.Path;
            obj.m_de = de;
            return obj;
        }

        private DirectoryService m_ds;
        private string m_path;
        private DirectoryEntry m_de;

        /// <summary>
        /// ClassType is held in a non-nullable field, so this separate flag records whether it has
        /// been read yet.
        /// </summary>
        private bool m_isClassTypeDefined;
        private SchemaClass.ClassType m_classType;
        private DirectoryObject m_parent;
        private PropertiesList m_properties;
        private DistinguishedName m_dn;
        private bool m_hasDisposed;

        /// <summary>
        /// Disposes the bound entry, if there is one, only on an explicit Dispose. The finalizer
        /// path leaves managed objects alone.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!m_hasDisposed)
            {
                if (isDisposing)
                {
                    if (m_de != null)
                        m_de.Dispose();
                }
                // Unmanaged resources
            }
            m_hasDisposed = true;
        }

        ~DirectoryObject()
        {
            // C# compiler translates the following to finalizer.
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="DirectoryObject"/> object.
        /// </summary>
        public void Dispose()
        {
            // No exceptions should be thrown from Dispose().
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), the compiler removes calls to these empty methods
        /// unless DEBUG is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        internal static void PrepareDirectoryAccess()
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        internal static void EndDirectoryAccess()
        {
        }

        /// <summary>
        /// HRESULT values that are compared with COMException.ErrorCode. The literals exceed
        /// int.MaxValue, so the unchecked casts turn them into the negative ints that ErrorCode
        /// reports.
        /// </summary>
        private const int ERROR_LOGON_FAILURE = unchecked((int)0x8007052e);
        private const int ERROR_NO_SUCH_DOMAIN = unchecked((int)0x8007054b);
        private const int ERROR_DS_SERVER_DOWN = unchecked((int)0x8007203a);
        private const int ERROR_DS_OPERATIONS_ERROR = unchecked((int)0x80072020);
        private const int ERROR_DS_REFERRAL = unchecked((int)0x8007202b);

        internal static bool HandleCOMException(COMException e)
        {
            return HandleCOMException(e, String.Empty);
        }

        /// <summary>
        /// Never returns true. Each recognised code is logged with msg as context and thrown as a
        /// typed exception, with the COM error as its inner exception. Logon failure becomes
        /// AuthenticationException, server down and no such domain both become
        /// ServerNotOperationalException, and referral becomes ReferralException. Any other code
        /// returns false, so the caller rethrows the original error.
        /// </summary>
        internal static bool HandleCOMException(COMException e, string msg)
        {
            bool handled = false;

            if (e.ErrorCode == ERROR_LOGON_FAILURE)
            {
                Trace.Warning("Unknown user name or bad password: {0}\n{1}", msg, e);
                throw new System.Security.Authentication.AuthenticationException(
                    Resources.ERROR_LOGON_FAILURE, e);
            }
            else if (e.ErrorCode == ERROR_DS_SERVER_DOWN)
            {
                Trace.Warning("The server is not operational: {0}\n{1}", msg, e);
                throw new ServerNotOperationalException(
                    Resources.ERROR_DS_SERVER_DOWN, e);
            }
            else if (e.ErrorCode == ERROR_NO_SUCH_DOMAIN)
            {
                Trace.Warning("The specified domain did not exist: {0}\n{1}", msg, e);
                throw new ServerNotOperationalException(
                    Resources.ERROR_NO_SUCH_DOMAIN, e);
            }
            else if (e.ErrorCode == ERROR_DS_REFERRAL)
            {
                Trace.Warning("Cannot resolve referral: {0}\n{1}", msg, e);
                throw new ReferralException(
                    Resources.ERROR_DS_REFERRAL, e);
            }

            return handled;
        }

        /// <summary>
        /// For attributes that the hardcoded schema marks as computed, calls
        /// DirectoryEntryEx.RefreshCache with the attribute name before reading Properties. The
        /// result is null when the attribute has no value. A COM error is either mapped by
        /// HandleCOMException or rethrown.
        /// </summary>
        internal static object RetrieveAttribute(
            DirectoryEntry de,
            SchemaAttribute.AttributeType attributeType)
        {
            object value = null;
            SchemaAttribute attr =
                SchemaAttribute.HardcodedSchemaAttribute.Get(attributeType);
            try
            {
                if (attr.IsComputedValue)
                {
                    DirectoryEntryEx.RefreshCache(de, attr.Name);
                }
                value = de.Properties[attr.Name].Value;
            }
            catch (COMException e)
            {
                bool handled = HandleCOMException(e, de.Path);
                if (!handled)
                    throw;
            }
            finally
            {
            }
            return value;

        }

        private object RetrieveAttribute(SchemaAttribute.AttributeType attributeType)
        {
            return RetrieveAttribute(InternalDirectoryEntry, attributeType);
        }

        /// <summary>
        /// Runs a prepared searcher with the same COM error mapping, adding the search root path to
        /// the logged message.
        /// </summary>
        internal static SearchResultCollection FindAll(
            DirectorySearcher searcher)
        {
            SearchResultCollection results = null;
            try
            {
                results = searcher.FindAll();
            }
            catch (COMException e)
            {
                bool handled = HandleCOMException(
                    e,
                    "SearchRoot: " + searcher.SearchRoot.Path);
                if (!handled)
                    throw;
            }
            finally
            {
            }
            return results;
        }

        /// <summary>
        /// Binds on first use. It checks DirectoryEntry.Exists, and only if the path exists does it
        /// open the entry with the caller's own security context (null user and password) using
        /// secure, sealed, server-bound authentication. A missing path leaves m_de null, so every
        /// later access repeats the existence check. IsExists relies on that null.
        /// </summary>
        private DirectoryEntry InternalDirectoryEntry
        {
            get
            {
                if (m_de == null)
                {
                    bool found = false;
                    try
                    {
                        found = DirectoryEntry.Exists(m_path);
                    }
                    catch (COMException e)
                    {
                        if (!HandleCOMException(e, m_path))
                            throw;
                    }
                    if (found)
                    {
                        m_de = new DirectoryEntry(
                        m_path,
                        null,
                        null,
                        DSAuthenticationTypes.Secure |
                            DSAuthenticationTypes.Sealing |
                            DSAuthenticationTypes.ServerBind);
                    }
                }
                return m_de;
            }
        }

        /// <summary>
        /// Gets the canonical name of this <see cref="DirectoryObject"/> object.
        /// </summary>
        public virtual CanonicalName CanonicalName
        {
            get
            {
                return DN.CanonicalName;
            }
        }

        /// <summary>
        /// Gets the type of this <see cref="DirectoryObject"/> object.
        /// </summary>
        public SchemaClass.ClassType ClassType
        {
            // Read once from the ObjectCategory attribute and mapped through the hardcoded schema
            // class table. The flag keeps later calls from going to the directory again.
            get
            {
                if (!m_isClassTypeDefined)
                {
                    string categoryPath = (string)
                        RetrieveAttribute(SchemaAttribute.AttributeType.ObjectCategory);
                    SchemaClass schemaClass =
                        SchemaClass.HardcodedSchemaClass.Get(categoryPath);
                    m_classType = schemaClass.SchemaClassType;
                    m_isClassTypeDefined = true;
                }
                return m_classType;
            }
        }

        /// <summary>
        /// Gets the directory service this <see cref="DirectoryObject"/> object belongs to.
        /// </summary>
        public DirectoryService DirectoryService
        {
            get
            {
                return m_ds;
            }
        }

        /// <summary>
        /// Gets the distinguished name of this <see cref="DirectoryObject"/> object.
        /// </summary>
        public DistinguishedName DN
        {
            // Built from the bound entry on first use and then cached. CanonicalName is derived
            // from it.
            get
            {
                if (m_dn == null)
                {
                    m_dn = DistinguishedName.CreateInstance(InternalDirectoryEntry);
                }
                return m_dn;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="DirectoryObject"/> object exists or not.
        /// </summary>
        public bool IsExists
        {
            get
            {
                // A false result is not cached, so a later call checks the directory again.
                return (InternalDirectoryEntry != null);
            }
        }

        public object NativeObject
        {
            get
            {
                return InternalDirectoryEntry.NativeObject;
            }
        }

        public Guid ObjectGuid
        {
            get
            {
                return InternalDirectoryEntry.Guid;
            }
        }

        public System.Security.AccessControl.DirectoryObjectSecurity ObjectSecurity
        {
            get
            {
                return InternalDirectoryEntry.ObjectSecurity;
            }
        }

        /// <summary>
        /// Gets the parent directory object of this <see cref="DirectoryObject"/> object.
        /// </summary>
        public DirectoryObject Parent
        {
            // On first use, wraps the entry's Parent in a new DirectoryObject, then returns that
            // same instance afterwards.
            get
            {
                if (m_parent == null)
                {
                    m_parent = DirectoryObject.CreateInstance(m_ds, InternalDirectoryEntry.Parent);
                }
                return m_parent;
            }
            set
            {
                throw new NotImplementedException("The method or operation is not implemented");
            }
        }

        /// <summary>
        /// Gets the properties of this <see cref="DirectoryObject"/> object.
        /// </summary>
        public System.Collections.Generic.IDictionary
            <SchemaAttribute.AttributeType, object> Properties
        {
            // Created on first use. Commit treats a null m_properties as meaning nothing has
            // changed.
            get
            {
                if (m_properties == null)
                {
                    m_properties = new PropertiesList(this);
                }
                return m_properties;
            }
        }

        /// <summary>
        /// Presents this object's attributes as a dictionary keyed by attribute type. Every member
        /// of SchemaAttribute.AttributeType is offered as a key, and IsValidKey accepts only keys
        /// the object can read or write. Values are read from the directory once and then cached.
        /// Assignments go both to the cache and to a dirty map, which Commit writes out and then
        /// clears.
        /// </summary>
        private class PropertiesList :
            LateBindingDictionary<SchemaAttribute.AttributeType, object>
        {
            internal PropertiesList(DirectoryObject obj)
            {
                m_obj = obj;
            }

            private DirectoryObject m_obj;

            protected override System.Collections.IEnumerator GetKeysEnumerator()
            {
                SchemaAttribute.AttributeType[] values =
                    (SchemaAttribute.AttributeType[])
                    Enum.GetValues(typeof(SchemaAttribute.AttributeType));
                return (values.GetEnumerator());
            }

            protected override bool IsValidKey(SchemaAttribute.AttributeType key)
            {
                return (m_obj.CanRead(key) || m_obj.CanWrite(key));
            }

            /// <summary>
            /// Holds values that were read or assigned. A null read from the directory is cached
            /// too, so an empty attribute is not fetched again.
            /// </summary>
            private System.Collections.Generic.Dictionary
                <SchemaAttribute.AttributeType, object>
                m_cachedValues =
                new System.Collections.Generic.Dictionary
                    <SchemaAttribute.AttributeType, object>();

            /// <summary>
            /// Goes to the directory only on the first request for a key, through the instance
            /// RetrieveAttribute.
            /// </summary>
            protected override object GetValue(SchemaAttribute.AttributeType key)
            {
                object value;
                if (m_cachedValues.ContainsKey(key))
                {
                    value = m_cachedValues[key];
                }
                else
                {
                    value = m_obj.RetrieveAttribute(key);
                    m_cachedValues.Add(key, value);
                }
                return value;
            }

            private System.Collections.Generic.Dictionary<
                SchemaAttribute.AttributeType,
                object> m_dirtyValues =
                new System.Collections.Generic.Dictionary<SchemaAttribute.AttributeType, object>();

            /// <summary>
            /// Writing the cache as well means a later read returns the assigned value without
            /// asking the directory. The dirty map keeps only the last value assigned to each key.
            /// </summary>
            protected override void SetValue(
                SchemaAttribute.AttributeType key,
                object value)
            {
                m_cachedValues[key] = value;
                m_dirtyValues[key] = value;
            }

            /// <summary>
            /// Exposes the live dirty map rather than a copy, so Commit can clear it after a
            /// successful write.
            /// </summary>
            internal System.Collections.Generic.IDictionary<SchemaAttribute.AttributeType, object>
                DirtyValues
            {
                get
                {
                    return m_dirtyValues;
                }
            }
        }

        /// <summary>
        /// Determines whether this <see cref="DirectoryObject"/> object
        /// can be read or not.
        /// You can read this directory object when you can read any one of
        /// allowed attribute of this object.
        /// </summary>
        /// <param name="attributeType">
        /// Attribute type.
        /// </param>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <c>true</c> if you can read this object.
        /// </item>
        /// <item>
        /// <c>false</c> if you cannot read this object.
        /// </item>
        /// </list>
        /// </returns>
        public bool CanRead(
            params SchemaAttribute.AttributeType[] attributeType)
        {
            // Starts true, so an empty argument list, or one holding only the three attributes
            // skipped below, reports readable without reading anything. For the first other
            // attribute, ObjectClass is checked for the top class; if it is missing or lacks top,
            // the loop stops with the result still true. Otherwise each remaining attribute's
            // schema name must appear, ignoring case, in AllowedAttributes, which is read once. A
            // missing list, or any name that is absent from it, gives false.
            bool canRead = true;
            bool hasChecked = false;
            object[] allowedAttributes = null;

            foreach (SchemaAttribute.AttributeType attribute in attributeType)
            {
                // We don't have to do client-side security check for these two attributes
                // since they're usually us-readable.
                if (attribute == Zalmevik.DirectControl.Util.DirectoryServices.SchemaAttribute.AttributeType.ObjectClass ||
                    attribute == Zalmevik.DirectControl.Util.DirectoryServices.SchemaAttribute.AttributeType.AllowedAttributes ||
                    attribute == Zalmevik.DirectControl.Util.DirectoryServices.SchemaAttribute.AttributeType.AllowedAttributesEffective)
                {
                    // These three are the attributes that CanRead and CanWrite themselves load
                    // through Properties.
                    continue;
                }

                if (!hasChecked)
                {
                    SchemaClass topClass = SchemaClass.HardcodedSchemaClass.Get(
                        SchemaClass.ClassType.Top);
                    object[] objectClasses = (object[])
                        Properties[SchemaAttribute.AttributeType.ObjectClass];
                    // Array.Find returns null when no element matches. Elements that are not
                    // strings become null through 'as string' and never match.
                    if (!(objectClasses != null
                         && Array.Find<object>(objectClasses, delegate(object target)
                                                        {
                                                            string name = target as string;
                                                            return topClass.Name.Equals(
                                                                name,
                                                                StringComparison.InvariantCultureIgnoreCase);
                                                        }) != null
                        )
                       )
                    {
                        break;
                    }

                    hasChecked = true;
                }

                if (allowedAttributes == null)
                {
                    allowedAttributes = (object[])
                        Properties[SchemaAttribute.AttributeType.AllowedAttributes];
                }

                if (allowedAttributes == null)
                {
                    canRead = false;
                    break;
                }

                SchemaAttribute attr =
                    SchemaAttribute.HardcodedSchemaAttribute.Get(attribute);
                // Example: if AllowedAttributes holds "cn" and "description", an attribute whose
                // schema name is "CN" matches and the loop moves on. Any name that is not in the
                // list sets false and stops the loop.
                canRead = (Array.Find<object>(allowedAttributes, delegate(object target)
                                                        {
                                                            string name = target as string;
                                                            return attr.Name.Equals(
                                                                name,
                                                                StringComparison.InvariantCultureIgnoreCase);
                                                        }) != null);

                if (!canRead)
                    break;

            }

            return canRead;
        }

        /// <summary>
        /// Determines whether this <see cref="DirectoryObject"/> object
        /// can be writeen or not.
        /// You can write this directory object when you can write
        /// all of allowed attribute of this object.
        /// </summary>
        /// <param name="attributeType">
        /// Attribute type.
        /// </param>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <c>true</c> if you can write this object.
        /// </item>
        /// <item>
        /// <c>false</c> if you cannot write this object.
        /// </item>
        /// </list>
        /// </returns>
        public bool CanWrite(params SchemaAttribute.AttributeType[] attributeType)
        {
            // Uses the same top-class gate as CanRead: if ObjectClass is missing or lacks top, no
            // attribute is checked and the result is true. Otherwise every listed attribute's name
            // must appear in AllowedAttributesEffective. Unlike CanRead, no attribute is exempt.
            // An empty argument list gives true.
            bool canWrite = true;

            SchemaClass topClass = SchemaClass.HardcodedSchemaClass.Get(
                SchemaClass.ClassType.Top);
            object[] objectClasses = (object[])
                Properties[SchemaAttribute.AttributeType.ObjectClass];
            if (objectClasses != null
                && Array.Find<object>(objectClasses, delegate(object target)
                                                {
                                                    return topClass.Name.Equals(
                                                        target as string,
                                                        StringComparison.InvariantCultureIgnoreCase);
                                                }) != null)
            {
                foreach (SchemaAttribute.AttributeType attribute in attributeType)
                {
                    SchemaAttribute attr =
                        SchemaAttribute.HardcodedSchemaAttribute.Get(attribute);
                    object[] allowedAttributes = (object[])
                        Properties[SchemaAttribute.AttributeType.AllowedAttributesEffective];
                    canWrite = (allowedAttributes != null)
                               && Array.Find<object>(allowedAttributes, delegate(object target)
                                                {
                                                    return attr.Name.Equals(
                                                        target as string,
                                                        StringComparison.InvariantCultureIgnoreCase);
                                                }) != null;
                    if (!canWrite)
                        break;
                }
            }
            return canWrite;
        }

        /// <summary>
        /// Create a new child object.
        /// </summary>
        /// <param name="name">
        /// RDN of the new child object.
        /// </param>
        /// <param name="classType">
        /// Class type of the new child.
        /// </param>
        /// <returns>
        /// Directory object of created child.
        /// </returns>
        public DirectoryObject CreateChild(string name, SchemaClass.ClassType classType)
        {
            // Example: for a class whose RDN attribute is named cn, CreateChild("Sales", type)
            // asks Children.Add for "cn=Sales" with the class's schema name. Children.Add creates
            // the entry in memory only; it reaches the directory when CommitChanges runs on it,
            // which the child's Commit does once the child has dirty values.
            SchemaClass schemaClass = SchemaClass.HardcodedSchemaClass.Get(classType);
            SchemaAttribute rdnAttribute =
                SchemaAttribute.HardcodedSchemaAttribute.Get(schemaClass.RdnAttribute);

            string childName = string.Format(
                "{0}={1}",
                rdnAttribute.Name,
                name);

            DirectoryEntry childDE = InternalDirectoryEntry.Children.Add(
                childName,
                schemaClass.Name);
            
            DirectoryObject child = DirectoryObject.CreateInstance(m_ds, childDE);
            return child;
        }

        /// <summary>
        /// Commits changes to this <see cref="DirectoryObject"/> object on directory service.
        /// </summary>
        public void Commit()
        {
            // Does nothing unless Properties has been used and at least one value has been
            // assigned since the last successful commit.
            if ((m_properties != null) && (m_properties.DirtyValues.Count > 0))
            {
                // Reading ClassType here may query the directory for objectCategory. Its
                // RdnAttribute tells which dirty key is a rename rather than an ordinary write.
                SchemaClass schemaClass = SchemaClass.HardcodedSchemaClass.Get(this.ClassType);

                string rename = null;
                foreach (SchemaAttribute.AttributeType propertyType in
                    m_properties.DirtyValues.Keys)
                {
                    SchemaAttribute schemaAttribute =
                        SchemaAttribute.HardcodedSchemaAttribute.Get(propertyType);
                    object value = Properties[propertyType];
                    // A change to the RDN attribute is not written as a property. Instead it is
                    // collected as "attributeName=value" and applied by Rename after the other
                    // changes are committed. A null, non-string or empty value throws
                    // ArgumentException before CommitChanges is reached.
                    if (propertyType == schemaClass.RdnAttribute)
                    {
                        rename = value as string;
                        if (rename == null || rename.Length <= 0)
                        {
                            throw new ArgumentException();
                        }
                        rename = string.Format(
                            "{0}={1}",
                            schemaAttribute.Name,
                            rename);
                    }
                    else if (value is System.Array)
                    {
                        Array array = (Array)value;
                        // An array replaces the whole attribute: the old values are cleared first.
                        // Example: an empty array leaves the attribute with no values, while two
                        // strings leave exactly those two.
                        InternalDirectoryEntry.Properties[schemaAttribute.Name].Clear();
                        if (array.Length > 0) {
                            // ADAM_NOTE: Database does not allow no "empty" value here
                            InternalDirectoryEntry.Properties[schemaAttribute.Name].Value = array;
                        }
                    }
                    else
                    {
                        // Single values, null included, are assigned through Value, which replaces
                        // whatever values the attribute held.
                        InternalDirectoryEntry.Properties[schemaAttribute.Name].Value =
                            value;
                    }
                }
                try
                {
                    // The order matters: property writes are committed before the rename. The
                    // dirty map is cleared only after both steps succeed, so after any exception
                    // the same changes are sent again on the next Commit.
                    DirectoryEntryEx.CommitChanges(InternalDirectoryEntry);
                    if (rename != null)
                    {
                        InternalDirectoryEntry.Rename(rename);
                    }
                    m_properties.DirtyValues.Clear();
                }
                catch (COMException e)
                {
                    bool handled = HandleCOMException(e, m_path);
                    if (!handled)
                        throw;
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Deletes this <see cref="DirectoryObject"/> object.
        /// </summary>
        public void Delete()
        {
            // Removes the entry from the directory, then disposes this object and the entry it had
            // bound. The object is not meant to be used afterwards.
            DirectoryEntryEx.Remove(InternalDirectoryEntry);
            Dispose();
        }

        /// <summary>
        /// Deletes this <see cref="DirectoryObject"/> object and all child objects.
        /// </summary>
        public void DeleteTree()
        {
            // Disposes this object afterwards, as Delete does.
            DirectoryEntryEx.DeleteTree(InternalDirectoryEntry);
            Dispose();
        }

        /// <summary>
        /// Find directory entries by using specified options.
        /// </summary>
        /// <param name="scope">
        /// Search scope.
        /// </param>
        /// <param name="filter">
        /// Filter options.
        /// </param>
        /// <param name="propertiesToLoad">
        /// Attribute types to load.
        /// </param>
        /// <returns>
        /// Found directory entries.
        /// </returns>
        public System.Collections.Generic.ICollection<DirectoryObject> Find(
            SearchScope scope,
            SearchFilter filter,
            params SchemaAttribute.AttributeType[] propertiesToLoad)
        {
            SearchResultCollection results;
            using (DirectorySearcher searcher = new DirectorySearcher(InternalDirectoryEntry))
            {
                // The enum cast keeps the numeric value, so each SearchScope member must share its
                // value with the matching System.DirectoryServices.SearchScope member.
                searcher.SearchScope = (DSSearchScope)scope;
                searcher.Filter = filter.ToString();
                // Attribute types are translated to their schema names. When none are given,
                // PropertiesToLoad stays empty.
                foreach (SchemaAttribute.AttributeType type in propertiesToLoad)
                {
                    string name = SchemaAttribute.HardcodedSchemaAttribute.Get(type).Name;
                    searcher.PropertiesToLoad.Add(name);
                }

                // COM errors here are not passed through HandleCOMException; they propagate
                // unchanged.
                results = searcher.FindAll();
            }

            // The results are handed to FoundDirectoryObjects together with this object's service.
            // The searcher has already been disposed by the using block at this point.
            return new FoundDirectoryObjects(this.DirectoryService, results);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/>
        /// is equal to the current <see cref="DirectoryObject"/> object.
        /// </summary>
        /// <param name="obj">
        /// The <see cref="System.Object"/> to compare with the current
        /// <see cref="DirectoryObject"/> object.</param>
        /// <returns>
        /// <list type="bullet">
        /// <item>
        /// <c>true</c> if the specified object is equal to
        /// the current <see cref="DirectoryObject"/> object.
        /// </item>
        /// <item>
        /// <c>false</c> if the specified object is not equal to
        /// the current <see cref="DirectoryObject"/> object.
        /// </item>
        /// </list>
        /// </returns>
        public override bool Equals(object obj)
        {
            // Compares the creation paths exactly and case-sensitively, so two objects bound to
            // the same entry through differently written paths are not equal.
            bool retval = false;
            DirectoryObject o = obj as DirectoryObject;
            if (o != null)
            {
                if (o.m_path == this.m_path)
                {
                    retval = true;
                }
            }
            return retval;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="DirectoryObject"/> object.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes the same path that Equals compares, using 0 for a null path, so equal objects
            // always have equal hashes.
            return (m_path == null) ? 0 : m_path.GetHashCode();
        }

    }
}

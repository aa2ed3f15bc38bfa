/*
 * Describes one directory schema class through abstract read-only properties, backed by a private
 * nested implementation that reads every value from a wrapped classSchema DirectoryObject.
 * GetClassSchema wraps the given object in that implementation. The attribute and auxiliary-class
 * lists are built the same way. Names are first read from the class's own schema attributes. The
 * walk then follows subClassOf upward through classSchema objects found one level under the same
 * parent container, collecting names into a duplicate-free list. Those names are then resolved to
 * AttributeType or ClassType through the DirectoryService. Mandatory and optional lists also merge
 * in the lists of each auxiliary class, and every getter of the implementation checks disposal
 * first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.DirectoryServices;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// The base GetObjectData writes nothing. The nested implementation re-implements ISerializable
    /// so that the wrapped schema object is what gets stored.
    /// </summary>
    [Serializable]
    public abstract class ClassSchema : ISerializable
    {
        /// <summary>
        /// Get the attribute that contain the RDN value for an class instance.
        /// </summary>
        public abstract AttributeType RdnAttribute { get; }

        /// <summary>
        /// Get all mandatory attributes of instance of this class.
        /// </summary>
        public abstract ICollection<AttributeType> MandatoryAttributes { get; }

        /// <summary>
        /// Get all optional attributes of instance of this class.
        /// </summary>
        public abstract ICollection<AttributeType> OptionalAttributes { get; }

        /// <summary>
        /// Get all auxiliary classes of this class.
        /// </summary>
        public abstract ICollection<ClassType> AuxiliaryClasses { get; }

        /// <summary>
        /// Get the class that this schema object defines.
        /// </summary>
        public abstract ClassType ClassSchemaType { get; }

        /// <summary>
        /// Get a guid value uniquely identifies this schema class or attribute.
        /// </summary>
        public abstract Guid SchemaIdGuid { get; }

        /// <summary>
        /// Get a security descriptor string that specifies the default DACL and SACL applied to the schema class object.
        /// </summary>
        public abstract string DefaultSecurityDescriptorString { get; }

        /// <summary>
        /// Get schema class object.
        /// </summary>
        /// <param name="schemaObject">Directory object for schema class</param>
        /// <returns>ClassSchema object</returns>
        protected internal static ClassSchema GetClassSchema(DirectoryObject schemaObject)
        {
            // The returned object keeps the caller's DirectoryObject reference and disposes it
            // when the returned object is disposed.
            return ClassSchemaImpl.GetClassSchema(schemaObject);
        }

        #region Get Attributes

        /// <summary>
        /// Get name of attribute or object class.
        /// </summary>
        public virtual string Name { get { return ClassSchemaType.Name; } }

        #endregion

        #region Serialization support

        /// <summary>
        /// <see cref="Runtime.Serialization.ISerializable" />
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
        #endregion

        #region Instantiation

        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        protected ClassSchema()
        {
        }

        #endregion

        #region Inner Class

        /// <summary>
        /// Name is overridden here to read lDAPDisplayName directly. ClassSchemaType calls Name,
        /// and the base Name calls ClassSchemaType, so without this override the two would call
        /// each other endlessly.
        /// </summary>
        [Serializable]
        private class ClassSchemaImpl : ClassSchema, IDisposable, ISerializable
        {
            /// <summary>
            /// Wrapped classSchema object. Every property read goes through its Properties and its
            /// DirectoryService, and Dispose disposes it.
            /// </summary>
            private DirectoryObject m_schemaObject;

            /// <summary>
            /// Set by Dispose, from either the explicit or the finalizer path. Once set,
            /// CheckDisposed makes every getter throw ObjectDisposedException.
            /// </summary>
            private bool m_hasDisposed;

            /// <summary>
            /// Hides the base factory with the concrete type. A null schemaObject is accepted here;
            /// the failure only appears at the first property read.
            /// </summary>
            internal static new ClassSchemaImpl GetClassSchema(DirectoryObject schemaObject)
            {
                ClassSchemaImpl instance = new ClassSchemaImpl();
                instance.m_schemaObject = schemaObject;
                return instance;
            }

            internal ClassSchemaImpl()
            {
            }

            /// <summary>
            /// Accepts either an array or a single string. Array elements that are ClassType
            /// contribute Name, AttributeType elements contribute AttributeName, and string
            /// elements contribute themselves; anything else yields null and is skipped. Duplicates
            /// are rejected with a linear Contains, so first-seen order is kept: for example
            /// {"cn","cn","sn"} adds "cn" then "sn". A null value, or a value of another type, adds
            /// nothing.
            /// </summary>
            private static void AddToList(object val, List<string> list)
            {
                Array arr = val as Array;
                string str = val as string;
                if (arr != null)
                {
                    foreach (object obj in arr)
                    {
                        ClassType ct = obj as ClassType;
                        AttributeType at = obj as AttributeType;
                        string name = ct != null ? ct.Name : (at != null ? at.AttributeName : obj as string);
                        if (name != null && !list.Contains(name))
                            list.Add(name);
                    }
                }
                else if (str != null)
                {
                    if (!list.Contains(str))
                        list.Add(str);
                }
            }

            /// <summary>
            /// objectClass is the name the current object was reached by, and is null for the
            /// starting class. After collecting names from attrs, the method reads subClassOf. It
            /// recurses into the matching parent class unless that name is empty or equal to
            /// objectClass. For example, start at A with subClassOf "B": B is found and processed
            /// with objectClass "B". If B's subClassOf is also "B", the walk stops there.
            /// </summary>
            private static void CollectAttribute(DirectoryObject obj, string objectClass, List<string> list, params AttributeType[] attrs)
            {
                foreach (AttributeType attribute in attrs)
                {
                    // The raw value is converted to the attribute's declared ValueType first, so
                    // that AddToList receives an Array or a string.
                    AddToList(Convert.ChangeType(obj.Properties[attribute], attribute.ValueType), list);
                }
                string parentClassName = (string)obj.Properties[AttributeType.SubClassOf];
                if (!string.IsNullOrEmpty(parentClassName) && !string.Equals(parentClassName, objectClass))
                {
                    // go through parent class recursively
                    SearchFilter parentFilter = SearchFilter.And(
                        SearchFilter.EqualityMatch(AttributeType.ObjectCategory, "classSchema"),
                        SearchFilter.EqualityMatch(AttributeType.LdapDisplayName, parentClassName));

                    // The parent lookup loads the collected attributes plus SubClassOf, so each
                    // found parent already carries what the next recursion level reads.
                    List<AttributeType> loadAttrs = new List<AttributeType>(attrs);
                    loadAttrs.Add(AttributeType.SubClassOf);
                    // The parent is looked up among siblings of the current object, by display
                    // name. Every match is walked, and the result collection is disposed only
                    // after all recursion beneath it returns.
                    using (IDirectoryObjectCollection parents = obj.Parent.Find(SearchScope.OneLevel, parentFilter, loadAttrs.ToArray()))
                    {
                        foreach (DirectoryObject parent in parents)
                        {
                            CollectAttribute(parent, parentClassName, list, attrs);
                        }
                    }
                }
            }

            #region Get Attributes

            /// <summary>
            /// Display name of the class, used by ClassSchemaType to resolve the ClassType.
            /// </summary>
            public override string Name { get { CheckDisposed(); return (string)m_schemaObject.Properties[AttributeType.LdapDisplayName]; } }

            public override AttributeType RdnAttribute
            {
                get
                {
                    CheckDisposed();
                    // rdnAttId is read as a display name and resolved through the service. An
                    // unresolvable name throws NotImplementedException rather than returning null.
                    string attrName = (string)m_schemaObject.Properties[AttributeType.RdnAttId];
                    AttributeType attrType = m_schemaObject.DirectoryService.GetAttributeType(attrName);
                    if (attrType == null)
                    {
                        throw new NotImplementedException(Properties.Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
                    }
                    return attrType;
                }
            }

            public override ICollection<AttributeType> MandatoryAttributes
            {
                get
                {
                    CheckDisposed();

                    // The list is built fresh on every call, including directory searches up the
                    // superclass chain, so repeated reads repeat that work.
                    List<AttributeType> attrs = new List<AttributeType>();
                    List<string> names = new List<string>();
                    // A null objectClass means the starting class's own subClassOf is always
                    // followed unless it is empty. Names come from systemMustContain and
                    // mustContain along the whole chain.
                    CollectAttribute(m_schemaObject, null, names, AttributeType.SystemMustContain, AttributeType.MustContain);
                    foreach (string name in names)
                    {
                        // Names the service cannot resolve are dropped silently.
                        AttributeType attr = m_schemaObject.DirectoryService.GetAttributeType(name);
                        if (attr != null)
                            attrs.Add(attr);
                    }

                    // Auxiliary-class results are appended without a duplicate check, so the same
                    // attribute can appear more than once.
                    foreach (ClassType objClass in AuxiliaryClasses)
                    {
                        ClassSchema auxSchema = m_schemaObject.DirectoryService.Schema.Classes[objClass];
                        attrs.AddRange(auxSchema.MandatoryAttributes);
                    }
                    // Directory object must allow modify the RDN attribute.
                    if (!attrs.Contains(RdnAttribute))
                        attrs.Add(RdnAttribute);
                    // A read-only wrapper, so callers cannot add to or remove from the computed
                    // list.
                    return attrs.AsReadOnly();
                }
            }

            public override ICollection<AttributeType> OptionalAttributes
            {
                get
                {
                    CheckDisposed();

                    List<AttributeType> attrs = new List<AttributeType>();
                    List<string> names = new List<string>();
                    // Same superclass walk, over systemMayContain and mayContain.
                    CollectAttribute(m_schemaObject, null, names, AttributeType.SystemMayContain, AttributeType.MayContain);
                    foreach (string name in names)
                    {
                        AttributeType attr = m_schemaObject.DirectoryService.GetAttributeType(name);
                        if (attr != null)
                            attrs.Add(attr);
                    }

                    // Collect the optional attributes from auxiliary classes.
                    foreach (ClassType objClass in AuxiliaryClasses)
                    {
                        ClassSchema auxSchema = m_schemaObject.DirectoryService.Schema.Classes[objClass];
                        // Appended without a duplicate check. The RDN attribute is not added to
                        // this list.
                        attrs.AddRange(auxSchema.OptionalAttributes);
                    }
                    return attrs.AsReadOnly();
                }
            }

            public override ICollection<ClassType> AuxiliaryClasses
            {
                get
                {
                    CheckDisposed();

                    List<ClassType> objClasses = new List<ClassType>();

                    List<string> names = new List<string>();
                    // Auxiliary classes declared anywhere up the superclass chain are included.
                    // Names that GetClassType cannot resolve are skipped.
                    CollectAttribute(m_schemaObject, null, names, AttributeType.SystemAuxiliaryClass, AttributeType.AuxiliaryClass);

                    foreach (string name in names)
                    {
                        ClassType cls = m_schemaObject.DirectoryService.GetClassType(name);
                        if (cls != null)
                        {
                            objClasses.Add(cls);
                        }
                    }
                    return objClasses.AsReadOnly();
                }
            }

            public override ClassType ClassSchemaType
            {
                get
                {
                    CheckDisposed();
                    // Resolved by lDAPDisplayName. An unknown class throws
                    // NotImplementedException.
                    ClassType cls = m_schemaObject.DirectoryService.GetClassType(Name);
                    if (cls == null)
                    {
                        throw new NotImplementedException(Properties.Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
                    }
                    return cls;
                }
            }

            /// <summary>
            /// The cast requires schemaIDGUID to come back as a boxed Guid.
            /// </summary>
            public override Guid SchemaIdGuid { get { CheckDisposed(); return (Guid)m_schemaObject.Properties[AttributeType.SchemaIDGuid]; } }

            public override string DefaultSecurityDescriptorString { get { CheckDisposed(); return (string)m_schemaObject.Properties[AttributeType.DefaultSecurityDescriptor]; } }

            #endregion

            #region Serialization Support

            /// <summary>
            /// Restores only the wrapped object. m_hasDisposed starts false again.
            /// </summary>
            protected ClassSchemaImpl(SerializationInfo info, StreamingContext context)
            {
                if (info == null)
                    throw new ArgumentNullException("info");
                m_schemaObject = (DirectoryObject)info.GetValue("ClassSchemaImpl::m_schemaObject", typeof(DirectoryObject));
            }

            void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
            {
                if (info == null)
                    throw new ArgumentNullException("info");
                // The key must match the one read back by the deserialization constructor.
                info.AddValue("ClassSchemaImpl::m_schemaObject", m_schemaObject, typeof(DirectoryObject));
            }

            #endregion

            #region Disposal

            /// <summary>
            /// The lock keeps concurrent Dispose calls from racing. The wrapped object is disposed
            /// only on the explicit path, not from the finalizer, but the flag is set either way.
            /// </summary>
            protected virtual void Dispose(bool isDisposing)
            {
                lock (this)
                {
                    if (!m_hasDisposed)
                    {
                        if (isDisposing)
                        {
                            m_schemaObject.Dispose();
                        }
                    }
                    m_hasDisposed = true;
                }
            }

            ~ClassSchemaImpl()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Called first by every overridden getter.
            /// </summary>
            protected void CheckDisposed()
            {
                if (m_hasDisposed)
                {
                    throw new ObjectDisposedException(this.ToString());
                }
            }
            #endregion
        }
        #endregion
    }
}

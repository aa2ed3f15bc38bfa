namespace Zalmevik.Garratia.DirectoryServices
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// <para>Attribute schema</para>
    /// <para>This class is marked as serializable. If the object is serialized using the context with the Remoting
    /// Process Attribute, GetObjectData to the class to deserialize DirectoryObject
    /// Function and deserialize sentence containing the constructor. This object is DirectoryObject only if serialized
    /// It has been serialized sometime in scope. The other menbers are not serialized and deserialized and properties are initialized with null.
    /// </para>
    /// </summary>
    [Serializable]
	public abstract class AttributeSchema : ISerializable
	{
		/// <summary>
		/// <para>Get AttributeSchema</para>
		/// </summary>
		/// <param name="schemaObject">Schema object</param>
		/// <returns>AttributeSchema</returns>
		protected internal static AttributeSchema GetAttributeSchema(DirectoryObject schemaObject)
		{
			// Creation goes through the private implementation, so callers only ever hold the
			// abstract type.
			return(AttributeSchemaImpl.GetAttributeSchema(schemaObject));
		}

		/// <summary>
		/// <para>Get schema attribute type</para>
		/// </summary>
		public abstract AttributeType SchemaAttributeType{get;}

		/// <summary>
		/// <para>Get AttributeName</para>
		/// </summary>
		public virtual String Name
		{
			get
			{
				// This base getter reads the name from SchemaAttributeType. The implementation
				// overrides Name to read the schema object directly, so its SchemaAttributeType
				// lookup does not come back here.
				return(this.SchemaAttributeType.AttributeName);
			}
		}

		/// <summary>
		/// <para>Determine if one attribute</para>
		/// </summary>
		public abstract bool IsSingleValued{get;}

		/// <summary>
		/// <para>Get value type</para>
		/// </summary>
		public abstract System.Type ValueType{get;}

		/// <summary>
		/// <para>Verify value</para>
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>Value is valid or not</returns>
		public abstract bool IsValid(object value);

		/// <summary>
		/// <para>Computed Properties</para>
		/// </summary>
		public abstract bool IsComputedValue{get;}

		/// <summary>
		/// <para>The patterns must be uniquely identified</para>
		/// </summary>
		public abstract Guid SchemaIdGuid{get;}

		/// <summary>
		/// <para>Get SerializationInfo by sterilization. Nothing is stored at this level.</para>
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}

		#region Private Member

		/// <summary>
		/// <para>Attribute schema</para>
		/// </summary>
		[Serializable]
		private class AttributeSchemaImpl : AttributeSchema, IDisposable, ISerializable
		{
			#region Implementation of AttributeType

			/// <summary>
			/// <para>Get AttributeSchema</para>
			/// </summary>
			/// <param name="schemaObject">Schema object</param>
			/// <returns>AttributeSchema</returns>
			internal static AttributeSchemaImpl GetAttributeSchema(DirectoryObject schemaObject)
			{
				// The parameterless constructor leaves m_schemaObject null, so it is assigned here
				// before the instance is handed out.
				AttributeSchemaImpl attributeSchema = new AttributeSchemaImpl();
				attributeSchema.m_schemaObject = schemaObject;

				return(attributeSchema);
			}

			/// <summary>
			/// <para>Constructor</para>
			/// </summary>
			internal AttributeSchemaImpl()
			{
			}

			/// <summary>
			/// <para>Get schema attribute type</para>
			/// </summary>
			public override AttributeType SchemaAttributeType
			{
				get
				{
					CheckDisposed();
					// The attribute type is found by the display name read from the schema object.
					// After disposal, the Name getter throws before the directory service is
					// queried.
					AttributeType attrType = this.m_schemaObject.DirectoryService.GetAttributeType(this.Name);
					if (null == attrType)
					{
						// A name the directory service does not know surfaces as
						// NotImplementedException rather than as a null result.
						throw new NotImplementedException(Zalmevik.Garratia.Properties.Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
					}

					return(attrType);
				}
			}

			/// <summary>
			/// <para>Get Name</para>
			/// </summary>
			public override String Name
			{
				get
				{
					CheckDisposed();
					// Property values are unboxed directly. An absent value gives null for the
					// string, but the Guid and bool getters below throw NullReferenceException on
					// a null value.
					return((String)m_schemaObject.Properties[AttributeType.LdapDisplayName]);
				}
			}

			/// <summary>
			/// <para>The patterns must be uniquely identified</para>
			/// </summary>
			public override Guid SchemaIdGuid
			{
				get
				{
					CheckDisposed();
					return((Guid)m_schemaObject.Properties[AttributeType.SchemaIDGuid]);
				}
			}

			/// <summary>
			/// <para>Determine if one attribute</para>
			/// </summary>
			public override bool IsSingleValued
			{
				get
				{
					CheckDisposed();
					return((bool)m_schemaObject.Properties[AttributeType.IsSingleValued]);
				}
			}

			/// <summary>
			/// <para>Get value type</para>
			/// </summary>
			public override System.Type ValueType
			{
				get
				{
					// There is no CheckDisposed here because SchemaAttributeType performs it.
					return(this.SchemaAttributeType.ValueType);
				}
			}

			/// <summary>
			/// <para>Verify value</para>
			/// </summary>
			/// <param name="value">Value</param>
			/// <returns>Value is valid or not</returns>
			public override bool IsValid(object value)
			{
				CheckDisposed();
				bool isValid = true;

				AttributeType attrType = this.m_schemaObject.DirectoryService.GetAttributeType(this.Name);
				if (null != attrType)
				{
					isValid = attrType.IsValid(value);
					return(isValid);
				}

				// As in SchemaAttributeType, an attribute name unknown to the directory service
				// throws NotImplementedException.
				throw new NotImplementedException(Zalmevik.Garratia.Properties.Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
			}

			/// <summary>
			/// When entry is retrieved, the value of this attribute is computed.
			/// </summary>
			public override bool IsComputedValue
			{
				get
				{
					CheckDisposed();
					// Bit 4 of the system flags marks a computed attribute. For example, flags 20
					// (0x14) give 20 & 4 = 4, which is true, while flags 16 (0x10) give 0, which
					// is false.
					return((((int)m_schemaObject.Properties[AttributeType.SystemFlags]) & 4) == 4);
				}
			}
		#endregion

			#region Serialization

			#region Constructor
			/// <summary>
			/// <para>Constructor for serialization. Deserialize sentence containing the constructor should call.</para>
			/// </summary>
			/// <param name="info">SerializationInfo</param>
			/// <param name="context">StreamingContext</param>
			protected AttributeSchemaImpl(SerializationInfo info, StreamingContext context)
			{
				if (null == info)
				{
					throw new ArgumentNullException("info");
				}

				// Restore DirectoryObject
				this.m_schemaObject = (DirectoryObject)info.GetValue("AttributeSchemaImpl::m_schemaObject", typeof(DirectoryObject));
			}
			#endregion
			#region Serialize

			/// <summary>
			/// <para>Get SerializationInfo by sterilization.</para>
			/// </summary>
			/// <param name="info">SerializationInfo</param>
			/// <param name="context">StreamingContext</param>
			void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
			{
				if (null == info)
				{
					throw new ArgumentNullException("info");
				}

				// Serialize DirectoryObject
				info.AddValue("AttributeSchemaImpl::m_schemaObject", this.m_schemaObject, typeof(DirectoryObject));
			}
			#endregion

			#endregion

			#region Destructor
			/// <summary>
			/// <para>Dispose</para>
			/// </summary>
			/// <param name="isDisposing"></param>
			protected virtual void Dispose(bool isDisposing)
			{
				// The lock serialises concurrent Dispose calls, so the schema object is disposed
				// at most once.
				lock(this)
				{
					if (this.m_hasDisposed == false)
					{
						// On the finalizer path isDisposing is false, and the schema object is not
						// touched because it may already have been finalized.
						if (isDisposing)
						{
							//Dispose for managed resource

							m_schemaObject.Dispose();
						}
					}

					// The flag is set on both paths, so every later accessor throws
					// ObjectDisposedException.
					this.m_hasDisposed = true;
				}
			}

			/// <summary>
			/// <para>Destructor</para>
			/// </summary>
			~AttributeSchemaImpl()
			{
				this.Dispose(false);
			}

			/// <summary>
			/// <para>IDisposable.Dispose</para>
			/// </summary>
			public void Dispose()
			{
				this.Dispose(true);
				// Once disposal has run, the finalizer has nothing left to do and is skipped.
				GC.SuppressFinalize(this);
			}
			#endregion

			#region Debug

			/// <summary>
			/// <para>If the object has been disposed, then CheckDisposed function throw exception.</para>
			/// </summary>
			protected void CheckDisposed()
			{
				if(this.m_hasDisposed == true)
				{
					throw new ObjectDisposedException(this.ToString());
				}
			}
			#endregion

			#region Member
			
			private DirectoryObject m_schemaObject;

			/// <summary>
			/// <para>Determine if the object has been disposed</para>
			/// </summary>
			private bool m_hasDisposed;
			#endregion
		}
		#endregion
	}
}

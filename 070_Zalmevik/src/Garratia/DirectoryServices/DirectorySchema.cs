/*
 * Holds a directory schema as two lookup tables, one from class types to class schemas and one
 * from attribute types to attribute schemas, and exposes both through read-only properties.
 * Instances come from the factory method or from deserialization, because the parameterless
 * constructor is protected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
namespace Zalmevik.Garratia.DirectoryServices {
	[Serializable]
	public class DirectorySchema : ISerializable
	{
		private IDictionary<ClassType, ClassSchema> m_classes;
		private IDictionary<AttributeType, AttributeSchema> m_attributes;
		
		protected DirectorySchema()
		{
		}
		
		/// <summary>
		/// Keeps the given dictionaries by reference without checking them for null, so later
		/// changes to them show through Classes and Attributes.
		/// </summary>
		protected internal static DirectorySchema CreateInstance(IDictionary<ClassType, ClassSchema> classes, IDictionary<AttributeType, AttributeSchema> attributes)
		{
			DirectorySchema instance = new DirectorySchema();
			instance.m_classes = classes;
			instance.m_attributes = attributes;
			return instance;
		}

		#region Serialization Framework
		protected DirectorySchema(
			SerializationInfo info,
			StreamingContext context
		) {
			if(info == null) {
				throw new ArgumentNullException("info");
			}

			// The keys read here must match the keys GetObjectData writes, or deserialization
			// fails.
			m_classes = (IDictionary<ClassType, ClassSchema>)info.GetValue(
				"Schema::m_classes",
				typeof(IDictionary<ClassType, ClassSchema>)
			);
			m_attributes = (IDictionary<AttributeType, AttributeSchema>)info.GetValue(
				"Schema::m_attributes",
				typeof(IDictionary<AttributeType, AttributeSchema>)
			);
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public virtual void GetObjectData(
			SerializationInfo	info,
			StreamingContext	context
		) {
			if(info == null) {
				throw new ArgumentNullException("info");
			}

			// Each dictionary is written with its runtime type, so both fields must be non-null
			// before serializing.
			info.AddValue("Schema::m_classes", m_classes, m_classes.GetType());
			info.AddValue("Schema::m_attributes", m_attributes, m_attributes.GetType());
		}
		#endregion

		public virtual IDictionary<ClassType, ClassSchema> Classes
		{
			get
			{
				return m_classes;
			}
		}
		
		public virtual IDictionary<AttributeType, AttributeSchema> Attributes
		{
			get
			{
				return m_attributes;
			}
		}
	}
}

/*
 * Provides a DataEntity whose property keys are matched without regard to case, because every
 * constructor, including the deserialization one, replaces the base dictionary with a
 * ConcurrentDictionary using StringComparer.InvariantCultureIgnoreCase. Copying, cloning and
 * serialization defer to the base class, and the result is wrapped again so the copy keeps the
 * same key rule.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;

namespace Zalmevik.Dravonex.Data
{
    [Serializable]
    public class AttributeEntity : DataEntity, ICloneable, ISerializable
    {
        public AttributeEntity()
            : base()
        {
            m_properties = new ConcurrentDictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
        }


        public AttributeEntity(IDictionary<string, object> props)
            : base()
        {
            if (props == null)
            {
                m_properties = new ConcurrentDictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            }
            else
            {
                // If the input has two keys that differ only by case, the ConcurrentDictionary
                // constructor throws ArgumentException.
                m_properties = new ConcurrentDictionary<string, object>(props, StringComparer.InvariantCultureIgnoreCase);
            }
        }

        public AttributeEntity(DataEntity entity)
            : base()
        {
            if (entity == null)
            {
                m_properties = new ConcurrentDictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            }
            else
            {
                // Only the entries are copied, so the objects the values refer to are shared with
                // the source entity.
                m_properties = new ConcurrentDictionary<string, object>(entity.Properties, StringComparer.InvariantCultureIgnoreCase);
            }
        }

        public override string ToString()
        {
            return string.Format("(AttributeDictionary: {0} properties)", this.PropertyCount);
        }

        /// <summary>
        /// Makes a deep copy of the DataEntity.
        /// </summary>
        /// <returns>The deep copy.</returns>
        public override DataEntity DeepCopy()
        {
            // The base copy is wrapped so the result is an AttributeEntity with case-insensitive
            // keys rather than a plain DataEntity.
            return new AttributeEntity(base.DeepCopy());
        }

        public override object Clone()
        {
            return new AttributeEntity(this);
        }

        #region Serialization
        protected AttributeEntity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Rebuilds the dictionary that the base constructor restored, so lookups ignore case
            // after deserialization too.
            m_properties = new ConcurrentDictionary<string, object>(m_properties, StringComparer.InvariantCultureIgnoreCase);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion
    }
}

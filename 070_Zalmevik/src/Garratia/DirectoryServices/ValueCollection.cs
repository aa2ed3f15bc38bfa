using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>Base class that represents zero or more <see cref="Attribute">Attribute</see> values. Derived classes must override <see cref="Clear"/>, <see cref="Remove"/>, <see cref="Value">Value</see>, <see cref="ToAttributeType">ToAttributeType</see>, <see cref="ToAttributeTypeArray">ToAttributeTypeArray</see>, <see cref="ToByteArray">ToByteArray</see>, <see cref="ToClassType">ToClassType</see>, <see cref="ToClassTypeArray">ToClassTypeArray</see>, <see cref="ToDistinguishedName">ToDistinguishedName</see>, <see cref="ToDistinguishedNameArray">ToDistinguishedNameArray</see>, <see cref="ToGroupType">ToGroupType</see>, <see cref="ToGuid">ToGuid</see>, <see cref="ToSid">ToSid</see>, <see cref="ToSidArray">ToSidArray</see>, <see cref="ToSecurityIdentifier">ToSecurityIdentifier</see>, <see cref="ToSecurityIdentifierArray">ToSecurityIdentifierArray</see>, <see cref="ToStringArray">ToStringArray</see>, <see cref="ToUserAccountControl">ToUserAccountControl</see>.</summary>
    /// <example>
    /// <para/>
    /// <code lang="cs">
    /// using System;
    /// using Zalmevik.Garratia.DirectoryServices;
    /// <para/>
    /// ValueCollection uac;
    /// using (Attribute attr = user.GetAttribute(DirectoryObject.useraccountcontrol)) {
    ///     if (attr != null) {
    ///         uac = attr.Value;
    ///     } else {
    ///         Console.WriteLine("No UAC attribute value");
    ///     }
    /// }
    /// </code>
    /// </example>
    public abstract class ValueCollection : ICollection<object>, IConvertible
    {
        /// <summary>Gets or sets the value. Derived classes must provide get and set logic. Setter is deprecated, use <see cref="Set"/> method or implicit cast instead.</summary>
        [Obsolete("Use implicit cast or Set() method instead.", false)]
        public abstract object Value
        {
            get;
            set;
        }

        /// <summary>Sets the value.</summary>
        /// <param name="value">the new <see cref="Value"/></param>
        public abstract void Set(object value);

        /// <summary>Gets an enumerator over the raw values.</summary>
        /// <returns>Returns an enumerator over the raw values.</returns>
        public abstract IEnumerator<object> GetEnumerator();

        /// <summary>Gets underlying type code.</summary>
        /// <returns><see cref="TypeCode"/> representing the type of the underlying <see cref="Value">Value</see>.</returns>
        public abstract TypeCode GetTypeCode();

        /// <summary>Converts <see cref="Value"/> to a boolean value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a boolean value.</returns>
        public abstract bool ToBoolean(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a byte value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a byte value.</returns>
        public abstract byte ToByte(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a char value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a char value.</returns>
        public abstract char ToChar(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a date and time value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a date and time value.</returns>
        public abstract DateTime ToDateTime(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a decimal value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a decimal value.</returns>
        public abstract decimal ToDecimal(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a double value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a double value.</returns>
        public abstract double ToDouble(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to an Int16 value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as an Int16 value.</returns>
        public abstract Int16 ToInt16(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to an Int32 value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as an Int32 value.</returns>
        public abstract Int32 ToInt32(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to an Int64 value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as an Int64 value.</returns>
        public abstract Int64 ToInt64(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a signed byte value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a signed byte value.</returns>
        public abstract sbyte ToSByte(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a single precision number (float).</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a float value.</returns>
        public abstract float ToSingle(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a string value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a string value.</returns>
        public abstract string ToString(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to an unsigned Int16 value</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as an unsigned Int16 value.</returns>
        public abstract UInt16 ToUInt16(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to an unsigned Int32 value</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as an unsigned Int32 value.</returns>
        public abstract UInt32 ToUInt32(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to an unsigned Int64 value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as an unsigned Int64 value.</returns>
        public abstract UInt64 ToUInt64(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a string array value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="string">string</see> array value.</returns>
        protected abstract string[] ToStringArray(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a byte array value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="byte">byte</see> array value.</returns>
        protected abstract byte[] ToByteArray(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to an <see cref="AttributeType"/> value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="AttributeType"/> value.</returns>
        protected abstract AttributeType ToAttributeType(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to an <see cref="AttributeType"/> array value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as an <see cref="AttributeType">AttributeType</see> array value.</returns>
        protected abstract AttributeType[] ToAttributeTypeArray(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a <see cref="ClassType"/> value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="ClassType"/> value.</returns>
        protected abstract ClassType ToClassType(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a <see cref="ClassType"/> array value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="ClassType">ClassType</see> array value.</returns>
        protected abstract ClassType[] ToClassTypeArray(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a <see cref="DistinguishedName"/> value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="DistinguishedName"/> value.</returns>
        protected abstract DistinguishedName ToDistinguishedName(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a <see cref="DistinguishedName"/> array value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="DistinguishedName">DistinguishedName</see> array value.</returns>
        protected abstract DistinguishedName[] ToDistinguishedNameArray(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a <see cref="Guid"/> value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="Guid"/> value.</returns>
        protected abstract Guid ToGuid(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a <see cref="Sid"/> value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="Sid"/> value.</returns>
        protected abstract Sid ToSid(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a <see cref="Sid"/> array value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="Sid">Sid</see> array value.</returns>
        protected abstract Sid[] ToSidArray(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a <see cref="SecurityIdentifier"/> value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="SecurityIdentifier"/> value.</returns>
        protected abstract SecurityIdentifier ToSecurityIdentifier(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a <see cref="SecurityIdentifier"/> array value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="SecurityIdentifier">SecurityIdentifier</see> array value.</returns>
        protected abstract SecurityIdentifier[] ToSecurityIdentifierArray(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a <see cref="GroupType"/> value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="GroupType"/> value.</returns>
        protected abstract GroupType ToGroupType(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a <see cref="UserAccountControl"/> value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="UserAccountControl"/> value.</returns>
        protected abstract UserAccountControl ToUserAccountControl(IFormatProvider provider);

        /// <summary>Converts <see cref="Value"/> to a <see cref="byte">byte</see> array array value.</summary>
        /// <param name="provider">not used, can be null</param>
        /// <returns><see cref="Value"/> as a <see cref="byte">byte</see> array of arrays value.</returns>
        protected abstract byte[][] ToByteArrayArray(IFormatProvider provider);

        /// <summary>Converts raw value to .NET type. Deprecated, use implicit casts instead.</summary>
        /// <typeparam name="T">Underlying type</typeparam>
        /// <returns>Raw value as value of T.</returns>
        [Obsolete("Use implicit cast instead.", false)]
        public virtual T CastTo<T>()
        {
            // If no raw value is of type T, including when the collection is empty, the result is
            // default(T). That is null for reference types and zero or the equivalent for value
            // types, so the caller cannot tell a missing value from a stored default.
            T retVal = default(T);

            foreach (object rawValue in this)
            {
                // The is test matches T itself, its derived types and, for interfaces, its
                // implementers. It never matches a null raw value, and it performs no conversion,
                // so a stored int is not returned for T of long.
                if (rawValue is T)
                {
                    retVal = (T)rawValue;
                    // Only the first matching value is returned. Later matches are ignored, so the
                    // result depends on enumeration order.
                    break;
                }
            }
            return retVal;
        }

        /// <summary>Converts all raw values to array of .NET type. Deprecated, use implicit casts instead.</summary>
        /// <typeparam name="T">Type of array elements</typeparam>
        /// <returns>Raw value as array type of T.</returns>
        [Obsolete("Use implicit cast instead.", false)]
        public virtual T[] CastToArrayOf<T>()
        {
            // Unlike CastTo, every matching value is kept, in enumeration order. Values of other
            // types and nulls are skipped silently.
            List<T> list = new List<T>();

            foreach (object rawValue in this)
            {
                if (rawValue is T)
                {
                    list.Add((T)rawValue);
                }
            }

            // When nothing matches, an empty array is returned, never null.
            return list.ToArray();
        }

        /// <summary>Adds <paramref name="item"/> to the collection.</summary>
        /// <param name="item">to add</param>
        /// <exception cref="NotSupportedException">Derived class does not override method.</exception>
        public virtual void Add(object item)
        {
            // Add is unsupported in the base class. Derived classes that allow changes must
            // override Add together with IsReadOnly.
            throw new NotSupportedException();
        }

        /// <summary>Clears the collection.</summary>
        /// <exception cref="NotSupportedException">Derived class does not override method.</exception>
        public virtual void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>Determines of this collection contains a specified value.</summary>
        /// <param name="item">Determines if collection contains this value.</param>
        /// <returns><see langword="true">True</see> of value is found, <see langword="false">False</see> otherwise.</returns>
        public virtual bool Contains(object item)
        {
            // An empty collection leaves this false, so Contains returns false for any item.
            bool found = false;

            foreach (object rawItem in this)
            {
                // Reference equality is tested first so that an item identical to a stored value
                // matches without calling Equals. Otherwise the stored value's Equals decides, so
                // the comparison follows the stored value's type and not the type of item. The
                // scan stops at the first match; duplicates do not change the result.
                found = (rawItem == item) || (rawItem != null && rawItem.Equals(item));
                if (found) break;
            }

            return found;
        }

        /// <summary>Copies the contents of collection to an array.</summary>
        /// <param name="array">Destination</param>
        /// <param name="arrayIndex">Index in destination where copy operation starts</param>
        public virtual void CopyTo(object[] array, int arrayIndex)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, "Index out of range.");
            // The capacity check relies on Count, which enumerates the values once. The copy loop
            // below enumerates them again, so both passes assume the enumeration is stable between
            // them. For example, with Count 3 and arrayIndex 2, the array needs a Length of at
            // least 5.
            if ((arrayIndex + Count) > array.Length)
                throw new ArgumentException("Index out of range.", "array");

            // Values are copied as references in enumeration order. The destination elements
            // before arrayIndex and after the last written slot are left untouched.
            foreach (object value in this)
            {
                // The post-increment writes each non-null value at the current index and then advances.
                // Values therefore land contiguously from arrayIndex, in enumeration order.
                if (value != null) array[arrayIndex++] = value;
            }
        }

        /// <summary>Gets the number of non-null values.</summary>
        public virtual int Count
        {
            get
            {
                // Count walks the whole enumeration on every call instead of caching a size. Each
                // access costs a full pass, and the result reflects the values at the moment of
                // the call.
                int count = 0;

                foreach (object value in this)
                {
                    // Only non-null entries are counted. A collection whose enumerator yields just
                    // nulls reports a Count of zero.
                    if (value != null) count++;
                }

                return count;
            }
        }

        /// <summary>Returns <see langword="true">True</see>. Derived classes override <see cref="IsReadOnly"/>.</summary>
        public virtual bool IsReadOnly
        {
            // This is read-only by default. It pairs with Add, Clear and Remove throwing
            // NotSupportedException until a derived class overrides them.
            get { return true; }
        }

        /// <summary>Removes an item from the collection.</summary>
        /// <param name="item">to remove</param>
        /// <returns><see langword="true">True</see> if <paramref name="item"/> was removed, <see langword="false">False</see> otherwise.</returns>
        /// <exception cref="NotSupportedException">Derived class does not override method.</exception>
        public virtual bool Remove(object item)
        {
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator forwards to the generic one, so both see the same
            // sequence.
            return this.GetEnumerator();
        }

        /// <summary>Converts raw value to string.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as string</returns>
        public static implicit operator string(ValueCollection raw)
        {
            string val = null;
            // A null collection converts to a null string instead of throwing. The current culture
            // is passed although the To methods document that the provider is unused.
            if (null != raw) val = raw.ToString(System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>Converts raw value to string array.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as string array.</returns>
        public static implicit operator string[](ValueCollection raw)
        {
            string[] val = null;
            // ToType is used instead of calling ToStringArray directly because the array
            // conversions are protected. Routing through ToType keeps the public surface to the
            // casts and IConvertible.
            if (null != raw) val = (string[])raw.ToType(typeof(string[]), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>Converts raw value to byte array.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as byte array</returns>
        public static implicit operator byte[](ValueCollection raw)
        {
            byte[] val = null;
            if (null != raw) val = (byte[])raw.ToType(typeof(byte[]), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>Converts raw value to byte array array.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as byte array of arrays</returns>
        public static implicit operator byte[][](ValueCollection raw)
        {
            byte[][] val = null;
            if (null != raw) val = (byte[][])raw.ToType(typeof(byte[][]), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }
        
        /// <summary>Converts raw value to long.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as long</returns>
        public static implicit operator long(ValueCollection raw)
        {
            // There is no null check here, so a null collection fails at the call to ToInt64. The
            // range and rounding rules are those of the derived class's ToInt64.
            return raw.ToInt64(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>Converts raw value to int.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as int</returns>
        public static implicit operator int(ValueCollection raw)
        {
            // This relies on the derived ToInt32 for narrowing. The base class adds no range check
            // of its own.
            return raw.ToInt32(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>Converts raw value to uint.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as uint</returns>
        public static implicit operator uint(ValueCollection raw)
        {
            return raw.ToUInt32(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>Converts raw value to bool.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as bool</returns>
        public static implicit operator bool(ValueCollection raw)
        {
            // As with the other value-type casts, a null collection is not handled here.
            return raw.ToBoolean(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>Converts raw value to DateTime.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as DateTime</returns>
        public static implicit operator DateTime(ValueCollection raw)
        {
            return raw.ToDateTime(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>Converts raw value to <see cref="GroupType"/>.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="GroupType"/></returns>
        public static implicit operator GroupType(ValueCollection raw)
        {
            // The result of ToType is unboxed to GroupType, so ToGroupType must return a boxed
            // GroupType. A value of any other type makes the cast throw.
            return (GroupType)raw.ToType(typeof(GroupType), System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>Converts raw value to <see cref="UserAccountControl"/>.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="UserAccountControl"/></returns>
        public static implicit operator UserAccountControl(ValueCollection raw)
        {
            // The same unboxing rule applies to UserAccountControl: the derived
            // ToUserAccountControl decides the value.
            return (UserAccountControl)raw.ToType(typeof(UserAccountControl), System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>Converts raw value to <see cref="AttributeType"/>.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="AttributeType"/></returns>
        public static implicit operator AttributeType(ValueCollection raw)
        {
            AttributeType val = null;
            // For reference result types, a null collection yields null, matching the string cast.
            if (null != raw) val = (AttributeType)raw.ToType(typeof(AttributeType), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>Converts raw value to <see cref="AttributeType"/> array.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="AttributeType">AttributeType</see> array</returns>
        public static implicit operator AttributeType[](ValueCollection raw)
        {
            AttributeType[] val = null;
            if (null != raw) val = (AttributeType[])raw.ToType(typeof(AttributeType[]), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>Converts raw value to <see cref="ClassType"/>.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="ClassType"/></returns>
        public static implicit operator ClassType(ValueCollection raw)
        {
            ClassType val = null;
            if (null != raw) val = (ClassType)raw.ToType(typeof(ClassType), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>Converts raw value to <see cref="ClassType"/> array.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="ClassType"/> array</returns>
        public static implicit operator ClassType[](ValueCollection raw)
        {
            ClassType[] val = null;
            if (null != raw) val = (ClassType[])raw.ToType(typeof(ClassType[]), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>Converts raw value to <see cref="DistinguishedName"/>.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="DistinguishedName"/></returns>
        public static implicit operator DistinguishedName(ValueCollection raw)
        {
            DistinguishedName val = null;
            if (null != raw) val = (DistinguishedName)raw.ToType(typeof(DistinguishedName), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>Converts raw value to <see cref="DistinguishedName"/> array.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="DistinguishedName"/> array</returns>
        public static implicit operator DistinguishedName[](ValueCollection raw)
        {
            DistinguishedName[] val = null;
            if (null != raw) val = (DistinguishedName[])raw.ToType(typeof(DistinguishedName[]), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>Converts raw value to <see cref="Guid"/>.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="Guid"/></returns>
        public static implicit operator Guid(ValueCollection raw)
        {
            // Guid is a value type, so a null result from ToType cannot be unboxed here. The Guid
            // branch always returns ToGuid's value.
            return (Guid)raw.ToType(typeof(Guid), System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>Converts raw value to <see cref="Sid"/>.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="Sid"/></returns>
        public static implicit operator Sid(ValueCollection raw)
        {
            Sid val = null;
            if (null != raw) val = (Sid)raw.ToType(typeof(Sid), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>Converts raw value to <see cref="Sid"/> array.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="Sid"/> array</returns>
        public static implicit operator Sid[](ValueCollection raw)
        {
            Sid[] val = null;
            if (null != raw) val = (Sid[])raw.ToType(typeof(Sid[]), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>Converts raw value to <see cref="SecurityIdentifier"/>.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="SecurityIdentifier"/></returns>
        public static implicit operator SecurityIdentifier(ValueCollection raw)
        {
            SecurityIdentifier val = null;
            if (null != raw) val = (SecurityIdentifier)raw.ToType(typeof(SecurityIdentifier), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>Converts raw value to <see cref="SecurityIdentifier"/> array.</summary>
        /// <param name="raw">returned by <see cref="cs::Attribute.Value">Attribute.Value</see> or <see cref="cs::Entry.Get"/></param>
        /// <returns>raw value as <see cref="SecurityIdentifier"/> array</returns>
        public static implicit operator SecurityIdentifier[](ValueCollection raw)
        {
            SecurityIdentifier[] val = null;
            if (null != raw) val = (SecurityIdentifier[])raw.ToType(typeof(SecurityIdentifier[]), System.Globalization.CultureInfo.CurrentCulture);
            return val;
        }

        /// <summary>
        /// Converts to a different <see cref="Type"/>.
        /// </summary>
        /// <param name="conversionType">to convert the value</param>
        /// <param name="provider">not used, can be null</param>
        /// <returns>value as requested type</returns>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            // Dispatch is by exact type equality, not assignability, so a request for a base type,
            // an interface or a derived type of any listed type falls through to the final branch.
            // Each branch forwards the caller's provider unchanged.
            if (conversionType == typeof(string[]))
            {
                return ToStringArray(provider);
            }
            else if (conversionType == typeof(byte[]))
            {
                return ToByteArray(provider);
            }
            else if (conversionType == typeof(AttributeType))
            {
                return ToAttributeType(provider);
            }
            else if (conversionType == typeof(AttributeType[]))
            {
                return ToAttributeTypeArray(provider);
            }
            else if (conversionType == typeof(ClassType))
            {
                return ToClassType(provider);
            }
            else if (conversionType == typeof(ClassType[]))
            {
                return ToClassTypeArray(provider);
            }
            else if (conversionType == typeof(DistinguishedName))
            {
                return ToDistinguishedName(provider);
            }
            else if (conversionType == typeof(DistinguishedName[]))
            {
                return ToDistinguishedNameArray(provider);
            }
            else if (conversionType == typeof(Guid))
            {
                return ToGuid(provider);
            }
            else if (conversionType == typeof(Sid))
            {
                return ToSid(provider);
            }
            else if (conversionType == typeof(Sid[]))
            {
                return ToSidArray(provider);
            }
            else if (conversionType == typeof(GroupType))
            {
                return ToGroupType(provider);
            }
            else if (conversionType == typeof(UserAccountControl))
            {
                return ToUserAccountControl(provider);
            }
            else if (conversionType == typeof(byte[][]))
            {
                // A multi-valued binary attribute keeps one byte array per value. byte[] and
                // byte[][] are separate types, so each reaches its own branch.
                return ToByteArrayArray(provider);
            }
            else if (conversionType == typeof(SecurityIdentifier))
            {
                return ToSecurityIdentifier(provider);
            }
            else if (conversionType == typeof(SecurityIdentifier[]))
            {
                return ToSecurityIdentifierArray(provider);
            }
            else
            {
                // Any type not listed here yields null rather than throwing. The implicit
                // operators that cast this result to an array or class type then return null, and
                // the value-type casts (Guid, GroupType, UserAccountControl) unbox whatever the
                // matching To method returned.
                return null;
            }
        }
    }
}

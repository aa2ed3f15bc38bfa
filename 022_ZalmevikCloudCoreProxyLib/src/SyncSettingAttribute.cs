/*
 * Marks a public static property or field as a setting exchanged with the cloud under a CloudKey,
 * and converts its value between the member's own type and the string form the cloud uses.
 * SyncSettings.FindSyncSettings finds these attributes by reflection and binds each one to its
 * member through SetSettingMember. Only then can it call GetValue and SetValue on the attribute.
 * Outgoing values become strings, with string arrays joined by newlines and other values formatted
 * in the invariant culture. Incoming values go through ConvertFromCloud, which parses strings into
 * booleans, integers, string arrays, Guids or JSON objects.
 */
using System;
using System.Globalization;
using System.Reflection;
using log4net;
using Newtonsoft.Json;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Attribute to be applied to any static property or value that we want to allow for syncing with the cloud.
    /// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SyncSettingAttribute : Attribute
    {
        /// <summary>
        /// Both is 0, so it is also the value of an unset Direction. SyncSettings skips FromCloud
        /// entries when reading values, and files each key into the pull or push key lists by this
        /// value.
        /// </summary>
        public enum SyncDirection
        {
            Both = 0,
            FromCloud,
            ToCloud
        } 

        public string CloudKey { get; private set; }


        public SyncDirection Direction { get; set; }

	    public bool IsSecure { get; set; }
		
        /// <summary>
        /// Stays null until SetSettingMember accepts a member; IsValid, GetValue and SetValue all
        /// depend on it.
        /// </summary>
        public System.Reflection.MemberInfo Setting { get; private set; }


        /// <summary>
        /// A blank or whitespace key is rejected here, so every attribute built through the public
        /// constructors has a usable CloudKey.
        /// </summary>
        public SyncSettingAttribute(string cloudKey, SyncDirection direction) : this()
        {
            if (string.IsNullOrWhiteSpace(cloudKey))
                throw new NotSupportedException("Must have a valid CloudKey.");
            this.CloudKey = cloudKey;
            this.Direction = direction;
        }

        public SyncSettingAttribute(string cloudKey) : this(cloudKey, SyncDirection.Both)
        {
        }

        /// <summary>
        /// Leaves CloudKey null, so an instance made only through this constructor fails IsValid
        /// and is never stored by SyncSettings.AddSetting.
        /// </summary>
        protected SyncSettingAttribute()
		{
		}

        /// <summary>
        /// Get the jsonized value of our underlying property or field.
        /// </summary>
        /// <returns></returns>
        public object GetValue()
        {
            if (Setting != null)
            {
                var property = Setting as System.Reflection.PropertyInfo;
                if (property != null)
                {
                    // The null target reads the static member; the raw value is then turned into
                    // its cloud string form.
                    return this.ConvertToCloud(property.GetValue(null, null));
                }

                var field = Setting as System.Reflection.FieldInfo;
                if (field != null)
                {
                    return this.ConvertToCloud(field.GetValue(null));
                }
            }

            throw new NotSupportedException("The setting member is not set.  It must be either a public static property or field.");
        }

        /// <summary>
        /// Set the property or field value from a jsonized value.
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(object value)
        {
            if (Setting != null)
            {
                var property = Setting as System.Reflection.PropertyInfo;
                if (property != null)
                {
                    var fromCloudValue = ConvertFromCloud(property.PropertyType, value);
                    // A null conversion result comes from null input, an unsupported type or
                    // failed JSON parsing. It is written only to string members, so any other
                    // member keeps its current value. Parse errors still propagate: for example,
                    // "abc" for a bool member makes Convert.ToBoolean throw.
                    if (fromCloudValue != null || (property.PropertyType == typeof(string)))
                        property.SetValue(null, fromCloudValue, null);
                    return;
                }

                var field = Setting as System.Reflection.FieldInfo;
                if (field != null)
                {
                    var fromCloudValue = ConvertFromCloud(field.FieldType, value);
                    if (fromCloudValue != null || (field.FieldType == typeof(string)))
                        field.SetValue(null, fromCloudValue);
                    return;
                }
            }

            // With no bound member the call does nothing and raises no error, unlike GetValue.
            return;
        }

        /// <summary>
        /// Returns a value already of the target type unchanged, and otherwise parses string input
        /// by TypeCode. Non-string input yields null for Boolean, Int32 and Int64 targets, and an
        /// empty array for string[].
        /// </summary>
        private object ConvertFromCloud(Type targetType, object value)
        {
            object result = null;

            if (value == null)
            {
                return value;
            }

            Type valueType = value.GetType();

            if (targetType == valueType)
            {
                return value;
            }

            var valueAsString = value as string;
            
            var typeCode = Type.GetTypeCode(targetType);
            switch (typeCode)
            {
                case TypeCode.Boolean:
                    if (!string.IsNullOrEmpty(valueAsString))
                        return Convert.ToBoolean(valueAsString);
                    break;

                case TypeCode.String:
                    return value;

                case TypeCode.Int32:
                    if (!string.IsNullOrEmpty(valueAsString))
                        return Convert.ToInt32(valueAsString);
                    break;

                case TypeCode.Int64:
                    if (!string.IsNullOrEmpty(valueAsString))
                        return Convert.ToInt64(valueAsString);
                    break;

                case TypeCode.Object:
                    if (targetType == typeof(string[]))
                    {
                        if (!string.IsNullOrEmpty(valueAsString))
                        {
                            var delimiter = '\n';
                            // Splits on the newline that ConvertToCloud joins with and drops empty
                            // entries, so "a\n\nb\n" gives { "a", "b" }.
                            return valueAsString.Split(new char[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else
                        {
                            // Empty or non-string input gives an empty array rather than null, so
                            // the member is overwritten with no entries.
                            return new string[0];
                        }
                    }
                    else if (targetType == typeof(Guid) && !string.IsNullOrEmpty(valueAsString))
                    {
                        return Guid.Parse(valueAsString);
                    }
                    else
                    {
                        try
                        {
                            // Any other object type is read as JSON; a parse exception yields
                            // null, so SetValue keeps the member's current value.
                            result = JsonConvert.DeserializeObject(valueAsString, targetType);
                        }
                        catch
                        {
                            return null;
                        }
                    }
                    break;
                default:
                    // Type codes not handled above, such as Double or DateTime, always convert to
                    // null.
                    return null;
            }

            return result;
        }

        /// <summary>
        /// Null stays null, a string is unchanged, and a string array is joined with newlines.
        /// Anything else goes through Convert.ToString with the invariant culture, so true becomes
        /// "True" and 1.5 becomes "1.5" on any machine locale. A conversion exception yields null.
        /// </summary>
        private object ConvertToCloud(object value)
        {
            if (value == null)
            {
                return value;
            }

            Type valueType = value.GetType();
            var typeCode = Type.GetTypeCode(valueType);
            switch (typeCode)
            {
                case TypeCode.Object:
                    if (valueType == typeof(string[]))
                    {
                        return string.Join("\n", (string[])value);
                    }
                    break;
                case TypeCode.String:
                    return value;
                default:
                    break;
            }

            try
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Sanity test the setting attribute member
        /// </summary>
        /// <param name="mi"></param>
        /// <exception cref="NotSupportedException">If the member is not acceptable.</exception>
        public void SetSettingMember(System.Reflection.MemberInfo mi)
        {
            if (mi != null)
            {
                var property = mi as System.Reflection.PropertyInfo;
                if (property != null && property.CanRead && property.CanWrite)
                {
                    var setter = property.GetSetMethod();
                    var getter = property.GetGetMethod();

                    // A property qualifies only with a public getter and a public static setter.
                    // One that fails falls through to the field test and, not being a field, ends
                    // in the exception below.
                    if (getter != null && setter != null && getter.IsPublic && setter.IsStatic && setter.IsPublic)
                    {
                        this.Setting = mi;
                        return;
                    }
                }

                var field = mi as System.Reflection.FieldInfo;
                // Readonly fields are refused because SetValue must be able to write the member; a
                // null mi is ignored and leaves Setting unchanged.
                if (field != null && field.IsPublic && field.IsStatic && !field.IsInitOnly)
                {
                    this.Setting = mi;
                    return;
                }
                throw new NotSupportedException("The setting member must be either a public static property or field.");
            }
        }

        /// <summary>
        /// SyncSettings.AddSetting stores an attribute only when this holds, so every stored
        /// attribute has a bound member.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(this.CloudKey) && this.Setting != null;
        }

        /// <summary>
        /// Overrides Attribute.Match; SyncSettings uses it to detect duplicates in AddSetting and
        /// to locate the entry to drop in Remove. Two attributes match when their CloudKey strings
        /// are equal (case-sensitive) and their members are equal or both unbound. Direction and
        /// IsSecure are ignored.
        /// </summary>
        public override bool Match(object obj)
        {
            if (obj == this)
                return true;
            if (obj == null)
                return false;
            var sa = obj as SyncSettingAttribute;
            if (sa != null && this.CloudKey.Equals(sa.CloudKey))
            {
                if ((Setting == null && sa.Setting == null) || (Setting != null && Setting.Equals(sa.Setting)))
                    return true;
            }
            return false;
        }
    }
}

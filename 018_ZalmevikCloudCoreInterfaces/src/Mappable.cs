/*
 * Four attributes for marking properties. Each can be placed only on a property, at most once, and
 * with Inherited set to true. MappableProperty carries no data. DefaultedProperty and
 * MappableScriptProperty each hold one string, and SamlScriptProperty holds a localization tag;
 * each can be set through its second constructor.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class MappableProperty : Attribute
    {
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DefaultedProperty : Attribute
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, because nothing else assigns it.
        /// </summary>
        public string DefaultAttributeNames { get; set; }

        public DefaultedProperty()
        {
        }

        public DefaultedProperty(string defaultPropertyNames)
        {
            DefaultAttributeNames = defaultPropertyNames;
        }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class MappableScriptProperty : Attribute
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, because nothing else assigns it.
        /// </summary>
        public string DefaultPropertyName { get; set; }

        public MappableScriptProperty()
        {
        }

        public MappableScriptProperty(string defaultPropertyNames)
        {
            DefaultPropertyName = defaultPropertyNames;
        }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class SamlScriptProperty : Attribute
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, because nothing else assigns it.
        /// </summary>
        public string TernDocI18nLocTag { get; set; }

        public SamlScriptProperty()
        {
        }

        public SamlScriptProperty(string ternDocI18nLocTag)
        {
            TernDocI18nLocTag = ternDocI18nLocTag;
        }
    }
}

/*
 * Holds a feature's name pair and a helper that reads a named property from a PowerShell object,
 * cast to the requested type.
 */
using System;
using System.Management.Automation;

using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
    internal class FeatureObject
    {
        public String Name { get; private set; }
        public String DisplayName { get; private set; }

        public FeatureObject(String name, String displayName)
        {
            Name = name;
            DisplayName = displayName;
        }
    }

    internal static class Helpers
    {
        public static T GetPsProperty<T>(PSObject pso, string propName)
        {
            PSPropertyInfo p= pso.Properties[propName];
            if (p == null)
            {
                // The property name becomes ParamName, which callers catch and log to report which
                // property was missing.
                throw new ArgumentNullException(propName);
            }
            return (T)p.Value;
        }
    }
}

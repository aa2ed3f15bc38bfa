using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Marks a property as required
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredPropertyAttribute : Attribute
    {
    }
}

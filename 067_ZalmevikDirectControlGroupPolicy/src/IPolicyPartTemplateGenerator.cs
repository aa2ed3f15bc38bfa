/*
 * Fluent builder for the parts of one policy template. Each Add method returns a generator so
 * calls can be chained. The optional keyName lets a part name its own registry key. BatchAddPart
 * runs itemAction once for each item in items, passing the generator so parts can be added in a
 * loop.
 */
namespace Zalmevik.DirectControl.GroupPolicy.API
{
    using System.Collections.Generic;
    using System;

    public interface IPolicyPartTemplateGenerator
    {
        IPolicyPartTemplateGenerator AddStringPart(string valueLabel, string valueName, string keyName = null);
        IPolicyPartTemplateGenerator AddBooleanPart(string valueLabel, string valueName, string keyName = null);
        /// <summary>
        /// Default, maximum and minimum are nullable, so each bound can be left unset.
        /// </summary>
        IPolicyPartTemplateGenerator AddNumericPart(string valueLabel, string valueName, int? defaultValue = null, int? maximum = null, int? minimum = null, string keyName = null);
        /// <summary>
        /// The two selection overloads differ only in whether the allowed values are keyed by
        /// string or by int.
        /// </summary>
        IPolicyPartTemplateGenerator AddSelectionPart(string valueLabel, string valueName, Dictionary<string, string> allowedValues, string keyName = null);
        IPolicyPartTemplateGenerator AddSelectionPart(string valueLabel, string valueName, Dictionary<int, string> allowedValues, string keyName = null);
        IPolicyPartTemplateGenerator AddListPart(string valueLabel, string valueNamePrefix = null, string keyName = null);

        // make it more flexible, add a callback to do more things about part generation.
        IPolicyPartTemplateGenerator BatchAddPart<T>(IEnumerable<T> items, Action<T, IPolicyPartTemplateGenerator> itemAction);
    }
}

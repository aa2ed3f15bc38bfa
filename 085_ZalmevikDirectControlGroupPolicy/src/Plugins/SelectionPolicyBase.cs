/*
 * Base for policies whose setting is one string chosen from a fixed set. AllowedValues maps each
 * stored string to its display text. That dictionary drives the selection panel, the text shown by
 * GetEnabledValue and the choices written to the template. Strings found only in the optional
 * backward-compatibility dictionary are still displayed. The context is a StringPolicyContext on
 * the optional SubKeyName.
 */
using System.Collections;
using System.Linq;

using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
    internal abstract class SelectionPolicyBase : PolicyBase
    {
        #region Abstract Protected Properties
        // Abstract Properties from PropertyPage
        protected abstract string ValueLabel { get; }
        protected abstract string ValueName { get; }
        protected abstract string ExplainText { get; }
        protected abstract System.Collections.Generic.Dictionary<string, string> AllowedValues { get; }
        #endregion

        #region Properties
        protected virtual System.Collections.Generic.Dictionary<string, string> AllowedValuesForBackwardCompatibility { get { return null; } }
        protected virtual string SubKeyName { get { return null; } }
        protected virtual string LabelText { get { return ""; } }
        protected virtual bool IsShowLabel(RegistryKey reg) { return false; }
        #endregion

        public override IList GetPropertyPages()
        {
            return new System.Collections.Generic.List<API.PropertyPage>()
            {
                new UI.PropertyPage.PluginPolicyPage(Title, SmallIcon, GetContext, 
                    new UI.PropertyPage.PluginSelectionPanel(ValueLabel, AllowedValues, AllowedValuesForBackwardCompatibility),
                    this)
                {
                    // The label settings pass to the page in the same way as in NumericPolicyBase.
                    LabelText = LabelText,
                    IsShowLabel = IsShowLabel
                },
                new UI.PropertyPage.PluginExplainPage(ExplainText)
            };
        }

        protected static RegistryKey GetRegistryKey(RegistryKey regkey, string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                return regkey;
            }

            // Opened writable, and created when opening yields null.
            return regkey.OpenSubKey(keyName, true) ?? regkey.CreateSubKey(keyName);
        }

        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            regKey = GetRegistryKey(regKey, SubKeyName);
            return new StringPolicyContext(regKey, ValueName);
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            // Non-string data also gives null here.
            string value = context.GetValue() as string;

            if (value == null)
            {
                return Resources.POLICY_SETTING_NOT_CONFIGURED;
            }

            // Looks up the stored string as the key and returns the display text. For example,
            // with "1" mapped to "On", a stored "1" shows "On".
            if (AllowedValues.ContainsKey(value))
            {
                return AllowedValues[value];
            }

            // Checked only after AllowedValues misses, and only when a subclass supplies this
            // dictionary.
            if (AllowedValuesForBackwardCompatibility != null
                && AllowedValuesForBackwardCompatibility.ContainsKey(value))
            {
                return AllowedValuesForBackwardCompatibility[value];
            }

            // Data that is enabled but not recognised is shown as not configured.
            return Resources.POLICY_SETTING_NOT_CONFIGURED;
        }

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // Registered under KeyName alone. Only AllowedValues becomes template choices, not the
            // backward-compatibility entries.
            writer.AddPolicy(Category, Title, KeyName, ExplainText)
                .AddSelectionPart(EscapeAccessKey(ValueLabel), ValueName, AllowedValues);
        }
    }
}

/*
 * Base for policies whose setting is a single integer in a registry value. GetPropertyPages builds
 * two pages: an editor page around a numeric panel bounded by Minimum and Maximum, and a page
 * showing ExplainText. The editor page receives GetContext so it can open a NumericPolicyContext
 * on the optional SubKeyName beneath the key it is given. PolicyBase.GetSetting calls the
 * GetEnabledValue override here to show the stored number. WritePolicyTemplate sends the same
 * value name and limits to the template writer.
 */
using System.Collections;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
    internal abstract class NumericPolicyBase : PolicyBase
    {
        #region Abstract Protected Properties

        // Abstract Properties from PropertyPage
        protected abstract string ValueLabel { get; }
        protected abstract string ValueName { get; }
        protected abstract string ExplainText { get; }

        // Page properties
        protected abstract int Maximum { get; }
        #endregion

        #region Properties
        protected virtual int Minimum { get { return 0; } }
        protected virtual int Default { get { return 0; } }
        /// <summary>
        /// The backward-compatible limits default to the normal ones and are handed to the panel
        /// alongside them.
        /// </summary>
        protected virtual int BackwardCompatibleMaximum { get { return this.Maximum; } }
        protected virtual int BackwardCompatibleMinimum { get { return this.Minimum; } }
        protected virtual string SubKeyName { get { return null; } }
        protected virtual string LabelText { get { return ""; } }
        protected virtual bool IsShowLabel(RegistryKey reg) { return false; }
        #endregion

        public override IList GetPropertyPages()
        {
            var pages = new System.Collections.Generic.List<API.PropertyPage>();

            pages.Add(new UI.PropertyPage.PluginPolicyPage(Title, SmallIcon, GetContext,
                new UI.PropertyPage.PluginNumericPanel(ValueLabel, Minimum, Maximum, Default) {
                    BackwardCompatibleMaximum = this.BackwardCompatibleMaximum,
                    BackwardCompatibleMinimum = this.BackwardCompatibleMinimum,
                },
                this) {
                    // LabelText and the IsShowLabel method group are passed through, so the page
                    // can decide for each registry key whether to show the extra label.
                    LabelText = LabelText,
                    IsShowLabel = IsShowLabel
                });
            pages.Add(new UI.PropertyPage.PluginExplainPage(ExplainText));

            return pages;
        }

        protected static RegistryKey GetRegistryKey(RegistryKey regkey, string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                return regkey;
            }

            // Opens the subkey writable and creates it only when opening yields null, so building
            // a context can add an empty subkey.
            return regkey.OpenSubKey(keyName, true) ?? regkey.CreateSubKey(keyName);
        }

        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            regKey = GetRegistryKey(regKey, SubKeyName);
            return new NumericPolicyContext(regKey, ValueName);
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            // NumericPolicyContext.GetValue returns an int? that is null when the stored data is
            // not an int, so string data also shows the not-configured text.
            var value = context.GetValue() as int?;

            if (value == null)
            {
                return Resources.POLICY_SETTING_NOT_CONFIGURED;
            }

            return value.Value.ToString(System.Globalization.CultureInfo.CurrentUICulture);
        }

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // The template path joins KeyName and SubKeyName with a backslash, e.g. "A\B" and "C"
            // give "A\B\C". The limits are passed here as Default, Maximum, Minimum, which is a
            // different order from the panel constructor.
            writer.AddPolicy(Category, Title, string.IsNullOrEmpty(SubKeyName) ? KeyName : KeyName + "\\" + SubKeyName, ExplainText)
                .AddNumericPart(EscapeAccessKey(ValueLabel), ValueName, Default, Maximum, Minimum);
        }
    }
}

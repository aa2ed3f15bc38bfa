/*
 * Abstract base for policies whose setting is one on/off value. It builds a settings page around a
 * boolean panel, plus an explain page. It resolves the policy key, or a named subkey created on
 * demand, into a BooleanPolicyContext. It shows the stored value as a summary string and writes a
 * template entry with a boolean part. Subclasses supply the label, value name and explain text,
 * and may override the defaults: true, no warning, no subkey, no extra label.
 */
#region Class BooleanPolicyBase

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
    internal abstract class BooleanPolicyBase : PolicyBase
    {
        #region Overrides of PolicyBase

        protected abstract String ValueLabel { get; }

        protected abstract String ValueName { get; }

        protected abstract String ExplainText { get; }

        protected virtual String WarningMsg
        {
            get { return null; }
        }

        protected virtual bool DefaultValue
        {
            get { return true; }
        }

        protected virtual string SubKeyName
        {
            get { return null; }
        }

        protected virtual string LabelText
        {
            get { return ""; }
        }

        /// <summary>
        /// Passed to the page as a delegate together with LabelText, so by default the extra label
        /// is never shown.
        /// </summary>
        protected virtual bool IsShowLabel(RegistryKey reg)
        {
            return false;
        }

        public override IList GetPropertyPages()
        {
            return new List<API.PropertyPage>
            {
                new PluginPolicyPage(
                    Title,
                    SmallIcon, 
                    GetContext, 
                    new PluginBooleanPanel(ValueLabel, DefaultValue, WarningMsg), 
                    null) 
                {LabelText = LabelText, IsShowLabel = IsShowLabel},
                new PluginExplainPage(ExplainText)
            };
        }

        protected static RegistryKey GetRegistryKey(RegistryKey regkey, string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                return regkey;
            }

            // An empty keyName returns the given key itself; otherwise the subkey is opened
            // writable, falling back to CreateSubKey when OpenSubKey returns null.
            return regkey.OpenSubKey(keyName, true) ?? regkey.CreateSubKey(keyName);
        }

        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            regKey = GetRegistryKey(regKey, SubKeyName);

            return new BooleanPolicyContext(regKey, ValueName);
        }



        protected override string GetEnabledValue(PolicyContext context)
        {
            // A null value from the context means nothing is stored, which is shown as the
            // not-configured text.
            bool? value = (bool?)context.GetValue(0);
            if (value == null)
            {
                return Resources.POLICY_SETTING_NOT_CONFIGURED;
            }

            // Boolean.ToString ignores the format provider, so this always yields True or False.
            return value.Value.ToString(CultureInfo.CurrentUICulture);
        }

        #endregion

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // The template names the same key GetContext uses, SubKeyName included.
            writer.AddPolicy(Category, Title, string.IsNullOrEmpty(SubKeyName) ? KeyName : KeyName + "\\" + SubKeyName, ExplainText, null)
                .AddBooleanPart(EscapeAccessKey(ValueLabel), ValueName, null);
        }
    }
}
#endregion

using System;
using System.Collections;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Security
{
    /// <summary>
    /// Class EnableCCMode.
    /// Implements the <see cref="PolicyBase" />
    /// </summary>
    /// <seealso cref="PolicyBase" />
    [PolicyPlugin(PolicyClass.Computer)]
    internal class EnableCCMode : PolicyBase
    {
        /// <summary>
        /// The name of the value
        /// </summary>
        private const string VALUE_NAME = "SIMLockPin";
        /// <summary>
        /// The default value
        /// </summary>
        private const string VALUE_DEFAULT = "defaultPin";
        /// <summary>
        /// The new pin value name
        /// </summary>
        private const string VALUE_NEW = "newPin";
        /// <summary>
        /// Gets the policy's GUID.
        /// </summary>
        /// <value>The identifier.</value>
        public override string Id
        {
            // This GUID identifies the policy, so changing it orphans existing settings.
            get { return "{A3D844E4-39C3-4448-9957-04F3A2B7E2A4}"; }
        }

        /// <summary>
        /// The policy categories
        /// </summary>
        /// <value>The category.</value>
        public override string[] Category
        {
            get
            {
                return new[] { Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Properties.Resources.POLICY_CATEGORY_SECURITY };
            }
        }

        /// <summary>
        /// Gets the policy title.
        /// </summary>
        /// <value>The title.</value>
        public override string Title
        {
            get { return Properties.Resources.POLICY_SECURITY_SAFE_SIM_LOCK_PIN_TITLE; }
        }

        /// <summary>
        /// Gets the properties title.
        /// </summary>
        /// <value>The properties title.</value>
        public override string PropertiesTitle
        {
            get
            {
                return Properties.Resources.POLICY_SECURITY_SAFE_SIM_LOCK_PIN_PROPERTIES_TITLE;
            }
        }

        /// <summary>
        /// Gets the small icon resource name.
        /// </summary>
        /// <value>The small icon.</value>
        /// <remarks>A small image of size 16x16 square pixels for display in listviews.</remarks>
        public override string SmallIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the large icon resource name.
        /// </summary>
        /// <value>The large icon.</value>
        /// <remarks>A large image of size 32x32 square pixels for display in listviews.</remarks>
        public override string LargeIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the name of the registry key.
        /// </summary>
        /// <value>The name of the key.</value>
        public override string KeyName
        {
            get { return KEY_NAME_SAFE_SECURITY; }
        }
        /// <summary>
        /// Gets the property pages.
        /// </summary>
        /// <returns>IList.</returns>
        public override IList GetPropertyPages()
        {
            return new List<API.PropertyPage>()
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginSIMLockPinPanel(), this),
                new PluginExplainPage(Properties.Resources.POLICY_SECURITY_SAFE_SIM_LOCK_PIN_EXPLAIN)
            };
        }

        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <param name="regKey">The reg key.</param>
        /// <returns>PolicyContext.</returns>
        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            // The context reads SIMLockPin together with its two parts, defaultPin and newPin, in
            // that order. Index 0 below is defaultPin.
            return new BooleanPolicyContext(regKey, VALUE_NAME, new[] { VALUE_DEFAULT, VALUE_NEW });
        }
        /// <summary>
        /// Gets the enabled value.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>System.String.</returns>
        protected override string GetEnabledValue(PolicyContext context)
        {
            // Only the defaultPin part decides the summary text, and a missing value is shown as
            // not configured.
            bool? okSelected = (bool?)context.GetValue(0);
            if (!okSelected.HasValue)
                return Properties.Resources.POLICY_SETTING_NOT_CONFIGURED;
            // The boolean is rendered with the current UI culture.
            return okSelected.Value.ToString(System.Globalization.CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Writes this instance.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // The template pairs a checkbox for defaultPin with a text field for newPin, both
            // under the SIMLockPin policy value.
            writer.AddPolicy(Category, Title, KeyName, Properties.Resources.POLICY_SECURITY_SAFE_SIM_LOCK_PIN_TITLE, VALUE_NAME)
            .AddBooleanPart(Properties.Resources.POLICY_SECURITY_SAFE_SIM_LOCK_PIN_DEFAULT, VALUE_DEFAULT)
            .AddStringPart(Properties.Resources.POLICY_SECURITY_SAFE_SIM_LOCK_PIN_NEW, VALUE_NEW);
        }
    }
}

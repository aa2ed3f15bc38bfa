/*
 * Defines the iOS HTTP proxy policy for computers. GetContext gathers the enable flag and eight
 * proxy values into one BooleanPolicyContext and is handed to the policy page together with
 * PluginHttpProxyPanel. GetEnabledValue turns the flag into summary text, and WritePolicyTemplate
 * describes the same nine values to a template writer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS
{
    [PolicyPlugin(PolicyClass.Computer)]
    class HttpProxy : PolicyBase
    {
        const string ID = "{DF77145F-3EAC-4441-942C-DAC08A65ADD5}";
        const string VALUE_NAME = "EnableHttpProxy";
        const string VALUE_TYPE = "ProxyType";
        const string VALUE_SERVER = "ProxyServer";
        const string VALUE_PORT = "ProxyServerPort";
        const string VALUE_USER = "ProxyUsername";
        const string VALUE_PASSWORD = "ProxyPassword";
        const string VALUE_URL = "ProxyPACURL";
        const string VALUE_ALLOW_PAC = "ProxyPACFallbackAllowed";
        const string VALUE_ALLOW_BYPASS = "ProxyCaptiveLoginAllowed";

        public override string Id { get { return ID; } }
        public override string[] Category { get { return new[] { Properties.Resources.POLICY_CATEGORY_IOS }; } }
        public override string Title { get { return Properties.Resources.POLICY_IOS_HTTP_PROXY_TITLE; } }
        public override string PropertiesTitle { get { return Properties.Resources.POLICY_IOS_HTTP_PROXY_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return null; } }
        public override string LargeIcon { get { return null; } }

        /// <summary>
        /// The path is KEY_NAME_ROOT, a backslash, then EnableHttpProxy, so that string names both
        /// the subkey and the enable value.
        /// </summary>
        public override string KeyName { get { return String.Format("{0}\\{1}", KEY_NAME_ROOT, VALUE_NAME); } }

        public override IList GetPropertyPages()
        {
            return new List<API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginHttpProxyPanel(), this),
                new PluginExplainPage(Resx.GetString(() => Properties.Resources.POLICY_IOS_HTTP_PROXY_EXPLAIN))
            };
        }

        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            // VALUE_NAME takes the first place in this list, matching the index 0 that
            // GetEnabledValue reads.
            return new BooleanPolicyContext(regKey, VALUE_NAME, VALUE_TYPE, VALUE_SERVER, VALUE_PORT, VALUE_USER, VALUE_PASSWORD, VALUE_URL, VALUE_ALLOW_PAC, VALUE_ALLOW_BYPASS);
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            // The cast to bool? throws if the stored object is some other non-null type. Null
            // yields the not-configured text; otherwise the result is True or False, since the
            // culture argument does not change a bool's text.
            var boolValue = (bool?)context.GetValue(0);
            return boolValue == null ? 
                Properties.Resources.POLICY_SETTING_NOT_CONFIGURED : 
                boolValue.Value.ToString(CultureInfo.CurrentUICulture);
        }

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // The enable value goes to AddPolicy, followed by six string parts (type, server,
            // port, user, password, PAC URL) and two boolean parts, matching the names in
            // GetContext; the port is a string part. This explain text is the raw resource, while
            // the explain page passes it through Resx.GetString.
            writer.AddPolicy(Category, Title, KeyName, Properties.Resources.POLICY_IOS_HTTP_PROXY_EXPLAIN, VALUE_NAME)
                .AddStringPart(EscapeAccessKey(Properties.Resources.POLICY_IOS_HTTP_PROXY_VALUE_TYPE), VALUE_TYPE)
                .AddStringPart(EscapeAccessKey(Properties.Resources.POLICY_IOS_HTTP_PROXY_VALUE_SERVER), VALUE_SERVER)
                .AddStringPart(EscapeAccessKey(Properties.Resources.POLICY_IOS_HTTP_PROXY_VALUE_PORT), VALUE_PORT)
                .AddStringPart(EscapeAccessKey(Properties.Resources.POLICY_IOS_HTTP_PROXY_VALUE_USER), VALUE_USER)
                .AddStringPart(EscapeAccessKey(Properties.Resources.POLICY_IOS_HTTP_PROXY_VALUE_PASSWORD), VALUE_PASSWORD)
                .AddStringPart(EscapeAccessKey(Properties.Resources.POLICY_IOS_HTTP_PROXY_VALUE_URL), VALUE_URL)
                .AddBooleanPart(EscapeAccessKey(Properties.Resources.POLICY_IOS_HTTP_PROXY_VALUE_ALLOW_CONNECTION), VALUE_ALLOW_PAC)
                .AddBooleanPart(EscapeAccessKey(Properties.Resources.POLICY_IOS_HTTP_PROXY_VALUE_ALLOW_BYPASS), VALUE_ALLOW_BYPASS);
        }
    }
}

/*
 * Declares a computer-class restriction policy holding two yes/no registry settings under the
 * restrictions key: allowCamera and allowVideoConferencing. GetContext wraps the registry key in a
 * BooleanPolicyContext, with allowCamera as the main value and allowVideoConferencing as a further
 * one. The policy page receives GetContext as a delegate, and GetEnabledValue turns the context's
 * first value into display text. WritePolicyTemplate describes the same two value names as boolean
 * parts of a template entry.
 */
using System.Collections;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;
using System.Globalization;
using ZalmevikPropertyPage = Zalmevik.DirectControl.GroupPolicy.API.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AllowCamera : PolicyBase
    {
        const string VALUE_NAME = "allowCamera"; //allowed/not allowed to access camera

        const string FACETIME_VALUE_NAME = "allowVideoConferencing"; //allowed/not allowed to start video call

        public override string Id
        {
            get
            {
                return "{A1B5A34B-445B-4C05-A6B1-44381404F94F}";
            }
        }

        public override string[] Category
        {
            get
            {
                return new string[] { Resources.POLICY_CATEGORY_ROOT, Resources.POLICY_CATEGORY_RESTRICTIONS };
            }
        }

        public override string Title
        {
            get
            {
                return Resources.POLICY_RESTRICTIONS_ALLOW_CAMERA_TITLE;
            }
        }
        public override string PropertiesTitle
        {
            get
            {
                return Resources.POLICY_RESTRICTIONS_ALLOW_CAMERA_PROPERTIES_TITLE;
            }
        }

        public override string SmallIcon
        {
            get
            {
                return RestrictionsSettings_16x16;
            }
        }

        public override string LargeIcon
        {
            get
            {
                return RestrictionsSettings_32x32;
            }
        }

        public override string KeyName
        {
            get
            {
                return KEY_NAME_RESTRICTION;
            }
        }

        /// <summary>
        /// Returns two pages: a settings page and an explain page. The settings page builds its
        /// context by calling GetContext and edits it through the camera panel. The explain page
        /// shows the camera explain text.
        /// </summary>
        public override IList GetPropertyPages()
        {
            return new List<ZalmevikPropertyPage>()
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginAllowCamerPanel(), this),
                new PluginExplainPage(Resources.POLICY_RESTRICTIONS_ALLOW_CAMERA_EXPLAIN)                
            };
        }

        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            // allowCamera is passed as the main value name and allowVideoConferencing in the array
            // of further names, so both settings are read and written through one context.
            return new BooleanPolicyContext(regKey, VALUE_NAME, new string[] { FACETIME_VALUE_NAME });
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            // The cast expects index 0 to hold a bool or null. Null shows the not-configured text.
            // Otherwise Boolean.ToString gives True or False, because the culture argument does
            // not change a bool's text.
            bool? allowed = (bool?)context.GetValue(0);
            if (allowed == null)
            {
                return Resources.POLICY_SETTING_NOT_CONFIGURED;
            }
            return allowed.Value.ToString(CultureInfo.CurrentUICulture); 
        }

        public override string HelpPage
        {
            get
            {
                return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_CAMERA;
            }
        }

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // Each Add call returns the builder used by the next. The entry therefore gets a
            // camera part and then a video-conferencing part, keyed by the same value names
            // GetContext uses.
            writer.AddPolicy(
                Category,
                Title,
                KeyName,
                Resources.POLICY_RESTRICTIONS_ALLOW_CAMERA_EXPLAIN,
                null
                )
            .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_CAMERA_CAMERA_USE, VALUE_NAME, null)
            .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_CAMERA_FACETIME, FACETIME_VALUE_NAME, null);
        }
    }
}

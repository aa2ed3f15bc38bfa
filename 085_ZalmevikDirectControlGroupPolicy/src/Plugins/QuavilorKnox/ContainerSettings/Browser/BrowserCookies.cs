/*
 * Defines a Computer-class on/off policy for the Knox container browser's cookie setting, stored
 * as the SetCookiesSetting value under the Knox browser key. The boolean base class uses these
 * properties for its text, category and storage location.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Browser
{
    using Zalmevik.DirectControl.GroupPolicy.API;
    using System.Linq.Expressions;
    using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

    [PolicyPluginAttribute(Zalmevik.DirectControl.GroupPolicy.API.PolicyClass.Computer)]
    class BrowserCookies : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{0C9D6191-DBE2-4AFC-9FBB-60B339C5F565}"; }
        }

        public override string[] Category
        {
            // Files the policy under Knox, then container, then browser.
            get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER, Resources.POLICY_CATEGORY_BROWSER }; }
        }

        public override string Title
        {
            // Title and ExplainText go through Resx.GetString with an expression lambda, and the
            // other strings return resources directly.
            get { return Resx.GetString(() => Resources.POLICY_KNOX_BROWSER_COOKIES_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_BROWSER_COOKIES_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_KNOX_BROWSER_COOKIES_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_BROWSER; }
        }

        protected override string ValueName
        {
            // The policy's on/off value is stored in the registry under this name.
            get { return ("SetCookiesSetting"); }
        }
        
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_KNOX_BROWSER_COOKIES_EXPLAIN); }
        }
        
        public override string HelpPage
        {
            // The help page property returns the HelpPage constant shown here.
            get { return Util.HelpPage.GP_KNOX_PASSWD_AUTO_LOCK; }
        }


    }
}

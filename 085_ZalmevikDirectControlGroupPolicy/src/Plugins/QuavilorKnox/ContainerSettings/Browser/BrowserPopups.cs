/*
 * Defines a Computer-class on/off policy for the Knox container browser's pop-up setting, kept as
 * the SetPopupsSetting value under the Knox browser key. The boolean base class reads these
 * properties for display text, category and where the value lives.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Browser
{
    using Zalmevik.DirectControl.GroupPolicy.API;
    using System.Linq.Expressions;
    using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

    [PolicyPluginAttribute(Zalmevik.DirectControl.GroupPolicy.API.PolicyClass.Computer)]
    class BrowserPopups : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{7F945BB6-0AF6-4456-91D6-BC217485B386}"; }
        }

        public override string[] Category
        {
            // The category path runs from Knox to container to browser.
            get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER, Resources.POLICY_CATEGORY_BROWSER }; }
        }

        public override string Title
        {
            // The title and the explain text are resolved through Resx.GetString with an
            // expression lambda, unlike the other strings.
            get { return Resx.GetString(() => Resources.POLICY_KNOX_BROWSER_POPUPS_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_BROWSER_POPUPS_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_KNOX_BROWSER_POPUPS_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_BROWSER; }
        }

        protected override string ValueName
        {
            // This is the registry value name under KEY_NAME_KNOX_BROWSER that holds the on/off
            // setting.
            get { return ("SetPopupsSetting"); }
        }
        
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_KNOX_BROWSER_POPUPS_VALUE_EXPLAIN); }
        }
        
        public override string HelpPage
        {
            // The help page is the constant named for the pop-up setting.
            get { return Util.HelpPage.GP_KNOX_BROWSER_POPUPS_VALUE; }
        }

    }
}

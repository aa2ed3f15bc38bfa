/*
 * Supplies a device-class on/off policy under the Quavilor Knox container email category, with all
 * behaviour inherited from BooleanPolicyBase. Each member returns a constant: a fixed GUID Id,
 * resource strings for the titles, label and explanation, the shared KEY_NAME_KNOX_EMAIL key with
 * the value name "AccountAddition", and a help page id.
 */
using Microsoft.Win32;
using Zalmevik.DirectControl.GroupPolicy.API;
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Email
{
    [PolicyPlugin(PolicyClass.Device)]
    class AccountAddition : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{7F7800DC-081B-498C-8A59-63F96B27D283}"; }
        }

        public override string[] Category
        {
            // A new three-element array is built on every call, giving the category path from the
            // Knox root down to email.
            get { return new[] { Properties.Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Properties.Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER, Properties.Resources.POLICY_CATEGORY_EMAIL}; }
        }

        public override string Title
        {
            get { return Properties.Resources.POLICY_KNOX_EMAIL_ACCOUNT_ADDITION_TITLE; }
        }

       public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_KNOX_EMAIL_ACCOUNT_ADDITION_PROPERTIES_TITLE;}
        }

        public override string SmallIcon
        {
            // Null here means no icon is supplied, for either size.
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }
        
        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_KNOX_EMAIL_ACCOUNT_ADDITION_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_EMAIL; }
        }

        protected override string ValueName
        {
            get { return "AccountAddition"; }
        }

        protected override string ExplainText
        {
            get { return Properties.Resources.POLICY_KNOX_EMAIL_ACCOUNT_ADDITION_EXPLAIN; }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_ACCOUNT_ADDITION; }
        }
    }
}

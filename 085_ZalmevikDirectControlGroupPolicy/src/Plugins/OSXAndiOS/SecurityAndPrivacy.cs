/*
 * Defines a computer-scope boolean policy, shown under the combined OSX and iOS category, that
 * sets the value "sendDataToApple" in Software\Policies\Zalmevik\iOSSettings\SecurityAndPrivacy.
 * It overrides neither PropertiesTitle nor HelpPage, so both come from BooleanPolicyBase.
 */
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSXAndiOS
{
    [PolicyPlugin(PolicyClass.Computer)]
    class SecurityAndPrivacy : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{E134D952-F892-4BA5-B853-0585D21EBD31}"; }
        }

        public override string[] Category
        {
            get
            {
                return new string[] { Properties.Resources.POLICY_CATEGORY_OSX_AND_IOS };
            }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_SECURITY_AND_PRIVACY_TITLE); }
        }

        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }

        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_SECURITY_AND_PRIVACY_OSX_AND_IOS_SendDataToApple_LABEL; }
        }

        public override string KeyName
        {
            // Full path including the iOSSettings subkey, unlike the OSX restriction policies,
            // which share a base key constant.
            get { return @"Software\Policies\Zalmevik\iOSSettings\SecurityAndPrivacy"; }
        }

        protected override string ValueName
        {
            // Flag value written in this key; no other plugin shown uses it.
            get { return "sendDataToApple"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_SECURITY_AND_PRIVACY_OSX_AND_IOS_SendDataToApple_EXPLAIN); }
        }
    }
}

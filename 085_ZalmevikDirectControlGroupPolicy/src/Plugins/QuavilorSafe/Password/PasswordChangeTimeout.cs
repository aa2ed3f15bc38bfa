/*
 * Declares an integer computer policy stored as the PasswordChangeTimeout value under the password
 * key. It sits in the passcode category without the advanced level that the other two password
 * plugins use. The numeric base gets its bounds and default from the overrides here: at least 1,
 * at most int.MaxValue, and 30 by default.
 */
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswordChangeTimeout : NumericPolicyBase
    {
        #region properties
        public override string Id { get { return "{A97B7BFD-1D3A-4E02-9D69-377C0DE8FA06}"; } }

        public override string[] Category
        {
            get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_PASSCODE }; }
        }

        public override string Title { get { return Resources.POLICY_PASSWORD_SAFE_PasswordChangeTimeout_TITLE; } }

        public override string PropertiesTitle { get { return Resources.POLICY_PASSWORD_SAFE_PasswordChangeTimeout_PROPERTIES_TITLE; } }

        public override string SmallIcon { get { return @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico"; } }

        public override string LargeIcon { get { return @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico"; } }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_PASSWORD_SAFE_PasswordChangeTimeout_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_PASSWORD; }
        }

        protected override string ValueName { get { return "PasswordChangeTimeout"; } }

        protected override string ExplainText { get { return Resources.POLICY_PASSWORD_SAFE_PasswordChangeTimeout_EXPLAIN; } }

        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_PasswordChangeTimeout; } }

        /// <summary>
        /// With int.MaxValue as the top, the reported range is 1 to 2147483647, so the lower bound
        /// is the only limit below the Int32 ceiling.
        /// </summary>
        protected override int Maximum { get { return int.MaxValue; } }

        protected override int Minimum { get { return 1; } }

        /// <summary>
        /// 30 lies inside the 1 to int.MaxValue range reported above; a new default must stay at 1
        /// or more.
        /// </summary>
        protected override int Default { get { return DEFAULT; } }

        private const int DEFAULT = 30;

        #endregion
    }
}

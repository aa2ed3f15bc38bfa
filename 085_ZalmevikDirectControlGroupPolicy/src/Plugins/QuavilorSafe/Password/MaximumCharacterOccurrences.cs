/*
 * Declares an integer computer policy stored as the MaximumCharacterOccurrences value under the
 * password key, filed under the advanced passcode category. The numeric base takes its limits from
 * Minimum, Maximum and Default, which give a range of 1 to 16 with 3 as the default. HelpPage
 * supplies its help link.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Password
{
	[PolicyPlugin(PolicyClass.Computer)]
	class MaximumCharacterOccurrences : NumericPolicyBase
	{
		#region properties
		public override string Id { get { return "{E6D6BDAD-EE3B-4FB4-989F-BBB15F19193A}"; } }

		public override string[] Category
		{
			get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_PASSCODE, Resources.POLICY_CATEGORY_ADVANCED_PASSCODE }; }
		}

		public override string Title { get { return Resources.POLICY_PASSWORD_SAFE_MaximumCharacterOccurrences_TITLE; } }

		public override string PropertiesTitle { get { return Resources.POLICY_PASSWORD_SAFE_MaximumCharacterOccurrences_PROPERTIES_TITLE; } }

		public override string SmallIcon { get { return @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico"; } }

		public override string LargeIcon { get { return @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico"; } }

		protected override string ValueLabel
		{
			get { return Resources.POLICY_PASSWORD_SAFE_MaximumCharacterOccurrences_VALUE_LABEL; }
		}

		public override string KeyName
		{
			get { return KEY_NAME_SAFE_PASSWORD; }
		}

		protected override string ValueName { get { return "MaximumCharacterOccurrences"; } }

		protected override string ExplainText { get { return Resources.POLICY_PASSWORD_SAFE_MaximumCharacterOccurrences_EXPLAIN; } }

        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_MaximumCharacterOccurrences; } }

        /// <summary>
        /// Bounds come from the private constants below. Default (3) lies inside 1 to 16, so
        /// changing either bound needs a check that the default still fits.
        /// </summary>
        protected override int Maximum { get { return MAX_LENGTH; } }

        protected override int Minimum { get { return MIN_LENGTH; } }

        protected override int Default { get { return DEFAULT; } }

		/// <summary>
		/// Upper bound returned through Maximum; MIN_LENGTH and DEFAULT below feed Minimum and
		/// Default the same way.
		/// </summary>
		private const int MAX_LENGTH = 16;

		private const int MIN_LENGTH = 1;

		private const int DEFAULT = 3;

		#endregion
	}
}

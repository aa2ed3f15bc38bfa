/*
 * Declares the on/off setting stored as AllowAudioRecord under KEY_NAME_SAFE_RESTRICTION, shown in
 * the product and restrictions categories. All members are constant overrides of
 * BooleanPolicyBase, so the class carries no state of its own.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class AllowAudioRecord : BooleanPolicyBase
    {
        public override string Id       { get { return "{D6AA9AB3-B22A-4583-94A9-5BAE3DD2DA8B}"; } }
        /// <summary>
        /// A new two-element array is built on every get: first the shared product category, then
        /// the restrictions group. Every class in the Restructions folder returns this same pair,
        /// which keeps them grouped together.
        /// </summary>
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_RESTRICTIONS }; } }
        public override string Title    { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_AUDIO_RECORD_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_AUDIO_RECORD_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return RestrictionsSettings_16x16; } }
        public override string LargeIcon { get { return RestrictionsSettings_32x32; } }
        protected override string ValueLabel { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_AUDIO_RECORD_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_SAFE_RESTRICTION; } }
        /// <summary>
        /// This is a literal, not derived from the class name. Renaming the class leaves the stored
        /// value name as it is, while editing this string changes which value the setting maps to.
        /// </summary>
        protected override string ValueName { get { return "AllowAudioRecord"; } }
        protected override string ExplainText { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_AUDIO_RECORD_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_ALLOW_AUDIO_RECORD; } }
    }
} 

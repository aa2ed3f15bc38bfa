/*
 * Defines one on/off policy setting whose value is stored as AllowAndroidBeam under the shared
 * safe-restriction key, tagged for the computer role. Every member is a read-only override of
 * BooleanPolicyBase that returns a constant or a Resources string, so the class holds no state and
 * needs no call order. Display text lives in Resources, so editing wording there changes nothing
 * in code.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class AllowAndroidBeam : BooleanPolicyBase
    {
        /// <summary>
        /// Fixed GUID string. Each class in this document returns a different one, so a copy of
        /// this file made for a new setting needs a fresh value.
        /// </summary>
        public override string Id       { get { return "{593D8B83-E764-49AC-9FEB-47BC513B7CA8}"; } }
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_RESTRICTIONS }; } }
        public override string Title    { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_ANDROID_BEAM_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_ANDROID_BEAM_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return RestrictionsSettings_16x16; } }
        public override string LargeIcon { get { return RestrictionsSettings_32x32; } }
        protected override string ValueLabel { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_ANDROID_BEAM_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_SAFE_RESTRICTION; } }
        protected override string ValueName { get { return "AllowAndroidBeam"; } }
        protected override string ExplainText { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_ANDROID_BEAM_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_ALLOW_ANDROID_BEAM; } }
    }
}

/*
 * Defines four on/off roaming settings: voice calls, data, push and sync. Each stores its value
 * under KEY_NAME_SAFE_ROAMING with a value name equal to its class name. The classes are identical
 * in shape and differ only in GUID, resource keys, value name and help page. Unlike the
 * restriction, VPN and Wi-Fi settings, they return null for both icons. All members are constant
 * overrides of BooleanPolicyBase, so no state is shared between the four.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Roaming
{
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class RoamingVoiceCallsEnabled : BooleanPolicyBase
    {
        /// <summary>
        /// Each of the four classes in this file has its own GUID. A new roaming class added here
        /// needs another distinct value.
        /// </summary>
        public override string Id       { get { return "{B04EB99E-E076-45B4-BBA8-220EE7F72B0E}"; } }
        /// <summary>
        /// The second category entry is POLICY_CATEGORY_ROAMING, which places all four classes in
        /// this file in a roaming group under the same product category.
        /// </summary>
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_ROAMING }; } }
        public override string Title    { get { return Resources.POLICY_ROAMING_SAFE_RoamingVoiceCallsEnabled_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_ROAMING_SAFE_RoamingVoiceCallsEnabled_PROPERTIES_TITLE; } }
        /// <summary>
        /// Both icon properties return null in every roaming class, while the other files return
        /// named icon constants. This null is what callers of SmallIcon and LargeIcon receive for
        /// these settings.
        /// </summary>
        public override string SmallIcon { get { return null; } }
        public override string LargeIcon { get { return null; } }
        protected override string ValueLabel { get { return Resources.POLICY_ROAMING_SAFE_RoamingVoiceCallsEnabled_VALUE_LABEL; } }
        /// <summary>
        /// KEY_NAME_SAFE_ROAMING is shared by all four classes, so their value names must stay
        /// distinct to keep the four settings apart under one key.
        /// </summary>
        public override string KeyName { get { return KEY_NAME_SAFE_ROAMING; } }
        protected override string ValueName { get { return "RoamingVoiceCallsEnabled"; } }
        protected override string ExplainText { get { return Resources.POLICY_ROAMING_SAFE_RoamingVoiceCallsEnabled_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_RoamingVoiceCallsEnabled; } }
    }


    /// <summary>
    /// Roaming data setting stored as RoamingDataEnabled under the roaming key, built exactly like
    /// the voice-call class above apart from its GUID, resources and help page.
    /// </summary>
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class RoamingDataEnabled : BooleanPolicyBase
    {
        public override string Id       { get { return "{711467A8-BA51-423E-BD30-7E008B8FA179}"; } }
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_ROAMING }; } }
        public override string Title    { get { return Resources.POLICY_ROAMING_SAFE_RoamingDataEnabled_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_ROAMING_SAFE_RoamingDataEnabled_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return null; } }
        public override string LargeIcon { get { return null; } }
        protected override string ValueLabel { get { return Resources.POLICY_ROAMING_SAFE_RoamingDataEnabled_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_SAFE_ROAMING; } }
        protected override string ValueName { get { return "RoamingDataEnabled"; } }
        protected override string ExplainText { get { return Resources.POLICY_ROAMING_SAFE_RoamingDataEnabled_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_RoamingDataEnabled; } }
    }


    /// <summary>
    /// Roaming push setting stored as RoamingPushEnabled under the roaming key, with null icons and
    /// its own help page constant.
    /// </summary>
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class RoamingPushEnabled : BooleanPolicyBase
    {
        public override string Id       { get { return "{CAB98048-D466-47ED-A513-F9A9252D088C}"; } }
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_ROAMING }; } }
        public override string Title    { get { return Resources.POLICY_ROAMING_SAFE_RoamingPushEnabled_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_ROAMING_SAFE_RoamingPushEnabled_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return null; } }
        public override string LargeIcon { get { return null; } }
        protected override string ValueLabel { get { return Resources.POLICY_ROAMING_SAFE_RoamingPushEnabled_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_SAFE_ROAMING; } }
        protected override string ValueName { get { return "RoamingPushEnabled"; } }
        protected override string ExplainText { get { return Resources.POLICY_ROAMING_SAFE_RoamingPushEnabled_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_RoamingPushEnabled; } }
    }


    /// <summary>
    /// Roaming sync setting stored as RoamingSyncEnabled under the roaming key. It is the last of
    /// the four identical-pattern roaming classes.
    /// </summary>
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class RoamingSyncEnabled : BooleanPolicyBase
    {
        public override string Id       { get { return "{6E9056AC-4168-44FD-9B0A-33DF39D3CE3E}"; } }
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_ROAMING }; } }
        public override string Title    { get { return Resources.POLICY_ROAMING_SAFE_RoamingSyncEnabled_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_ROAMING_SAFE_RoamingSyncEnabled_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return null; } }
        public override string LargeIcon { get { return null; } }
        protected override string ValueLabel { get { return Resources.POLICY_ROAMING_SAFE_RoamingSyncEnabled_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_SAFE_ROAMING; } }
        protected override string ValueName { get { return "RoamingSyncEnabled"; } }
        protected override string ExplainText { get { return Resources.POLICY_ROAMING_SAFE_RoamingSyncEnabled_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_RoamingSyncEnabled; } }
    }
}

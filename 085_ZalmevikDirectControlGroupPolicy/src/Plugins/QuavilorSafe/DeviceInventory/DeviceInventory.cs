/*
 * Declares four computer-level policies that all keep their values under the inherited
 * KEY_NAME_SAFE_DEVICEINVENTORY key. Three are on/off switches built on BooleanPolicyBase. The
 * fourth is a whole-number setting built on NumericPolicyBase with a fixed range. Every class only
 * supplies IDs, resource text, key and value names and help pages; the base classes do the
 * reading, writing and editing.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.DeviceInventory
{
    /// <summary>
    /// On/off policy stored as the value "CallingCaptureEnabled" under the device inventory key.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class CallingCaptureEnabled : BooleanPolicyBase
    {
        #region Registry
        public override string Id
        {
            get { return "{85FCEC8A-D4EF-4F5B-BB35-4FDB210488E7}"; }
        }

        /// <summary>
        /// The category path runs from outer to inner, so this policy shows under the Quavilor SAFE
        /// node and then Device Inventory.
        /// </summary>
        public override string[] Category
        {
            get { return new string[] { UI.Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_DEVICEINVENTORY }; }
        }

        public override string Title
        {
            get { return Resources.POLICY_WIFI_SAFE_CallingCaptureEnabled_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_WIFI_SAFE_CallingCaptureEnabled_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_WIFI_SAFE_CallingCaptureEnabled_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // The key is shared by all four policies in this file, so only the value names keep
            // their settings apart.
            get { return KEY_NAME_SAFE_DEVICEINVENTORY; }
        }
        protected override string ValueName
        {
            get { return "CallingCaptureEnabled"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_WIFI_SAFE_CallingCaptureEnabled_EXPLAIN; }
        }

        public override string HelpPage
        {
            // The type name is written out in full because a bare HelpPage inside this class names
            // the string property itself. No using directive for Util is present in this file
            // either.
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_CallingCaptureEnabled; }
        }
        #endregion
    }

    /// <summary>
    /// Numeric policy stored as the value "DataUsageTimer", with an editor range set in the
    /// boundary region below.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class DataUsageTimer : NumericPolicyBase
    {
        #region Registry
        public override string Id
        {
            get { return "{BC848EC2-7446-4ECA-A8FF-3774EB3E8ABA}"; }
        }

        public override string[] Category
        {
            get { return new string[] { UI.Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_DEVICEINVENTORY }; }
        }

        public override string Title
        {
            get { return Resources.POLICY_WIFI_SAFE_DataUsageTimer_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_WIFI_SAFE_DataUsageTimer_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_WIFI_SAFE_DataUsageTimer_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_DEVICEINVENTORY; }
        }
        protected override string ValueName
        {
            get { return "DataUsageTimer"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_WIFI_SAFE_DataUsageTimer_EXPLAIN; }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_DataUsageTimer; }
        }
        #endregion

        #region Numeric boundary
        /// <summary>
        /// NumericPolicyBase receives the bounds 1 to 60. For example, 30 lies inside the range,
        /// while 0 or 61 fall outside it.
        /// </summary>
        protected override int Maximum
        {
            get { return 60; }
        }

        protected override int Minimum
        {
            get { return 1; }
        }

        /// <summary>
        /// The default is 1, the same as Minimum, so a newly enabled policy begins at the lowest
        /// allowed value.
        /// </summary>
        protected override int Default
        {
            get { return 1; }
        }
        #endregion
    }

    /// <summary>
    /// On/off policy stored as the value "DataCallStatisticsEnabled" in the shared device inventory
    /// key.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class DataCallStatisticsEnabled : BooleanPolicyBase
    {
        #region Registry
        public override string Id
        {
            get { return "{4811EB8D-3D65-4241-96AC-474CDC056FD1}"; }
        }

        public override string[] Category
        {
            get { return new string[] { UI.Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_DEVICEINVENTORY }; }
        }

        public override string Title
        {
            get { return Resources.POLICY_WIFI_SAFE_DataCallStatisticsEnabled_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_WIFI_SAFE_DataCallStatisticsEnabled_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_WIFI_SAFE_DataCallStatisticsEnabled_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_DEVICEINVENTORY; }
        }

        protected override string ValueName
        {
            get { return "DataCallStatisticsEnabled"; }
        }

        protected override string ExplainText
        {
            get { return Resources.POLICY_WIFI_SAFE_DataCallStatisticsEnabled_EXPLAIN; }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_DataCallStatisticsEnabled; }
        }
        #endregion
    }

    /// <summary>
    /// On/off policy stored as the value "WifiStatisticEnabled" in the shared device inventory key.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class WifiStatisticEnabled : BooleanPolicyBase
    {
        #region Registry
        public override string Id
        {
            get { return "{F4C93B50-D1DC-46E4-A5EA-2090FFB9482C}"; }
        }

        public override string[] Category
        {
            get
            {
                // Here the first category entry is written with the unqualified Resources. The
                // other three classes in this file spell it UI.Properties.Resources.
                return new string[]
                {
                    Resources.POLICY_CATEGORY_QUAVILOR_SAFE,
                    Resources.POLICY_CATEGORY_DEVICEINVENTORY
                };
            }
        }

        public override string Title
        {
            get { return Resources.POLICY_WIFI_SAFE_WifiStatisticEnabled_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_WIFI_SAFE_WifiStatisticEnabled_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_WIFI_SAFE_WifiStatisticEnabled_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_SAFE_DEVICEINVENTORY; }
        }

        protected override string ValueName
        {
            get { return "WifiStatisticEnabled"; }
        }

        protected override string ExplainText
        {
            get { return Resources.POLICY_WIFI_SAFE_WifiStatisticEnabled_EXPLAIN; }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_WifiStatisticEnabled; }
        }
        #endregion
    }
}

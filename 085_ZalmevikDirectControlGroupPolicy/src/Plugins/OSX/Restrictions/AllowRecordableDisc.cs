/*
 * Registers a computer-side macOS media restriction for recordable CDs and DVDs under the shared
 * OSX restriction key. It stores four boolean values as two pairs, an allow value followed by its
 * ReqAuth value for CD and then the same for DVD. GetContext hands these four names to a
 * BooleanPolicyContext for the property page. GetEnabledValue reads only the first one, the CD
 * allow value. WritePolicyTemplate writes the four names in the same order, giving the CD and DVD
 * allow values their own labels.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AllowRecordableDisc : PolicyBase
    {
        private const string ID = "{16550C32-5D14-45FB-B11D-71E962AD8DAD}";

        #region ValueName

        /// <summary>
        /// First name in GetContext, so it is index 0 and alone decides the summary text.
        /// </summary>
        private const string VALUE_RECORDABLE_CD = "mediaAllowRecordableCD";

        private const string VALUE_RECORDABLE_CD_REQ_AUTH = "mediaRecordableCDReqAuth";

        private const string VALUE_RECORDABLE_DVD = "mediaAllowRecordableDVD";

        /// <summary>
        /// Fourth name. The pairing, each allow value followed by its ReqAuth value, is the same in
        /// GetContext and in the template.
        /// </summary>
        private const string VALUE_RECORDABLE_DVD_REQ_AUTH = "mediaRecordableDVDReqAuth";

        #endregion

        #region Properties


        public override string Id => ID;


        /// <summary>
        /// A new category path array is built on every read, which places this policy with the
        /// other media restrictions.
        /// </summary>
        public override string[] Category => new[] { Resources.POLICY_CATEGORY_OSX, Resources.POLICY_CATEGORY_RESTRICTIONS, Resources.POLICY_CATEGORY_RESTRICTIONS_MEDIA };


        public override string Title => Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_TITLE);


        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_PROPERTIES_TITLE;


        public override string SmallIcon => RestrictionsSettings_16x16;


        public override string LargeIcon => RestrictionsSettings_32x32;


        #endregion

        #region IPolicy


        public override string KeyName => KEY_NAME_OSX_RESTRICTION;


        /// <summary>
        /// Uses the same PluginAllowDiskMediaAccessPanel as the DVD plugin and passes it a single
        /// label, although four values are stored.
        /// </summary>
        public override IList GetPropertyPages()
        {
            return new List<Zalmevik.DirectControl.GroupPolicy.API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginAllowDiskMediaAccessPanel(Resources.POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_VALUE_LABEL), this),
                new PluginExplainPage(Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_EXPLAIN))
            };
        }


        /// <summary>
        /// Order sets the indexes: CD allow 0, CD ReqAuth 1, DVD allow 2, DVD ReqAuth 3.
        /// </summary>
        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            return new BooleanPolicyContext(regKey, VALUE_RECORDABLE_CD, VALUE_RECORDABLE_CD_REQ_AUTH, VALUE_RECORDABLE_DVD, VALUE_RECORDABLE_DVD_REQ_AUTH);
        }


        /// <summary>
        /// The summary reflects only the CD allow value. For example, CD false with DVD true gives
        /// "False", and a missing CD value gives the not-configured text even when the DVD values
        /// are set.
        /// </summary>
        protected override string GetEnabledValue(PolicyContext context)
        {
            // The cast accepts only a boxed bool or null at index 0; any other type throws
            // InvalidCastException.
            bool? value = (bool?)context.GetValue(0);
            if (value == null)
            {
                return Resources.POLICY_SETTING_NOT_CONFIGURED;
            }

            return value.Value.ToString(CultureInfo.CurrentUICulture);
        }


        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_RECORDABLE_DISC;


        /// <summary>
        /// Four boolean parts in the GetContext order. Both ReqAuth parts use the same shared
        /// label, and only the preceding CD or DVD label tells them apart.
        /// </summary>
        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            writer.AddPolicy(Category, Title, KeyName, Resources.POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_EXPLAIN, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_VALUE_LABEL_CD, VALUE_RECORDABLE_CD, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_ACCESS_REQ_AUTH, VALUE_RECORDABLE_CD_REQ_AUTH, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_RECORDABLE_DISC_VALUE_LABEL_DVD, VALUE_RECORDABLE_DVD, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_ACCESS_REQ_AUTH, VALUE_RECORDABLE_DVD_REQ_AUTH, null);
        }


        #endregion

    }
}

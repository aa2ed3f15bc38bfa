/*
 * Abstract base for policies that hold a list of strings under a subkey. GetPropertyPages
 * configures a PluginListPanel from the virtual members, and GetContext wraps the root key and the
 * subkey in the nested Context. Context loads the list once, and on every state change it clears
 * the stored items before delegating to the subclass's StoreValues. Enable checks and disabling go
 * through InternalCheckPolicyEnabled and InternalSetPolicyDisable. These first save the base
 * context's own method in a field, so the overridable CheckPolicyEnabled and SetPolicyDisabled can
 * fall back to it.
 */
#region Class ListPolicyBase

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
    internal abstract class ListPolicyBase : PolicyBase
    {
        #region Fields

        /// <summary>
        /// Used by GetIndex to split a value name from its numeric suffix.
        /// </summary>
        protected const char SEPARATOR = '_';

        /// <summary>
        /// Set by InternalCheckPolicyEnabled just before each check; the default CheckPolicyEnabled
        /// invokes it, so that method relies on being reached through the Internal method.
        /// </summary>
        private Func<Boolean?> m_baseCheckPolicyEnabled = null;
        private Action m_baseSetPolicyDisable = null;

        #endregion

        #region Protected virtual

        protected abstract string SubKeyName { get; }

        protected abstract String ExplainText { get; }

        protected abstract String ValueLabel { get; }

        protected abstract String ValueName { get; }

        protected abstract PluginListItemDialog GetItemDialog();

        protected abstract IEnumerable<String> LoadValues
            (RegistryKey regKey, RegistryKey rootKey);

        protected abstract void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<String> values);

        protected abstract void ClearValues(RegistryKey regKey, RegistryKey rootKey);

        protected virtual Boolean CanReorderItems
        {
            get { return false; }
        }

        /// <summary>
        /// The default order is String.CompareTo on the whole item string, which is a
        /// culture-sensitive comparison.
        /// </summary>
        protected virtual Func<String, String, int> ItemSorter
        {
            get { return SortItems; }
        }

        static int SortItems(string value1, string value2)
        {
            return value1.CompareTo(value2);
        }

        protected virtual String SelectionLabel
        {
            get { return null; }
        }

        protected virtual PluginCustomPanel GetPluginCustomPanel()
        {
            return null;
        }


        protected virtual Dictionary<String, String> SelectionValues
        {
            get { return null; }
        }

        protected virtual PluginEnablePanel GetSingleItemPanel()
        {
            return null;
        }

        protected virtual String EmptyErrorMsg
        {
            get { return null; }
        }

        protected virtual Boolean ValidateListData(ListView list)
        {
            return true;
        }

        #endregion

        #region Overrides of PolicyBase

        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_ROOT }; }
        }

        public override IList GetPropertyPages()
        {
            // GetSingleItemPanel is passed as a delegate, so the panel can create it when needed,
            // whereas the item dialog and custom panel are created here once.
            PluginListPanel panel = new PluginListPanel(ValueLabel, GetItemDialog(), GetSingleItemPanel, GetPluginCustomPanel(), EmptyErrorMsg)
            {
                CanMoveUpDown = CanReorderItems,
                ItemSorter = ItemSorter,
                SelectionLabel = SelectionLabel,
                SelectionValues = SelectionValues,
                VaildateListData = ValidateListData,
            };

            return new List<API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, panel, this),
                new PluginExplainPage(ExplainText)
            };
        }

        protected static RegistryKey GetRegistryKey(RegistryKey regkey, string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                return regkey;
            }

            return regkey.OpenSubKey(keyName, true) ?? regkey.CreateSubKey(keyName);
        }

        protected override PolicyContext GetContext(RegistryKey regkey)
        {
            RegistryKey subReg = GetRegistryKey(regkey, SubKeyName);

            // Context keeps the root key for the subclass hooks, while the base context reads and
            // writes the subkey.
            return new Context(this, regkey, subReg);
        }

        private sealed class Context : EnablePolicyContext
        {
            private readonly ListPolicyBase m_policy;
            private readonly RegistryKey m_rootKey;
            private readonly string[] m_values;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="policy">Policy</param>
            /// <param name="regKey">Registry key</param>
            public Context(ListPolicyBase policy, RegistryKey rootKey, RegistryKey regKey)
                : base(regKey, policy.ValueName)
            {
                m_policy = policy;
                m_rootKey = rootKey;
                // Loaded once with ToArray, so Count and GetValue reflect the registry when the
                // context was built, not later writes.
                m_values = policy.LoadValues(regKey, m_rootKey).ToArray();
            }

            public int Count
            {
                get { return m_values.Length; }
            }

            public override bool? CheckPolicyEnabled()
            {
                // Hands over the base implementation as the fallback the subclass can call.
                return m_policy.InternalCheckPolicyEnabled(RegistryKey, m_rootKey, base.CheckPolicyEnabled);
            }

            public override void SetNotConfigured()
            {
                m_policy.ClearValues(RegistryKey, m_rootKey);
                base.SetNotConfigured();
            }

            public override void SetEnabled(params object[] values)
            {
                // Old items go first. Then the delete-all marker is written and the base enable
                // state is set without values. Only after that are the string entries among the
                // given values stored; any non-string entries are dropped by OfType.
                m_policy.ClearValues(RegistryKey, m_rootKey);
                RegistryKey.SetValue(DELETE_ALL_VALUE_NAME, " ");
                base.SetEnabled();
                m_policy.StoreValues(RegistryKey, m_rootKey, values.OfType<string>());
            }

            public override void SetDisabled()
            {
                m_policy.ClearValues(RegistryKey, m_rootKey);
                // Items are cleared before the subclass decides how to disable; the default path
                // ends in the base SetDisabled through this lambda.
                m_policy.InternalSetPolicyDisable(RegistryKey, m_rootKey, () =>
                {
                    base.SetDisabled();
                });
            }

            public override object GetValue(int index = 0)
            {
                // Returns null at or past the end, e.g. GetValue(0) on an empty list.
                if (index >= m_values.Length)
                {
                    return null;
                }

                return m_values[index];
            }

            public override bool Validate()
            {
                // Short-circuits in order: base validation, then the parameterless hook, then the
                // registry-aware hook.
                return base.Validate()
                    && m_policy.Validate()
                    && m_policy.Validate(RegistryKey, m_rootKey);
            }
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            Context c = (Context)context;
            int count = c.Count;
            String value1;

            // Zero and one both use the singular text; e.g. a count of 3 formats the plural text
            // with 3.
            if (count > 1)
            {
                value1 = String.Format(Resources.POLICY_VALUE_LIST_ITEMS, count);
            }
            else
            {
                value1 = String.Format(Resources.POLICY_VALUE_LIST_ITEM, count);
            }


            return value1;
        }

        protected Boolean? InternalCheckPolicyEnabled(
            RegistryKey regKey, RegistryKey rootKey,
            Func<Boolean?> baseFunc)
        {
            m_baseCheckPolicyEnabled = baseFunc;
            return CheckPolicyEnabled(regKey, rootKey);
        }

        protected void InternalSetPolicyDisable(
            RegistryKey regKey,
            RegistryKey rootKey,
            Action baseFunc)
        {
            m_baseSetPolicyDisable = baseFunc;
            SetPolicyDisabled(regKey, rootKey);
        }

        protected virtual Boolean Validate()
        {
            return true;
        }

        protected virtual Boolean Validate(RegistryKey regKey, RegistryKey rootKey)
        {
            return true;
        }

        protected virtual Boolean? CheckPolicyEnabled(
            RegistryKey regKey, RegistryKey rootKey)
        {
            return m_baseCheckPolicyEnabled();
        }

        protected virtual void SetPolicyDisabled(
            RegistryKey regKey, RegistryKey rootKey)
        {
            m_baseSetPolicyDisable();
        }

        /// <summary>
        /// Takes the part after the last separator: "Item_12" gives 12, while "Item_x" and "Item_"
        /// give -1. A name without the separator is parsed whole.
        /// </summary>
        protected static int GetIndex(String value)
        {
            String index = value.Split(SEPARATOR).LastOrDefault();
            int result = -1;
            if (!String.IsNullOrEmpty(index))
            {
                if (!int.TryParse(index, out result))
                {
                    result = -1;
                }
            }

            return result;
        }

        protected static bool CheckIsEnabled(RegistryKey key, String valueName)
        {
            // True only when the stored value is the int 1; a missing value reads as 0, and a
            // string "1" is not an int, so both give false.
            object v = key.GetValue(valueName, 0);
            return v is int && (int)v == 1;
        }

        #endregion

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // The path names the same subkey GetContext opens, and ValueName is given as the
            // policy's value name.
            writer.AddPolicy(
                Category,
                Title,
                KeyName + @"\" + SubKeyName,
                ExplainText,
                ValueName)
                .AddListPart(ValueLabel, null, null);
        }
    }
}
#endregion

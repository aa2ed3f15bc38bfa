using System;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Panel to edit the booelan list
    /// </summary>
    public class PluginBooleanListPanel : PluginEnablePanel
    {
        private IContainer components;
        private CheckedListBox m_genericItems;
        private Button m_enableAll;
        private Button m_enableNone;

        /// <summary>
        /// Create a boolean list editor UI
        /// </summary>
        /// <param name="items">A String ARRAY to fill multiple check box.</param>
        public PluginBooleanListPanel(string[] items)
        {
            InitializeComponent();
            // Every item starts checked until LoadData replaces the states.
            this.m_genericItems.Items.AddRange(items);
            for (int i = 0; i < m_genericItems.Items.Count; i++)
            {
                 m_genericItems.SetItemChecked(i, true);
            }

        }

        /// <summary>
        /// Load data from the policy context into the UI
        /// </summary>
        /// <param name="context"></param>
        internal override void LoadData(PolicyContext context)
        {
            // Item i reads value i + 1. A missing value unchecks the item rather than keeping the
            // default check.
            for (int i = 0; i < m_genericItems.Items.Count; i++)
            {
                var value = context.GetValueAsBoolean(i + 1);
                if (value.HasValue)
                {
                    this.m_genericItems.SetItemChecked(i, value.Value);
                }
                else
                {
                    this.m_genericItems.SetItemChecked(i, false);
                }

            }
        }

        /// <summary>
        /// Apply UI data to the policy context
        /// </summary>
        /// <param name="context"></param>
        internal override void ApplyData(PolicyContext context)
        {
            // One entry per item, in item order; unchecked items stay false. For example, 3 items
            // with 0 and 2 checked give [true, false, true].
            var selected = new bool[this.m_genericItems.Items.Count];
            Array.Clear(selected, 0, selected.Length);
            foreach (var index in this.m_genericItems.CheckedIndices)
            {
                // CheckedIndices yields objects, so each index is cast back to int.
                selected[(int)index] = true;
            }
            // Copying into object[] boxes each bool, because SetEnabled takes object values.
            var output = new object[selected.Length];
            selected.CopyTo(output, 0);
            context.SetEnabled(output);
        }

        /// <summary>
        /// Action for check all UI items.
        /// </summary>
        /// <param name="sender">Event occurs object.</param>
        /// <param name="e">Arguments.</param>
        private void EnableAllItems(object sender, EventArgs e)
        {
            for (int i = 0; i < m_genericItems.Items.Count; i++)
            {
                this.m_genericItems.SetItemChecked(i, true);
            }
            // Also raised after the loop, for when no item changed.
            this.OnChanged(sender, e);
        }

        /// <summary>
        /// Action for uncheck all UI items.
        /// </summary>
        /// <param name="sender">Event occurs object.</param>
        /// <param name="e">Arguments.</param>
        private void EnableNoneItmes(object sender, EventArgs e)
        {
            for (int i = 0; i < m_genericItems.Items.Count; i++)
            {
                this.m_genericItems.SetItemChecked(i, false);
            }
            this.OnChanged(sender, e);
        }

        /// <summary>
        /// Selected item changed
        /// </summary>
        /// <param name="sender">Event occurs object.</param>
        /// <param name="e">Arguments.</param>
        private void SelectedItemChanged(object sender, EventArgs e)
        {
            // Wired to ItemCheck, not to SelectedIndexChanged.
            this.OnChanged(sender, e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(PluginBooleanListPanel));
            this.m_genericItems = new CheckedListBox();
            this.m_enableAll = new Button();
            this.m_enableNone = new Button();
            this.SuspendLayout();
            // 
            // m_genericItems
            // 
            this.m_genericItems.CheckOnClick = true;
            this.m_genericItems.FormattingEnabled = true;
            resources.ApplyResources(this.m_genericItems, "m_genericItems");
            this.m_genericItems.Name = "m_genericItems";
            this.m_genericItems.ItemCheck += new ItemCheckEventHandler(this.SelectedItemChanged);
            // 
            // m_enableAll
            // 
            resources.ApplyResources(this.m_enableAll, "m_enableAll");
            this.m_enableAll.Name = "m_enableAll";
            this.m_enableAll.UseVisualStyleBackColor = true;
            this.m_enableAll.Click += new EventHandler(this.EnableAllItems);
            // 
            // m_enableNone
            // 
            resources.ApplyResources(this.m_enableNone, "m_enableNone");
            this.m_enableNone.Name = "m_enableNone";
            this.m_enableNone.UseVisualStyleBackColor = true;
            this.m_enableNone.Click += new EventHandler(this.EnableNoneItmes);
            // 
            // PluginBooleanListPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_enableNone);
            this.Controls.Add(this.m_enableAll);
            this.Controls.Add(this.m_genericItems);
            this.Name = "PluginSecurityAndPrivacyPanel";
            this.ResumeLayout(false);
        }
    }
}

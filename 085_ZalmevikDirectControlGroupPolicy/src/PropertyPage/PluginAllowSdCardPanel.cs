/*
 * Edits the SD card policy with two check boxes: one allows the card and a nested one allows
 * writing to it. LoadData reads both values from the PolicyContext. ValueChanged enables the write
 * box only while the card is allowed. ApplyData passes the checked state back through SetEnabled.
 */
using System;
using Zalmevik.DirectControl.GroupPolicy.Api.Policies;
using System.Windows.Forms;

using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

using System.ComponentModel;
using System.Drawing;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    using CheckBox = System.Windows.Forms.CheckBox;
    public class PluginAllowSdCardPanel : PluginEnablePanel
    {
        private IContainer components;
        private CheckBox m_write;
        private CheckBox m_allowed;

        public PluginAllowSdCardPanel() : base()
        {
            InitializeComponent();
        }

        internal override void LoadData(PolicyContext context)
        {
            bool? allowed = context.GetValueAsBoolean((int)SafeMdmPolicy.AllowSDCard.Enabled);
            bool? write = context.GetValueAsBoolean((int)SafeMdmPolicy.AllowSDCard.Write);
            SetCheckBox(m_allowed, allowed);
            // The stored write value is loaded only when the card is explicitly allowed; if the
            // value is null or false, this method leaves m_write untouched.
            if (allowed.HasValue && allowed.Value)
            {
                SetCheckBox(m_write, write);
            }
        }

        internal override void ApplyData(PolicyContext context)
        {
            // When the card is not allowed, ApplyData passes no write flag at all.
            if (m_allowed.Checked)
            {
                context.SetEnabled(true, m_write.Checked);
            }
            else
            {
                context.SetEnabled(false);
            }
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            m_write.Enabled = m_allowed.Checked;
            if (!m_allowed.Checked)
            {
                // Clearing write here keeps a disabled write box from carrying a checked state
                // into ApplyData.
                m_write.Checked = false;
            }
            OnChanged(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_write = new System.Windows.Forms.CheckBox();
            this.m_allowed = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_write
            // 
            this.m_write.Checked = true;
            this.m_write.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_write.Location = new System.Drawing.Point(50, 30);
            this.m_write.Name = "m_write";
            this.m_write.Size = new System.Drawing.Size(244, 22);
            this.m_write.TabIndex = 3;
            this.m_write.Text = global::Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_ALLOW_SDCARD_WRITE;
            this.m_write.UseVisualStyleBackColor = true;
            this.m_write.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_allowed
            // 
            this.m_allowed.Checked = true;
            this.m_allowed.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_allowed.Location = new System.Drawing.Point(28, 0);
            this.m_allowed.Name = "m_allowed";
            this.m_allowed.Size = new System.Drawing.Size(246, 24);
            this.m_allowed.TabIndex = 2;
            this.m_allowed.Text = global::Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_ALLOW_SDCARD;
            this.m_allowed.UseVisualStyleBackColor = true;
            this.m_allowed.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // PluginAllowSdCardPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_allowed);
            this.Controls.Add(this.m_write);
            this.Name = "PluginAllowSdCardPanel";
            this.Size = new System.Drawing.Size(314, 59);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

/*
 * Edits the tethering policy with one check box that allows tethering and three nested boxes for
 * USB, Wi-Fi and Bluetooth. LoadData reads all four values from the PolicyContext. ValueChanged
 * enables or clears the channel boxes to follow the master box. ValidateData rejects an allowed
 * state with no channel chosen, and ApplyData passes the four flags to SetEnabled.
 */
using System;
using System.Windows.Forms;

using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.Api.Policies;

using Zalmevik.Garratia;
using System.ComponentModel;
using System.Drawing;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    using CheckBox = System.Windows.Forms.CheckBox;
    public class PluginAllowTetheringPanel : PluginEnablePanel
    {
        private IContainer components;
        private CheckBox m_usb;
        private CheckBox m_allowed;
        private CheckBox m_wifi;
        private CheckBox m_bt;

        public PluginAllowTetheringPanel() : base()
        {
            InitializeComponent();
        }

        internal override void LoadData(PolicyContext context)
        {
            bool? allowed = context.GetValueAsBoolean((int)SafeMdmPolicy.AllowTethering.Enabled);
            bool? usb = context.GetValueAsBoolean((int)SafeMdmPolicy.AllowTethering.USB);
            bool? wifi = context.GetValueAsBoolean((int)SafeMdmPolicy.AllowTethering.WiFi);
            bool? bt = context.GetValueAsBoolean((int)SafeMdmPolicy.AllowTethering.Bluetooth);

            SetCheckBox(m_allowed, allowed);
            // The channel boxes are loaded only when tethering is explicitly allowed; if the value
            // is null or false, they keep their current state.
            if (allowed.HasValue && allowed.Value)
            {
                SetCheckBox(m_usb, usb);
                SetCheckBox(m_wifi, wifi);
                SetCheckBox(m_bt, bt);
            }
        }

        internal override bool ValidateData(PolicyContext context)
        {
            // Validation fails only when the master box is enabled and checked and all three
            // channels are clear. Allowed with USB, Wi-Fi and Bluetooth all off shows the warning
            // and returns false; allowed with only Bluetooth on passes.
            if (m_allowed.Enabled && m_allowed.Checked && 
                !(m_usb.Checked || m_wifi.Checked || m_bt.Checked))
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowWarning(UI.Properties.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ERROR_MSG);
                return false;
            }
            else
            {
                return true;
            }
        }

        internal override void ApplyData(PolicyContext context)
        {
            if (m_allowed.Checked)
            {
                // The channel flags are passed in USB, Wi-Fi, Bluetooth order.
                context.SetEnabled(true, m_usb.Checked, m_wifi.Checked, m_bt.Checked);
            }
            else
            {
                context.SetEnabled(false);
            }
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            m_usb.Enabled = m_allowed.Checked;
            m_wifi.Enabled = m_allowed.Checked;
            m_bt.Enabled = m_allowed.Checked;
            // Clearing the channels when tethering is switched off means that turning it back on
            // starts with no channel chosen. ValidateData then rejects that state until at least
            // one channel is ticked.
            if (!m_allowed.Checked)
            {
                m_usb.Checked = false;
                m_wifi.Checked = false;
                m_bt.Checked = false;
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
            this.m_usb = new System.Windows.Forms.CheckBox();
            this.m_allowed = new System.Windows.Forms.CheckBox();
            this.m_wifi = new System.Windows.Forms.CheckBox();
            this.m_bt = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_usb
            // 
            this.m_usb.Checked = true;
            this.m_usb.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_usb.Location = new System.Drawing.Point(50, 30);
            this.m_usb.Name = "m_usb";
            this.m_usb.Size = new System.Drawing.Size(202, 22);
            this.m_usb.TabIndex = 3;
            this.m_usb.Text = global::Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_ALLOW_TETHERING_USB;
            this.m_usb.UseVisualStyleBackColor = true;
            this.m_usb.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_allowed
            // 
            this.m_allowed.Checked = true;
            this.m_allowed.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_allowed.Location = new System.Drawing.Point(28, 0);
            this.m_allowed.Name = "m_allowed";
            this.m_allowed.Size = new System.Drawing.Size(202, 24);
            this.m_allowed.TabIndex = 2;
            this.m_allowed.Text = global::Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_ALLOW_TETHERING;
            this.m_allowed.UseVisualStyleBackColor = true;
            this.m_allowed.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_wifi
            // 
            this.m_wifi.Checked = true;
            this.m_wifi.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_wifi.Location = new System.Drawing.Point(50, 58);
            this.m_wifi.Name = "m_wifi";
            this.m_wifi.Size = new System.Drawing.Size(250, 22);
            this.m_wifi.TabIndex = 4;
            this.m_wifi.Text = global::Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_ALLOW_TETHERING_WIFI;
            this.m_wifi.UseVisualStyleBackColor = true;
            this.m_wifi.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_bt
            // 
            this.m_bt.Checked = true;
            this.m_bt.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_bt.Location = new System.Drawing.Point(50, 86);
            this.m_bt.Name = "m_bt";
            this.m_bt.Size = new System.Drawing.Size(240, 22);
            this.m_bt.TabIndex = 5;
            this.m_bt.Text = global::Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_ALLOW_TETHERING_BT;
            this.m_bt.UseVisualStyleBackColor = true;
            this.m_bt.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // PluginAllowTetheringPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_allowed);
            this.Controls.Add(this.m_usb);
            this.Controls.Add(this.m_wifi);
            this.Controls.Add(this.m_bt);
            this.Name = "PluginAllowTetheringPanel";
            this.Size = new System.Drawing.Size(314, 115);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

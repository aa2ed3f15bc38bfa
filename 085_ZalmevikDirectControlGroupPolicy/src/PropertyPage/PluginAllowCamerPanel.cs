/*
 * Shows two linked check boxes: one allows the camera, and one allows FaceTime and only applies
 * while the camera is allowed. LoadData fills them from stored values 0 and 1. ValueChanged keeps
 * the FaceTime box disabled and unchecked while the camera box is clear. ApplyData writes one or
 * two values depending on the camera box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    using CheckBox = System.Windows.Forms.CheckBox;
    public class PluginAllowCamerPanel : PluginEnablePanel
    {
        private System.ComponentModel.IContainer components;
        private CheckBox m_facetime;
        private CheckBox m_allowed;

        public PluginAllowCamerPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The FaceTime box is set from value 1 only when value 0 is present and true. Otherwise it
        /// keeps whatever state it already has.
        /// </summary>
        internal override void LoadData(PolicyContext context)
        {
            bool? cameraEnabled = context.GetValueAsBoolean(0);
            bool? faceTimeEnabled = context.GetValueAsBoolean(1);

            SetCheckBox(m_allowed, cameraEnabled);
            if (cameraEnabled.HasValue && cameraEnabled.Value)
            {
                SetCheckBox(m_facetime, faceTimeEnabled);
            }

        }

        /// <summary>
        /// With the camera allowed, two values are stored, for example { true, false }. With the
        /// camera not allowed, only { false } is stored.
        /// </summary>
        internal override void ApplyData(PolicyContext context)
        {
            if (m_allowed.Checked)
            {
                context.SetEnabled (new object[] { true, m_facetime.Checked });
            }
            else
            {
                context.SetEnabled (new object[] { false });
            }
        }


        /****** for handling UI changes ****************/
        private void ValueChanged(object sender, EventArgs e)
        {
            // Both boxes raise this handler. When clearing FaceTime actually changes it, the
            // handler runs a second time with FaceTime as the sender, so OnChanged is called
            // twice.
            m_facetime.Enabled = m_allowed.Checked;
            if (!m_allowed.Checked)
            {
                m_facetime.Checked = false;
            }
            OnChanged(sender, e);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Standard Microsoft .NET boilerplate code")]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both boxes start checked, and each box's CheckedChanged event is wired to ValueChanged.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PluginAllowCamerPanel));
            this.m_facetime = new CheckBox();
            this.m_allowed = new CheckBox();
            this.SuspendLayout();
            // 
            // m_facetime
            // 
            resources.ApplyResources(this.m_facetime, "m_facetime");
            this.m_facetime.Checked = true;
            this.m_facetime.CheckState =  System.Windows.Forms.CheckState.Checked;
            this.m_facetime.Name = "m_facetime";
            this.m_facetime.UseVisualStyleBackColor = true;
            this.m_facetime.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_allowed
            // 
            resources.ApplyResources(this.m_allowed, "m_allowed");
            this.m_allowed.Checked = true;
            this.m_allowed.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_allowed.Name = "m_allowed";
            this.m_allowed.UseVisualStyleBackColor = true;
            this.m_allowed.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // PluginAllowCamerPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_allowed);
            this.Controls.Add(this.m_facetime);
            this.Name = "PluginAllowCamerPanel";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    public partial class DevicePropertyPage
    {
        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///     true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DevicePropertyPage));
            this.m_deviceLayout = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.m_deviceLayout.SuspendLayout();
            this.SuspendLayout();
            //
            // m_deviceLayout
            //
            resources.ApplyResources(this.m_deviceLayout, "m_deviceLayout");
            this.m_deviceLayout.Controls.Add(this.label1, 0, 0);
            this.m_deviceLayout.Name = "m_deviceLayout";
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // DevicePropertyPage
            //
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_deviceLayout);
            this.Name = "DevicePropertyPage";
            this.Title = "Zalmevik Mobile";
            this.m_deviceLayout.ResumeLayout(false);
            this.m_deviceLayout.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_deviceLayout;
        private System.Windows.Forms.Label label1;
    }
}

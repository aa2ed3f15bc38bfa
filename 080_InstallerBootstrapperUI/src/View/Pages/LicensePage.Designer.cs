namespace InstallerBootstrapperUI.View.Pages
{
    public partial class LicensePage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_licenseRtf = new RichTextBoxPrintCtrl();
            this.m_cbAgree = new System.Windows.Forms.CheckBox();
            this.m_btnPrint = new System.Windows.Forms.Button();
            this.m_printDialog = new System.Windows.Forms.PrintDialog();
            this.m_printDocument = new System.Drawing.Printing.PrintDocument();
            this.SuspendLayout();
            // 
            // m_title
            // 
            this.m_title.Size = new System.Drawing.Size(198, 17);
            this.m_title.Text = "LicenseAgreementDlgTitle";
            // 
            // m_description
            // 
            this.m_description.Size = new System.Drawing.Size(164, 13);
            this.m_description.Text = "LicenseAgreementDlgDescription";
            // 
            // m_licenseRtf
            // 
            this.m_licenseRtf.Location = new System.Drawing.Point(30, 74);
            this.m_licenseRtf.Name = "m_licenseRtf";
            this.m_licenseRtf.ReadOnly = true;
            this.m_licenseRtf.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.m_licenseRtf.Size = new System.Drawing.Size(438, 194);
            this.m_licenseRtf.TabIndex = 1;
            this.m_licenseRtf.Text = "";
            // 
            // m_cbAgree
            // 
            this.m_cbAgree.AutoSize = true;
            this.m_cbAgree.Location = new System.Drawing.Point(30, 275);
            this.m_cbAgree.Name = "m_cbAgree";
            this.m_cbAgree.Size = new System.Drawing.Size(262, 17);
            this.m_cbAgree.TabIndex = 2;
            this.m_cbAgree.Text = "LicenseAgreementDlgLicenseAcceptedCheckBox";
            this.m_cbAgree.UseVisualStyleBackColor = true;
            this.m_cbAgree.CheckedChanged += new System.EventHandler(this.HandleAgreeCheckedChanged);
            // 
            // m_btnPrint
            // 
            this.m_btnPrint.Location = new System.Drawing.Point(138, 319);
            this.m_btnPrint.Name = "m_btnPrint";
            this.m_btnPrint.Size = new System.Drawing.Size(75, 23);
            this.m_btnPrint.TabIndex = 3;
            this.m_btnPrint.Text = "WixUIPrint";
            this.m_btnPrint.UseVisualStyleBackColor = true;
            // 
            // m_printDialog
            // 
            this.m_printDialog.UseEXDialog = true;
            // 
            // LicensePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_btnPrint);
            this.Controls.Add(this.m_cbAgree);
            this.Controls.Add(this.m_licenseRtf);
            this.Description = "LicenseAgreementDlgDescription";
            this.Name = "LicensePage";
            this.Title = "LicenseAgreementDlgTitle";
            this.Controls.SetChildIndex(this.m_btnBack, 0);
            this.Controls.SetChildIndex(this.m_btnNext, 0);
            this.Controls.SetChildIndex(this.m_btnCancel, 0);
            this.Controls.SetChildIndex(this.m_licenseRtf, 0);
            this.Controls.SetChildIndex(this.m_cbAgree, 0);
            this.Controls.SetChildIndex(this.m_btnPrint, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private RichTextBoxPrintCtrl m_licenseRtf;
        private System.Windows.Forms.CheckBox m_cbAgree;
        private System.Windows.Forms.Button m_btnPrint;
        private System.Windows.Forms.PrintDialog m_printDialog;
        private System.Drawing.Printing.PrintDocument m_printDocument;
    }
}

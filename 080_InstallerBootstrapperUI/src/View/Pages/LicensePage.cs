/*
 * Shows the license RTF from resources and enables Next only while the agree box is checked. It
 * also prints the license over as many pages as needed. During printing, m_checkPrint is shared
 * across print events: BeginPrint sets it to 0, and each PrintPage call continues from it.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.ComponentModel;

namespace InstallerBootstrapperUI.View.Pages
{
    public partial class LicensePage : BannerPanelUI
    {
        /// <summary>
        /// Character offset where the next printed page starts.
        /// </summary>
        private int m_checkPrint;

        public LicensePage()
        {
            this.InitializeComponent();
            // Next starts in step with the box, which the designer leaves unchecked.
            this.m_btnNext.Enabled = this.m_cbAgree.Checked;
            this.m_licenseRtf.Rtf = Resources.License;

            this.m_btnPrint.Click += new System.EventHandler(this.HandlePrintClick);
        }

        #region Print
        private void HandlePrintClick(object sender, EventArgs e)
        {
            this.m_printDialog.Document = this.m_printDocument;
            if (this.m_printDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Removing before adding keeps one subscription per event; otherwise each Print
                // click would add another handler, and pages would be printed repeatedly.
                this.m_printDocument.BeginPrint -= new PrintEventHandler(this.HandleBeginPrint);
                this.m_printDocument.PrintPage -= new PrintPageEventHandler(this.HandlePrintPage);
                this.m_printDocument.BeginPrint += new PrintEventHandler(this.HandleBeginPrint);
                this.m_printDocument.PrintPage += new PrintPageEventHandler(this.HandlePrintPage);
                this.m_printDocument.Print();
            }
        }

        private void HandleBeginPrint(object sender, PrintEventArgs e)
        {
            this.m_checkPrint = 0;
        }

        private void HandlePrintPage(object sender, PrintPageEventArgs e)
        {
            // The returned value is kept as the starting offset for the next page.
            this.m_checkPrint = this.m_licenseRtf.Print(this.m_checkPrint, this.m_licenseRtf.TextLength, e);
            // Another page is requested while text remains, e.g. after 2000 of 5000 characters.
            e.HasMorePages = this.m_checkPrint < m_licenseRtf.TextLength;
        }
        #endregion // Print

        #region Click handlers
        private void HandleAgreeCheckedChanged(object sender, EventArgs e)
        {
            this.m_btnNext.Enabled = this.m_cbAgree.Checked;
        }
        #endregion // Click handlers
    }
}

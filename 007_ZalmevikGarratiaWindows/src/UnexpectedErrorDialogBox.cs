/*
 * A modal error window that shows a fixed notice, with the company name and support address filled
 * in, and a read-only text box holding the full error text. It opens collapsed: the Load handler
 * caps the height so the detail panel is cut off, and Details toggles between that height and the
 * full designed height. Save As writes the error text to a chosen log file and leaves the window
 * open, while Close ends it with DialogResult.Ignore.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Resources;

using Zalmevik.Garratia.Windows.Branding;

namespace Zalmevik.Garratia.Windows
{
    internal class UnexpectedErrorDialogBox : BaseForm
    {
        /// <summary>
        /// SetDialogCaption runs after the resource title is set, so the shared MessageBox.Caption
        /// becomes the window title.
        /// </summary>
        public UnexpectedErrorDialogBox( string message )
        {
            m_message = message;
            InitializeComponent();
            Text = Resources.DirectControl;
            m_label.Text = SafeFormat.Format(m_label.Text,
                Zalmevik.Garratia.Windows.Branding.Resources.CompanyName,
                Zalmevik.Garratia.Windows.Branding.Resources.SupportMail);
            SetDialogCaption();
        }

        string m_caption = String.Empty;
        private void SetDialogCaption()
        {
            if ( string.IsNullOrEmpty(m_caption) )
            {
                m_caption = MessageBox.Caption;
            }
            Text = m_caption;
        }

        protected override void Dispose( bool disposing )
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UnexpectedErrorDialogBox));
            m_label = new System.Windows.Forms.Label();
            m_pictureBox = new System.Windows.Forms.PictureBox();
            m_detailsButton = new System.Windows.Forms.Button();
            m_saveAsButton = new System.Windows.Forms.Button();
            m_closeButton = new System.Windows.Forms.Button();
            m_detailPanel = new System.Windows.Forms.Panel();
            m_textBox = new System.Windows.Forms.TextBox();
            m_headerPanel = new System.Windows.Forms.Panel();
            
            ((System.ComponentModel.ISupportInitialize)(m_pictureBox)).BeginInit();
            m_detailPanel.SuspendLayout();
            m_headerPanel.SuspendLayout();
            SuspendLayout();
            // 
            // m_label
            // 
            m_label.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                | AnchorStyles.Right);
            m_label.Location = new System.Drawing.Point(56, 6);
            m_label.Name = "m_label";
            m_label.Size = new System.Drawing.Size(352, 74);
            m_label.TabIndex = 0;
            m_label.Text = "Unexpected error occurred. Please contact {0} support.\r\n\r\nIf you click Save As, it will save the detailed message to log file, please send it to {1}.";
            // 
            // m_pictureBox
            // 
            m_pictureBox.Image = ((Image)(resources.GetObject("m_pictureBox.Image")));
            m_pictureBox.Location = new System.Drawing.Point(16, 16);
            m_pictureBox.Name = "m_pictureBox";
            m_pictureBox.Size = new System.Drawing.Size(32, 32);
            m_pictureBox.TabIndex = 1;
            m_pictureBox.TabStop = false;
            // 
            // m_detailsButton
            // 
            m_detailsButton.Location = new System.Drawing.Point(16, 80);
            m_detailsButton.Name = "m_detailsButton";
            m_detailsButton.Size = new System.Drawing.Size(75, 23);
            m_detailsButton.TabIndex = 2;
            m_detailsButton.Text = " &Details";
            m_detailsButton.Click += new System.EventHandler(DetailHandler);
            // 
            // m_saveAsButton
            // 
            m_saveAsButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            m_saveAsButton.DialogResult = DialogResult.Cancel;
            m_saveAsButton.Location = new System.Drawing.Point(240, 80);
            m_saveAsButton.Name = "m_saveAsButton";
            m_saveAsButton.Size = new System.Drawing.Size(75, 23);
            m_saveAsButton.TabIndex = 3;
            m_saveAsButton.Text = "Save &As...";
            m_saveAsButton.Click += new System.EventHandler(SaveAsHandler);
            // 
            // m_closeButton
            // 
            m_closeButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            m_closeButton.DialogResult = DialogResult.Cancel;
            m_closeButton.Location = new System.Drawing.Point(328, 80);
            m_closeButton.Name = "m_closeButton";
            m_closeButton.Size = new System.Drawing.Size(75, 23);
            m_closeButton.TabIndex = 4;
            m_closeButton.Text = "&Close";
            m_closeButton.Click += new System.EventHandler(CloseHandler);
            // 
            // m_detailPanel
            // 
            m_detailPanel.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) 
                | AnchorStyles.Right);
            m_detailPanel.Controls.Add(m_textBox);
            m_detailPanel.Location = new System.Drawing.Point(0, 112);
            m_detailPanel.Name = "m_detailPanel";
            m_detailPanel.Size = new System.Drawing.Size(416, 176);
            m_detailPanel.TabIndex = 5;
            // 
            // m_textBox
            // 
            m_textBox.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) 
                | AnchorStyles.Left) 
                | AnchorStyles.Right);
            m_textBox.Location = new System.Drawing.Point(8, 0);
            m_textBox.Multiline = true;
            m_textBox.Name = "m_textBox";
            m_textBox.ReadOnly = true;
            m_textBox.ScrollBars = ScrollBars.Both;
            m_textBox.Size = new System.Drawing.Size(400, 166);
            m_textBox.TabIndex = 0;
            m_textBox.WordWrap = false;
            // 
            // m_headerPanel
            // 
            m_headerPanel.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
                | AnchorStyles.Right);
            m_headerPanel.Controls.Add(m_pictureBox);
            m_headerPanel.Controls.Add(m_label);
            m_headerPanel.Controls.Add(m_detailsButton);
            m_headerPanel.Controls.Add(m_saveAsButton);
            m_headerPanel.Controls.Add(m_closeButton);
            m_headerPanel.Location = new System.Drawing.Point(0, 0);
            m_headerPanel.Name = "m_headerPanel";
            m_headerPanel.Size = new System.Drawing.Size(416, 112);
            m_headerPanel.TabIndex = 6;
            // 
            // UnexpectedErrorDialogBox
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(417, 284);
            Controls.Add(m_headerPanel);
            Controls.Add(m_detailPanel);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UnexpectedErrorDialogBox";
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Load += new EventHandler(DialogLoadHandler);
            ((System.ComponentModel.ISupportInitialize)(m_pictureBox)).EndInit();
            m_detailPanel.ResumeLayout(false);
            m_detailPanel.PerformLayout();
            m_headerPanel.ResumeLayout(false);
            ResumeLayout(false);
        }

        #region Data
        string m_message;
        bool m_isExpand;
        int m_initialHeight;
        int m_initialWidth;

        Panel m_headerPanel;
        Label m_label;
        PictureBox m_pictureBox;
        Button m_detailsButton;
        Panel m_detailPanel;
        TextBox m_textBox;
        Button m_closeButton;
        Button m_saveAsButton;
#endregion

        #region Private Method

        /// <summary>
        /// Setting MaximumSize first, then Size and MinimumSize to the same value, pins the window
        /// to exactly the collapsed or expanded height. Collapsing gives the initial height minus
        /// the detail panel's height.
        /// </summary>
        private void DetailHandler( object sender, EventArgs e )
        {
            if ( !m_isExpand )
            {
                MaximumSize = new Size(MaximumSize.Width, m_initialHeight);
                m_detailsButton.Text = Properties.Resources.UNEXPECTED_DIALOG_DETAIL_COLLAPSE;
                m_isExpand = true;
            }
            else
            {
                MaximumSize = new Size(MaximumSize.Width, m_initialHeight - m_detailPanel.Height);
                m_detailsButton.Text = Properties.Resources.UNEXPECTED_DIALOG_DETAIL_EXPAND;
                m_isExpand = false;
            }
            Size = new Size(MaximumSize.Width, MaximumSize.Height);
            MinimumSize = new Size(MaximumSize.Width, MaximumSize.Height);
        }

        private void SaveAsHandler( object sender, EventArgs e )
        {
            SaveFileDialog saveDlg = new SaveFileDialog();
            saveDlg.Filter = "log files (*.log)|*.log|All files (*.*)|*.*";
            // FilterIndex is one-based, so 2 preselects "All files".
            saveDlg.FilterIndex = 2;
            saveDlg.RestoreDirectory = true;
            // Year, month and day are not zero-padded, so a single-digit month or day appears as
            // one digit in the name.
            saveDlg.FileName = String.Format("zalmevik_{0}_{1}_{2}_error.log",
                DateTime.Today.Year.ToString(),
                DateTime.Today.Month.ToString(),
                DateTime.Today.Day.ToString());

            if (saveDlg.ShowDialog() == DialogResult.OK)
            {
                FileInfo logInfo = new FileInfo(saveDlg.FileName);
                // The listener gets only the file name, and its folder is set separately through
                // LogFolderPath; the listener is disposed at the end of the using block.
                using (FileTraceListener traceListener = new FileTraceListener(ProductName, logInfo.Name))
                {
                    traceListener.Filter = new EventTypeFilter(SourceLevels.All);
                    traceListener.LogFolderPath = logInfo.DirectoryName;
                    // Create Trace Source with main module name
                    string sourceName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;
                    TraceSource source = new TraceSource(sourceName);
                    source.Listeners.Add(traceListener);
                    // The filter and the switch are both set to All so the Critical event reaches
                    // the listener.
                    source.Switch.Level = SourceLevels.All;
                    source.TraceEvent(TraceEventType.Critical, 0, m_message);
                }
            }
            // The Save As button carries DialogResult.Cancel, which Windows Forms assigns before
            // this Click handler runs and which would close the dialog; setting None keeps it
            // open.
            DialogResult = DialogResult.None;
        }

        private void CloseHandler( object sender, EventArgs e )
        {
            DialogResult = DialogResult.Ignore;
            Close();
        }

        /// <summary>
        /// Runs once on first show, so Width and Height are still the full designed size, including
        /// the detail panel.
        /// </summary>
        private void DialogLoadHandler( object sender, EventArgs e )
        {
            m_initialWidth = Width;
            m_initialHeight = Height;
            MaximumSize = new Size(m_initialWidth, m_initialHeight - m_detailPanel.Height);
            m_textBox.Text = m_message;
            m_detailsButton.Text = Properties.Resources.UNEXPECTED_DIALOG_DETAIL_EXPAND;
        }
        #endregion
    }
}

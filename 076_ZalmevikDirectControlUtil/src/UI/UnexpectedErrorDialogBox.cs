/*
 * Shows an unexpected error message in a fixed-size dialog with a lower detail panel that can be
 * expanded or collapsed, and lets the user save the message with environment details to a file.
 * The load handler records the designer size, collapses the detail panel by capping MaximumSize,
 * and fills the read-only text box. The details button then switches the form between the full
 * height and the collapsed height. The save handler writes an environment header and then the
 * message, and resets DialogResult so the dialog stays open. The close button sets DialogResult to
 * Ignore before closing.
 */
using System;
using Branding = Zalmevik.Garratia.Windows.Branding;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace Zalmevik.DirectControl.Util.UI
{
    public class UnexpectedErrorDialogBox : System.Windows.Forms.Form
    {
        /// <summary>
        /// Full error text: it fills the read-only detail box on load and is written after the
        /// environment header when saved.
        /// </summary>
        private string m_message;
        private string  m_caption = String.Empty;
        /// <summary>
        /// True while the detail panel is shown; it starts false to match the collapsed size set by
        /// the load handler.
        /// </summary>
        private bool m_isExpand = false;
        private int m_initialHeight;            // store the default height of the dialog box
        private int m_initialWidth;             // store the default width of the dialog box
        private System.Windows.Forms.Panel m_headerPanel;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label m_label;
        private System.Windows.Forms.PictureBox m_pictureBox;
        private System.Windows.Forms.Button m_detailsButton;
        private System.Windows.Forms.Panel m_detailPanel;
        private System.Windows.Forms.TextBox m_textBox;
        private System.Windows.Forms.ImageList m_imageList;
        private System.Windows.Forms.Button m_closeButton;
        private System.Windows.Forms.Button m_saveAsButton;

        public UnexpectedErrorDialogBox(string message)
        {
            m_message = message;
            InitializeComponent();
            // The label text from resources is a format string whose {0} and {1} take the company
            // name and support address, so this must run after InitializeComponent creates the
            // label.
            m_label.Text = String.Format(m_label.Text, Branding.Resources.CompanyName, Branding.Resources.SupportMail);
            this.Text = Branding.Resources.DirectControl;
            SetDialogCaption();
        }

        /// <summary>
        /// Set Dialog caption.
        /// </summary>
        private void SetDialogCaption()
        {
            // m_caption starts empty, so the first call fetches the caption from
            // MessageBox.GetCaption and later calls reuse the stored value.
            if (String.IsNullOrEmpty(m_caption))
            {
                m_caption = MessageBox.GetCaption();
            }
            this.Text = m_caption;
        }

        /// <summary>
        /// Release the resources used by Form.
        /// </summary>
        /// <param name="disposing">
        /// True if it is in Dispose() call. Otherwise it is in Destructor call.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Visible Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnexpectedErrorDialogBox));
            this.m_label = new System.Windows.Forms.Label();
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            this.m_detailsButton = new System.Windows.Forms.Button();
            this.m_saveAsButton = new System.Windows.Forms.Button();
            this.m_closeButton = new System.Windows.Forms.Button();
            this.m_detailPanel = new System.Windows.Forms.Panel();
            this.m_textBox = new System.Windows.Forms.TextBox();
            this.m_imageList = new System.Windows.Forms.ImageList(this.components);
            this.m_headerPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.m_detailPanel.SuspendLayout();
            this.m_headerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_label
            // 
            resources.ApplyResources(this.m_label, "m_label");
            this.m_label.Name = "m_label";
            // 
            // m_pictureBox
            // 
            resources.ApplyResources(this.m_pictureBox, "m_pictureBox");
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_pictureBox.TabStop = false;
            // 
            // m_detailsButton
            // 
            resources.ApplyResources(this.m_detailsButton, "m_detailsButton");
            this.m_detailsButton.Name = "m_detailsButton";
            this.m_detailsButton.Click += new System.EventHandler(this.DetailHandler);
            // 
            // m_saveAsButton
            // 
            resources.ApplyResources(this.m_saveAsButton, "m_saveAsButton");
            this.m_saveAsButton.DialogResult = DialogResult.Cancel;
            this.m_saveAsButton.Name = "m_saveAsButton";
            this.m_saveAsButton.Click += new System.EventHandler(this.SaveAsHandler);
            // 
            // m_closeButton
            // 
            resources.ApplyResources(this.m_closeButton, "m_closeButton");
            this.m_closeButton.DialogResult = DialogResult.Cancel;
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.Click += new System.EventHandler(this.CloseHandler);
            // 
            // m_detailPanel
            // 
            resources.ApplyResources(this.m_detailPanel, "m_detailPanel");
            this.m_detailPanel.Controls.Add(this.m_textBox);
            this.m_detailPanel.Name = "m_detailPanel";
            // 
            // m_textBox
            // 
            resources.ApplyResources(this.m_textBox, "m_textBox");
            this.m_textBox.BackColor = System.Drawing.SystemColors.Control;
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.ReadOnly = true;
            // 
            // m_imageList
            // 
            this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
            this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imageList.Images.SetKeyName(0, "");
            this.m_imageList.Images.SetKeyName(1, "");
            // 
            // m_headerPanel
            // 
            resources.ApplyResources(this.m_headerPanel, "m_headerPanel");
            this.m_headerPanel.Controls.Add(this.m_pictureBox);
            this.m_headerPanel.Controls.Add(this.m_label);
            this.m_headerPanel.Controls.Add(this.m_detailsButton);
            this.m_headerPanel.Controls.Add(this.m_saveAsButton);
            this.m_headerPanel.Controls.Add(this.m_closeButton);
            this.m_headerPanel.Name = "m_headerPanel";
            // 
            // UnexpectedErrorDialogBox
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_headerPanel);
            this.Controls.Add(this.m_detailPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UnexpectedErrorDialogBox";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.DialogLoadHandler);
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.m_detailPanel.ResumeLayout(false);
            this.m_detailPanel.PerformLayout();
            this.m_headerPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Both branches change MaximumSize first and then pin Size and MinimumSize to it, so the
        /// user cannot resize the form; for example, with a designer height of 400 and a 150-high
        /// detail panel, the form toggles between 400 (expanded) and 250 (collapsed).
        /// </summary>
        private void DetailHandler(object sender, System.EventArgs e)
        {
            if (!this.m_isExpand)
            {
                // Expanding restores the full height recorded on load, which uncovers the detail
                // panel.
                this.MaximumSize = new System.Drawing.Size(this.MaximumSize.Width,
                                                                                             this.m_initialHeight);
                // Image 0 marks the expanded state and image 1 the collapsed state, as also set on
                // load.
                this.m_detailsButton.Image = this.m_imageList.Images[0];
                this.m_isExpand = true;
            }
            else
            {
                // Collapsing subtracts the detail panel's height again, the same height the load
                // handler uses.
                this.MaximumSize = new System.Drawing.Size(this.MaximumSize.Width,
                                                                                             this.m_initialHeight - this.m_detailPanel.Height);
                this.m_detailsButton.Image = this.m_imageList.Images[1];
                this.m_isExpand = false;
            }
            this.Size = new System.Drawing.Size(this.MaximumSize.Width, this.MaximumSize.Height);
            this.MinimumSize = new System.Drawing.Size(this.MaximumSize.Width, this.MaximumSize.Height);
        }

        private void SaveAsHandler(object sender, System.EventArgs e)
        {
            Stream myStream;
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.Filter = "log files (*.log)|*.log|All files (*.*)|*.*";
            // FilterIndex is 1-based, so 2 selects "All files" as the default filter.
            saveFileDialog1.FilterIndex = 2;
            saveFileDialog1.RestoreDirectory = true;
            // Year, month and day come from ToString without padding, so a single-digit month or
            // day appears as one digit in the suggested name.
            saveFileDialog1.FileName = String.Format("zalmevikdc_{0}_{1}_{2}_error.log", System.DateTime.Today.Year.ToString(), System.DateTime.Today.Month.ToString(), System.DateTime.Today.Day.ToString());

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                if ((myStream = saveFileDialog1.OpenFile()) != null)
                {
                    StreamWriter sw = new StreamWriter(myStream);
                    // AutoFlush writes each line straight through to the file stream.
                    sw.AutoFlush = true;

                    WriteEnvironmentInfo(sw);
                    sw.WriteLine("Detail unexpected error message:");
                    sw.Write(m_message);

                    // Closing the writer also closes the stream it wraps.
                    sw.Close();

                    myStream.Close();
                }
            }
            // The save button carries DialogResult.Cancel, which would close a modal dialog after
            // the click; setting None here keeps it open.
            DialogResult = DialogResult.None;
        }

        private void CloseHandler(object sender, System.EventArgs e)
        {
            // Ignore replaces the Cancel result the button carries, so the caller can tell an
            // explicit close apart.
            this.DialogResult = System.Windows.Forms.DialogResult.Ignore;
            this.Close();
        }

        private void DialogLoadHandler(object sender, System.EventArgs e)
        {
            this.m_initialWidth = this.Width;
            this.m_initialHeight = this.Height;
            // The width stays fixed at the designer width and the height drops by the detail
            // panel, so the dialog opens collapsed.
            this.MaximumSize = new System.Drawing.Size(m_initialWidth, m_initialHeight - this.m_detailPanel.Height);

            this.m_textBox.Text = m_message;
            this.m_detailsButton.Image = this.m_imageList.Images[1];
        }

        /// <summary>
        /// Writes a header block: version and time, OS and CLR versions, process bitness, cultures,
        /// user, memory use, log level and every loaded assembly name.
        /// </summary>
        private void WriteEnvironmentInfo(StreamWriter sw)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            sw.WriteLine(String.Empty);
            sw.WriteLine(String.Format("{2} Directory Control [Version: {0}] Logging started at {1}", version.ToString(), System.DateTime.Now.ToString(), Branding.Resources.CompanyName));
            sw.WriteLine(String.Empty);
            // IntPtr.Size is 4 or 8 bytes, so Mode prints 32 or 64 for the process bitness.
            sw.WriteLine(String.Format("OS Version: {0}\tCLR Version: {1}\tMode: {2}", Environment.OSVersion.ToString(), Environment.Version.ToString(), IntPtr.Size * 8));
            sw.WriteLine(String.Format("Language: {0}\tUI Language: {1}", System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName, System.Threading.Thread.CurrentThread.CurrentUICulture.DisplayName));
            sw.WriteLine(String.Format("User Domain: {0}\tUsername: {1}", Environment.UserDomainName, Environment.UserName));

            StringBuilder sb = new StringBuilder();
            try
            {
                // Dividing by 2^20 turns bytes into megabytes as a double, e.g. 52428800 bytes
                // prints as 50.
                sb.AppendFormat("\r\nPhysical memory usage : '{0} MB'     Virtual memory usage : '{1} MB'",
                    (Process.GetCurrentProcess().WorkingSet64 / System.Math.Pow(2, 20)),
                    (Process.GetCurrentProcess().VirtualMemorySize64 / System.Math.Pow(2, 20)));
            }
            catch (Exception logEx)
            {
                // If the process query throws, the exception text is logged in place of the memory
                // line and the rest of the block is still written.
                sb.AppendFormat("Unable to log the process information:\n{0}", logEx);
            }
            sb.AppendFormat("\r\nLoglevel: {0}\r\n", Trace.TraceLevel.ToString());
            sb.AppendFormat("\r\n\r\nLoaded Assemblies :\r\n");
            foreach (Assembly loadedAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                 sb.AppendFormat("\t" + loadedAssembly.FullName + "\r\n");
            }

            sw.WriteLine(sb.ToString());
        }
    }
}

/*
 * Dialog for one trusted-authority list entry: a name and a certificate held as Base64 text in a
 * text box, both stored as values, with the name shown as the list column. Upload parses a chosen
 * certificate file, puts its exported bytes into the box as Base64 and names the entry after the
 * file. Download writes the box's text out to a file. ValidateData checks the name, the content
 * and uniqueness before deferring to the base check.
 */
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public class UploadCertificateDialog : PluginListItemDialog
    {
        /// <summary>
        /// Value names under which the dialog stores the name and the Base64 certificate.
        /// </summary>
        const string VALUE_NAME = "AuthorityName";
        const string VALUE_CERTIFICATE_CONTENT = "CertificateContext";

        System.ComponentModel.IContainer components;
        System.Windows.Forms.Label m_nameLabel;
        System.Windows.Forms.Button m_uploadButton;
        System.Windows.Forms.Button m_downloadButton;
        System.Windows.Forms.TextBox m_name;
        System.Windows.Forms.Label m_certificate;
        System.Windows.Forms.TextBox m_certificateContentTextBox;

        public UploadCertificateDialog()
        {
            InitializeComponent();

            RegisterColumn(Resources.POLICY_TRUSTED_CERTIFICATE_AUTHORITY_COLUMN_AUTHORITY, m_name);

            Register(VALUE_NAME, m_name, string.Empty);
            Register(VALUE_CERTIFICATE_CONTENT, m_certificateContentTextBox, string.Empty);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure; the empty-content case does not move
        /// focus, unlike the name checks.
        /// </summary>
        protected override bool ValidateData()
        {
            // check 'Authority' field
            if (m_name.Text.Length == 0)
            {
                this.Focus(m_name);
                MessageBox.ShowError(Resources.POLICY_TRUSTED_CERTIFICATE_AUTHORITY_VALIDATE_AUTHORITY_EMPTY);
                return false;
            }

            if (m_certificateContentTextBox.Text.Length == 0)
            {
                MessageBox.ShowError(Resources.POLICY_TRUSTED_CERTIFICATE_AUTHORITY_VALIDATE_CERTIFICATE_EMPTY);
                return false;
            }

            // Every other entry is compared and the one being edited is skipped; the match is
            // case-sensitive under the current culture.
            if (this.GetListItems().Where(i => i != ListItem).Any(item => string.Equals(item.Text, m_name.Text, StringComparison.CurrentCulture)))
            {
                this.Focus(m_name);
                MessageBox.ShowError(Resources.POLICY_TRUSTED_CERTIFICATE_AUTHORITY_VALIDATE_AUTHORITY_DUPLICATE);
                return false;
            }

            return base.ValidateData();
        }

        /// <summary>
        /// Any exception from parsing shows the invalid-certificate error and yields null, which
        /// the caller treats as a cancel.
        /// </summary>
        private X509Certificate ValidateCertificate(string filename)
        {
            X509Certificate certificate = null;
            try
            {
                certificate = X509Certificate.CreateFromCertFile(filename);
            }
            catch (Exception)
            {
                MessageBox.ShowError(Resources.POLICY_TRUSTED_CERTIFICATE_AUTHORITY_VALIDATE_CERTIFICATE_INVALID);
            }
            return certificate;
        }

        private void OnUploadClick(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                dialog.Filter = string.Format("{0}|*.cer|{1}|*.*", Resources.FILE_FILTER_CERTIFICATE, Resources.FILE_FILTER_ALL);
                dialog.FilterIndex = 0;
                dialog.RestoreDirectory = true;
                if (DialogResult.OK != dialog.ShowDialog())
                {
                    return;
                }

                var certificate = ValidateCertificate(dialog.FileName);
                if (certificate == null)
                {
                    return;
                }
                // Export with X509ContentType.Cert yields the DER bytes, which the box keeps as
                // Base64.
                var bytes = certificate.Export(X509ContentType.Cert);
                m_certificateContentTextBox.Text = Convert.ToBase64String(bytes);
                // Overwrites any typed name with the last backslash-separated part of the path, so
                // C:\certs\root.cer gives root.cer with its extension kept.
                m_name.Text = dialog.FileName.Split('\\').LastOrDefault();
            }
        }

        private void OnDownloadClick(object sender, System.EventArgs e)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                dialog.Filter = string.Format("{0}|*.cer|{1}|*.*", Resources.FILE_FILTER_CERTIFICATE, Resources.FILE_FILTER_ALL);
                dialog.FilterIndex = 0;
                dialog.RestoreDirectory = true;
                if (DialogResult.OK != dialog.ShowDialog())
                {
                    return;
                }

                // The file receives the Base64 text itself, not decoded DER; StreamWriter's
                // default UTF-8 writes each Base64 character as one byte, with no byte order mark.
                MemoryStream memory = new MemoryStream();
                StreamWriter writer = new StreamWriter(memory);
                writer.Write(m_certificateContentTextBox.Text);
                writer.Flush();
                memory.Position = 0;
                using (FileStream fs = new FileStream(dialog.FileName, FileMode.Create))
                {
                    // Copies the whole buffered text into one array and writes it, with
                    // FileMode.Create replacing any existing file.
                    int bytes = (int)memory.Length;
                    var buff = new byte[bytes];
                    memory.Read(buff, 0, bytes);
                    memory.Position = 0;
                    fs.Write(buff, 0, bytes);
                    fs.Flush();
                }
            }
        }

        private void OnCertificateContentTextBoxChanged(object sender, EventArgs e)
        {
            // Runs on every change, whether from upload or typing, so download is possible only
            // while there is content.
            m_downloadButton.Enabled = (m_certificateContentTextBox.Text.Length > 0);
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
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(UploadCertificateDialog));
            this.m_nameLabel = new System.Windows.Forms.Label();
            this.m_uploadButton = new System.Windows.Forms.Button();
            this.m_downloadButton = new System.Windows.Forms.Button();
            this.m_name = new System.Windows.Forms.TextBox();
            this.m_certificate = new System.Windows.Forms.Label();
            this.m_certificateContentTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_nameLabel
            // 
            resources.ApplyResources(this.m_nameLabel, "m_nameLabel");
            this.m_nameLabel.Name = "m_nameLabel";
            // 
            // m_uploadButton
            // 
            resources.ApplyResources(this.m_uploadButton, "m_uploadButton");
            this.m_uploadButton.Name = "m_uploadButton";
            this.m_uploadButton.UseVisualStyleBackColor = true;
            this.m_uploadButton.Click += new EventHandler(this.OnUploadClick);
            // 
            // m_downloadButton
            // 
            resources.ApplyResources(this.m_downloadButton, "m_downloadButton");
            this.m_downloadButton.Name = "m_downloadButton";
            this.m_downloadButton.UseVisualStyleBackColor = true;
            this.m_downloadButton.Click += new EventHandler(this.OnDownloadClick);
            // 
            // m_name
            // 
            resources.ApplyResources(this.m_name, "m_name");
            this.m_name.Name = "m_name";
            // 
            // m_certificate
            // 
            resources.ApplyResources(this.m_certificate, "m_certificate");
            this.m_certificate.Name = "m_certificate";
            // 
            // m_certificateContentTextBox
            // 
            resources.ApplyResources(this.m_certificateContentTextBox, "m_certificateContentTextBox");
            this.m_certificateContentTextBox.Name = "m_certificateContentTextBox";
            this.m_certificateContentTextBox.TextChanged += new System.EventHandler(this.OnCertificateContentTextBoxChanged);
            // 
            // UploadCertificateDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_certificateContentTextBox);
            this.Controls.Add(this.m_nameLabel);
            this.Controls.Add(this.m_name);
            this.Controls.Add(this.m_certificate);
            this.Controls.Add(this.m_uploadButton);
            this.Controls.Add(this.m_downloadButton);
            this.Name = "UploadCertificateDialog";
            this.Controls.SetChildIndex(this.m_downloadButton, 0);
            this.Controls.SetChildIndex(this.m_uploadButton, 0);
            this.Controls.SetChildIndex(this.m_certificate, 0);
            this.Controls.SetChildIndex(this.m_name, 0);
            this.Controls.SetChildIndex(this.m_nameLabel, 0);
            this.Controls.SetChildIndex(this.m_certificateContentTextBox, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

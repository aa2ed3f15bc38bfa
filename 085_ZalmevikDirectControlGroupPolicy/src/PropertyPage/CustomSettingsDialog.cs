/*
 * Edits one custom preference entry: a preference domain plus the contents of a property list,
 * with a hidden field that records the list's format. The domain, content and format are
 * registered as named values with the base dialog, and the domain also fills a list column. Upload
 * reads a chosen file, checks that it parses as a property list, and stores text formats as they
 * are and binary ones as Base64. Download reverses that choice based on the stored format.
 * Validation requires both fields and rejects a domain already used by another item.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using P = Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.Dravonex.Plist;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    // Dialog for entry of a new or edited group of policy settings.
    public partial class CustomSettingsDialog : PluginListItemDialog
    {
        private const string VALUE_PREFERENCE_DOMAIN = "preferenceDomain";
        private const string VALUE_PLIST_CONTENT = "plistContent";
        private const string VALUE_PLIST_FORMAT = "plistFormat";

        /// <summary>
        /// Never added to Controls, so it is not shown; it exists only so the format travels with
        /// the other registered values. It holds a PListFormat name, with Xml as the default, and
        /// that name decides how OnDownloadClick decodes the content.
        /// </summary>
        private readonly TextBox m_plistFormat; 

        public CustomSettingsDialog()
        {
            this.InitializeComponent();

            this.RegisterColumn(Resources.POLICY_CUSTOM_SETTINGS_COLUMN_PREF_DOMAIN,
                this.m_preferenceDomainTextBox);
            // Both fields default to empty, which ValidateData rejects, so a new item cannot be
            // saved until both are filled.
            this.Register(VALUE_PREFERENCE_DOMAIN, this.m_preferenceDomainTextBox, "");
            this.Register(VALUE_PLIST_CONTENT, this.m_plistContentTextBox, "");

            this.m_plistFormat = new TextBox();
            m_plistFormat.Visible = false;
            this.Register(VALUE_PLIST_FORMAT, this.m_plistFormat, PListFormat.Xml.ToString());
        }

        protected override bool ValidateData()
        {
            if (this.m_preferenceDomainTextBox.Text.Length == 0)
            {
                this.Focus(this.m_preferenceDomainTextBox);
                MessageBox.ShowError(Resources.POLICY_CUSTOM_SETTINGS_VALIDATE_PREF_DOMAIN_EMPTY);
                return false;
            }

            if (this.m_plistContentTextBox.Text.Length == 0)
            {
                MessageBox.ShowError(Resources.POLICY_CUSTOM_SETTINGS_VALIDATE_PLIST_EMPTY);
                return false;
            }

            // The item being edited is excluded, so saving an unchanged domain does not report
            // itself as a duplicate. The comparison is case-sensitive under the current culture,
            // so "Com.A" and "com.a" count as different.
            foreach (var item in this.GetListItems().Where(i => i != this.ListItem))
            {
                if (string.Equals(item.Text, this.m_preferenceDomainTextBox.Text, StringComparison.CurrentCulture))
                {
                    this.Focus(this.m_preferenceDomainTextBox);
                    MessageBox.ShowError(Resources.POLICY_CUSTOM_SETTINGS_VALIDATE_PREF_DOMAIN_DUPLICATE);
                    return false;
                }
            }
            return base.ValidateData();
        }

        /// <summary>
        /// Used only as a parse check: any exception from loading becomes an error message and a
        /// null result, which the caller treats as a cancel.
        /// </summary>
        private PListRoot ValidatePList(string filename)
        {
            PListRoot pListRoot = null;
            try
            {
                pListRoot= PListRoot.Load(filename);
            }
            catch (Exception)
            {
                MessageBox.ShowError(Resources.POLICY_CUSTOM_SETTINGS_VALIDATE_PLIST_INVALID);
            }
            return pListRoot;
        }

        # region Callbacks

        private void OnUploadClick(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory =
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                dialog.Filter = string.Format("{0}|*.plist|{1}|*.*",
                    Resources.FILE_FILTER_PLIST, Resources.FILE_FILTER_ALL);
                dialog.FilterIndex = 0;
                dialog.RestoreDirectory = true;

                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                var pListRoot = this.ValidatePList(dialog.FileName);
                if (pListRoot == null)
                {
                    return;
                }

                // The file is parsed once for validation and then read again as raw bytes, so what
                // is stored comes from the file's own bytes.
                var format = pListRoot.Format;
                var stream = new MemoryStream();
                using (var fileStream = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read))
                {
                    var count = (int)fileStream.Length;
                    var bytes = new byte[count];
                    fileStream.Read(bytes, 0, count);
                    stream.Write(bytes, 0, count);
                }
                stream.Flush();
                // Rewinds the buffer, which the write left at its end; without this, both readers
                // below would read nothing.
                stream.Position = 0;

                // Text formats go into the box as decoded text, while a binary list is kept as
                // Base64 so it can be held in a text field. For example, a 3-byte binary file
                // becomes a 4-character string.
                if (format != PListFormat.Binary)
                {
                    using (var streamReader = new StreamReader(stream))
                    {
                        this.m_plistContentTextBox.Text = streamReader.ReadToEnd();
                    }
                }
                else
                {
                    using (var binaryReader = new BinaryReader(stream))
                    {
                        var buffer = binaryReader.ReadBytes(Convert.ToInt32(stream.Length));
                        this.m_plistContentTextBox.Text = Convert.ToBase64String(buffer);
                    }
                }

                // Recorded after the content so that download knows whether to Base64-decode it.
                this.m_plistFormat.Text = format.ToString();
            }
        }

        private void OnDownloadClick(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.InitialDirectory =
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                dialog.Filter = string.Format("{0}|*.plist|{1}|*.*",
                    Resources.FILE_FILTER_PLIST, Resources.FILE_FILTER_ALL);
                dialog.FilterIndex = 0;
                dialog.RestoreDirectory = true;

                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                var stream = new MemoryStream();
                // For the Binary format the box must hold Base64 as written by upload. Any other
                // format is written through StreamWriter, which encodes as UTF-8 by default.
                if (this.m_plistFormat.Text.Equals(PListFormat.Binary.ToString()))
                {
                    var binaryWriter = new BinaryWriter(stream);
                    byte[] buffer = Convert.FromBase64String(this.m_plistContentTextBox.Text);
                    binaryWriter.Write(buffer);
                    binaryWriter.Flush();
                    stream.Position = 0;
                }
                else
                {
                    var streamWriter = new StreamWriter(stream);
                    streamWriter.Write(this.m_plistContentTextBox.Text);
                    streamWriter.Flush();
                    stream.Position = 0;
                }
                // FileMode.Create replaces any existing file with the same name.
                using (var fileStream = new FileStream(dialog.FileName, FileMode.Create))
                {
                    var count = (int)stream.Length;
                    var bytes = new byte[count];
                    stream.Read(bytes, 0, count);
                    stream.Position = 0;
                    fileStream.Write(bytes, 0, count);
                    fileStream.Flush();
                }
            }
        }

        private void OnPlistContentTextBoxChanged(object sender, EventArgs e)
        {
            // Keeps download disabled while there is nothing to save.
            this.m_downloadPlistButton.Enabled = this.m_plistContentTextBox.Text.Length > 0;
        }

        # endregion
    }
}

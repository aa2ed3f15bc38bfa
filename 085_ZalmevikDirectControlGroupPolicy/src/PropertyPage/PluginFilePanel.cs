/*
 * Panel that carries one file's content as Base64 in m_value, with its name and size, in the three
 * policy values at positions 0, 1 and 2. LoadData fills these fields from the context, and
 * ApplyData writes them back in the same order. Import reads a chosen file as re-encoded text or
 * raw bytes, as m_fileType decides, and only after a successful read updates name and size and
 * raises Changed. Export decodes m_value into a file. The FileName and FileSize setters keep the
 * read-only boxes and the export button in step with the fields.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public class PluginFilePanel : PluginEnablePanel
    {
        /// <summary>
        /// Write-only; a null or empty name shows TEXT_NO_FILE and disables export, so export is
        /// available only once a name exists.
        /// </summary>
        string FileName
        {
            set
            {
                m_fileName = value;
                if (!string.IsNullOrEmpty(m_fileName))
                {
                    m_text.Text = m_fileName;
                    m_export.Enabled = true;
                }
                else
                {
                    m_text.Text = Resources.TEXT_NO_FILE;
                    m_export.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Write-only; an empty size shows TEXT_UNKNOWN.
        /// </summary>
        string FileSize
        {
            set
            {
                m_fileSize = value;
                if (!string.IsNullOrEmpty(m_fileSize))
                {
                    m_size.Text = m_fileSize;
                }
                else
                {
                    m_size.Text = Resources.TEXT_UNKNOWN;
                }
            }
        }

        string m_fileName;
        string m_fileSize;
        string m_value;

        /// <summary>
        /// Chooses the read and write path; any other type leaves m_value untouched on import,
        /// though name and size still change, and writes nothing on export.
        /// </summary>
        readonly FileType m_fileType;

        System.ComponentModel.IContainer components;
        System.Windows.Forms.Button m_import;
        System.Windows.Forms.Button m_export;
        System.Windows.Forms.TextBox m_text;
        System.Windows.Forms.Label m_fileLabel;
        System.Windows.Forms.TableLayoutPanel m_layout;
        System.Windows.Forms.TextBox m_size;
        System.Windows.Forms.Label m_sizeLabel;

        public PluginFilePanel(FileType type)
        {
            InitializeComponent();
            m_fileType = type;
            // Puts a new panel into the no-file state with export disabled.
            FileName = null;
        }

        internal override void LoadData(PolicyContext context)
        {
            string value = context.GetValueAsString(0);
            string fileName = context.GetValueAsString(1);
            string fileSize = context.GetValueAsString(2);
            // A context lacking either the content or the name leaves the panel as it was; the
            // size alone may be empty.
            if(!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(fileName))
            {
                m_value = value;
                FileName = fileName;
                FileSize = fileSize;
            }
        }

        internal override void ApplyData(PolicyContext context)
        {
            // Writes the values in the order LoadData reads them; before any file is loaded all
            // three are null.
            context.SetEnabled(new object[] { m_value, m_fileName, m_fileSize });
        }

        internal override bool ValidateData(PolicyContext context)
        {
            // A missing file fails only while the name box is enabled; with it disabled the panel
            // validates with no file.
            if (string.IsNullOrEmpty(m_fileName) && m_text.Enabled)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.ERROR_EMPTY_CONTEXT);
                return false;
            }
            return true;
        }

        private void m_browse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // Cancelling leaves content, name and size unchanged.
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string path = dialog.FileName;
                System.IO.FileInfo info = new System.IO.FileInfo(path);
                try
                {
                    if (m_fileType == FileType.PlainText)
                    {
                        // Text without a byte order mark is read as UTF-8 when it is valid UTF-8,
                        // else in the system ANSI code page.
                        byte[] raw = System.IO.File.ReadAllBytes(path);
                        System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                        try
                        {
                            // The strict decoder throws on any invalid byte sequence, and its
                            // count is discarded because the call only tests validity. For
                            // example, the bytes C3 A9 decode as é and keep UTF-8, while a lone E9
                            // byte throws and switches to the ANSI page.
                            new System.Text.UTF8Encoding(false, true).GetCharCount(raw);
                        }
                        catch (System.Text.DecoderFallbackException)
                        {
                            encoding = System.Text.Encoding.Default;
                        }
                        // StreamReader still honours a byte order mark at the start, which
                        // overrides the chosen encoding.
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(new System.IO.MemoryStream(raw), encoding))
                        {
                            // The text is re-encoded in the system ANSI code page. The stored
                            // bytes are that encoding, not the file's raw bytes.
                            byte[] bytes = System.Text.Encoding.Default.GetBytes(reader.ReadToEnd());
                            m_value = Convert.ToBase64String(bytes);
                        }
                    }
                    else if (m_fileType == FileType.Binary)
                    {
                        using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream))
                            {
                                // The whole file is read in one call and stored raw, so export
                                // restores it byte for byte.
                                byte[] bytes = reader.ReadBytes(Convert.ToInt32(stream.Length));
                                m_value = Convert.ToBase64String(bytes);
                            }
                        }
                    }
                }
                catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException)
                {
                    // A file that cannot be read leaves name, size and content as they were.
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(path, ex);
                    return;
                }
                // Name and size are set once the content has been read.
                FileName = info.Name;
                // Integer division truncates the kilobytes: a 5000-byte file shows "4 KB (5000
                // bytes)", and anything under 1024 bytes shows 0 KB.
                FileSize = string.Format("{0} KB ({1} bytes)", (info.Length / 1024), info.Length);
                // Only a successful import raises Changed.
                OnChanged(sender, e);
            }
        }

        private void m_export_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // Proposes the stored file name, which holds no folder.
                dialog.FileName = m_fileName;
                dialog.FilterIndex = 0;
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                if (m_fileType == FileType.PlainText)
                {
                    // StreamWriter with only a path writes UTF-8 without a byte order mark, so
                    // text stored as ANSI bytes is exported as UTF-8 text rather than as the
                    // stored bytes.
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(dialog.FileName))
                    {
                        var bytes = Convert.FromBase64String(m_value);
                        writer.Write(System.Text.Encoding.Default.GetString(bytes));
                    }
                }
                else if (m_fileType == FileType.Binary)
                {
                    // FileMode.Create overwrites an existing file; the decoded bytes are the file
                    // as imported.
                    using (System.IO.FileStream stream = new System.IO.FileStream(dialog.FileName, System.IO.FileMode.Create))
                    {
                        using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream))
                        {
                            var bytes = Convert.FromBase64String(m_value);
                            writer.Write(bytes);
                        }
                    }
                }
            }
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
                new System.ComponentModel.ComponentResourceManager(typeof(PluginFilePanel));
            this.m_fileLabel = new System.Windows.Forms.Label();
            this.m_text = new System.Windows.Forms.TextBox();
            this.m_export = new System.Windows.Forms.Button();
            this.m_import = new System.Windows.Forms.Button();
            this.m_layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_size = new System.Windows.Forms.TextBox();
            this.m_sizeLabel = new System.Windows.Forms.Label();
            this.m_layout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_fileLabel
            // 
            resources.ApplyResources(this.m_fileLabel, "m_fileLabel");
            this.m_fileLabel.Name = "m_fileLabel";
            // 
            // m_text
            // 
            resources.ApplyResources(this.m_text, "m_text");
            this.m_text.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_text.Name = "m_text";
            this.m_text.ReadOnly = true;
            this.m_text.TabStop = false;
            // 
            // m_export
            // 
            resources.ApplyResources(this.m_export, "m_export");
            this.m_export.Name = "m_export";
            this.m_export.UseVisualStyleBackColor = true;
            this.m_export.Click += new System.EventHandler(this.m_export_Click);
            // 
            // m_import
            // 
            resources.ApplyResources(this.m_import, "m_import");
            this.m_import.Name = "m_import";
            this.m_import.UseVisualStyleBackColor = true;
            this.m_import.Click += new System.EventHandler(this.m_browse_Click);
            // 
            // m_layout
            // 
            resources.ApplyResources(this.m_layout, "m_layout");
            this.m_layout.Controls.Add(this.m_text, 1, 0);
            this.m_layout.Controls.Add(this.m_fileLabel, 0, 0);
            this.m_layout.Controls.Add(this.m_size, 1, 1);
            this.m_layout.Controls.Add(this.m_sizeLabel, 0, 1);
            this.m_layout.Controls.Add(this.m_import, 0, 2);
            this.m_layout.Controls.Add(this.m_export, 1, 2);
            this.m_layout.Name = "m_layout";
            // 
            // m_size
            // 
            resources.ApplyResources(this.m_size, "m_size");
            this.m_size.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_size.Name = "m_size";
            this.m_size.ReadOnly = true;
            this.m_size.TabStop = false;
            // 
            // m_sizeLabel
            // 
            resources.ApplyResources(this.m_sizeLabel, "m_sizeLabel");
            this.m_sizeLabel.Name = "m_sizeLabel";
            // 
            // PluginSetFilePanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_layout);
            this.Name = "PluginSetFilePanel";
            this.m_layout.ResumeLayout(false);
            this.m_layout.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

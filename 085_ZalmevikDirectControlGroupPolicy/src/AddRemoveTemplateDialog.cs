/*
 * Lets the user manage the set of XML template files kept in one template folder. On load the
 * folder's files are listed. Add brings in files from elsewhere and Remove drops rows, but nothing
 * touches disk until OK. OK compares the list against the folder, deletes files no longer listed,
 * and copies in new ones after checking each against a schema embedded in the assembly. Each row
 * is keyed by file name and carries its full source path in Tag, which is what OK compares. The
 * schema callback passes its result to ValidateTemplate through m_valid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;
using System.Windows.Forms;

using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    public partial class AddRemoveTemplateDialog : BaseForm
    {
        /// <summary>
        /// Folder that is listed on load, deleted from on OK and copied into on OK.
        /// </summary>
        private string m_templatePath = null;
        /// <summary>
        /// Set to true before each validation pass and cleared by ValidationCallBack or a parse
        /// error; ValidateTemplate returns it.
        /// </summary>
        private bool m_valid;

        /// <summary>
        /// Compared case-insensitively against each file's extension in AddFiles, so a name ending
        /// in ".XML" is accepted too.
        /// </summary>
        private const string FILE_EXTENSION = ".xml";
        private const string SEARCH_PATTERN = "*.xml";
        private const string PREFIX = "n";
        
        //
        // <summary>
        //	Creates a new instance of <see cref="AddRemoveTemplateDialog"/>. 
        // </summary>
        // 
        public AddRemoveTemplateDialog(string templatePath, string initialPath)
        {
            // initialPath only sets where the Add file picker opens; all reads and writes use
            // templatePath.
            InitializeComponent();
            m_templatePath = templatePath;
            openFileDlg.InitialDirectory = initialPath;
        }

        //
        // <summary>
        //	Triggers when the selected item changed of the main list view
        // </summary>
        //
        private void lstView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Remove is usable only while at least one row is selected.
            if (lstView.SelectedItems.Count > 0)
                bnRemove.Enabled = true;
            else
                bnRemove.Enabled = false;
        }

        //
        // <summary>
        //	Trigger when the user clicks the Add button
        // </summary>
        //
        private void bnAdd_Click(object sender, EventArgs e)
        {
            // The picker allows several files. They go through AddFiles with outdated built-in
            // templates skipped.
            if (openFileDlg.ShowDialog(this) == DialogResult.OK)
                AddFiles(openFileDlg.FileNames, false);
        }

        //
        // <summary>
        //	Trigger when the user clicks the Remove button
        // </summary>
        //
        private void bnRemove_Click(object sender, EventArgs e)
        {
            // Remove the selected files
            foreach (ListViewItem item in lstView.SelectedItems)
                item.Remove();
        }

        //
        // <summary>
        //	Trigger when the user clicks OK button
        // </summary>
        //
        private void bnOK_Click(object sender, EventArgs e)
        {
            // changed records whether any file was deleted or copied. If neither happened the
            // result becomes Cancel, so the caller can tell nothing changed.
            bool changed = false;
            // These are full paths as returned by the folder listing. Rows loaded from the folder
            // carry the same strings in Tag, so a row that is still listed matches exactly and is
            // neither deleted nor copied.
            List<string> files = new List<string>(Directory.GetFiles(m_templatePath, SEARCH_PATTERN));
            List<string> added = new List<string>();

            // Collect added files
            foreach (ListViewItem item in lstView.Items)
                added.Add(item.Tag as string);

            // Delete files physically if user removed them
            foreach (string file in files)
                if (!added.Contains(file))
                {
                    // A folder file whose row was removed is deleted here; a file still listed is
                    // left alone.
                    DeleteFile(file);
                    changed = true;
                }

            // ValidationCallBack is also the handler for reading this schema, so a problem in the
            // schema itself clears m_valid as well.
            XmlSchema schema = XmlSchema.Read(XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalmevik.DirectControl.GroupPolicy.UI.Schema.Schema.xsd")), ValidationCallBack);
            // Copy the files to template definition folder
            foreach (string file in added)
                if (!files.Contains(file))
                {
                    // Only rows whose path is not already in the folder listing reach this point,
                    // that is, files picked with Add from another location.
                    FileInfo fi = new FileInfo(file);
                    // Validate the template definition
                    if (!ValidateTemplate(fi.FullName, schema))
                    {
                        Util.MessageBox.ShowError(string.Format(UI.Properties.Resources.INVALID_TEMPLATE_MSG_FORMAT, fi.Name));
                        // bnOK is the dialog's OK button, so the form would close after this
                        // handler. None keeps it open so the user can remove the bad file and try
                        // again.
                        DialogResult = DialogResult.None;
                        return;
                    }
                    // The copy keeps the source file name and overwrites a file of that name
                    // already in the folder.
                    string filename = Path.Combine(m_templatePath, fi.Name);
                    File.Copy(file, filename, true);
                    changed = true;
                }
            if (changed == false)
                DialogResult = DialogResult.Cancel;

        }

        /// <summary>
        /// Returns false once the callback reports a schema problem, and reading stops there. A
        /// file that is not well-formed XML also returns false.
        /// </summary>
        private bool ValidateTemplate(string filePath, XmlSchema schema)
        {
            // Each call builds fresh reader settings bound to the given schema and routes
            // validation events to ValidationCallBack.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas.Add(schema);
            settings.ValidationEventHandler += new ValidationEventHandler(this.ValidationCallBack);

            XmlReader reader = XmlReader.Create(filePath, settings);
            // Reset before reading because the callback only ever clears the flag. The loop stops
            // at the end of the document or at the first reported problem.
            m_valid = true;
            try
            {
                while (reader.Read() && m_valid);
            }
            catch (XmlException)
            {
                m_valid = false;
            }
            reader.Close();
            return m_valid;
        }

        /// <summary>
        /// Any validation event, warning or error, marks the current file invalid.
        /// </summary>
        private void ValidationCallBack(object sender, ValidationEventArgs e)
        {
            m_valid = false; 
        }

        /// <summary>
        /// Fills the list from the template folder. Outdated built-in templates are still listed
        /// here, after their warning.
        /// </summary>
        private void AddRemoveTemplateDialog_Load(object sender, EventArgs e)
        {
            try
            {
                string[] files = Directory.GetFiles(m_templatePath, SEARCH_PATTERN);
                AddFiles(files, true);
            }
            catch (IOException ioe)
            {
                // A failure listing the folder is logged and shown, and the list stays empty.
                Trace.Error("Failed to load GP template files at {0}:{1}\n{2}", m_templatePath, SEARCH_PATTERN, ioe);
                Util.MessageBox.ShowError(ioe.Message);
            }
        }

        /// <summary>
        /// Adds one row per file with the XML extension and ignores other files without a message.
        /// showOutdatedTemplates controls what happens after the warning for a built-in template
        /// with no valid version, or for a file whose version load hits a schema error. If true (on
        /// load) the file is still listed; if false (from Add) it is skipped.
        /// </summary>
        private void AddFiles(string[] filenames, bool showOutdatedTemplates)
        {
            foreach (string filename in filenames)
            {
                FileInfo fi = new FileInfo(filename);
                if (String.Compare(fi.Extension, FILE_EXTENSION, true) == 0)
                {
                    string fname = fi.Name;
                    try
                    {
                        // validate template version
                        var version = VersionChecker.LoadVersionFromCadmFile(fi.FullName);
                        // Starts at 1 so that a successful parse decides the value. A version
                        // string that fails parsing forces 0, which the check below treats as
                        // outdated.
                        int v = 1;
                        try
                        {
                            v = VersionChecker.ParseVersion(fi.FullName, version); 
                        }
                        catch (VersionChecker.VersionStrValidationException ex) 
                        {
                            Util.Trace.Warning("Failed to load template version from " + fi.FullName, ex);
                            v = 0;
                        }
                        // Versions below 1 count as missing. A built-in template warns and may be
                        // skipped; any other file is only logged and is still added.
                        if (v < 1)
                        {
                            if (VersionChecker.IsBuiltinTemplate(fi.Name))
                            {
                                Util.MessageBox.ShowWarning(String.Format(Strings.Get("WarnOutdateSchema"), fname));
                                if (!showOutdatedTemplates)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                Util.Trace.Warning("A 3rd gp template file found without valid version infomation: {0}", fi.FullName);
                            }
                        }
                    }
                    catch (XmlSchemaValidationException ex)
                    {
                        Trace.Warning(Strings.Get("ValidationError", ex.SourceUri, ex.LineNumber, ex.LinePosition, ex.Message), ex);
                        Util.MessageBox.ShowWarning(String.Format(Strings.Get("PromptIncompatibleTemplate"), ex.SourceUri));
                        if (!showOutdatedTemplates)
                        {
                            continue;
                        }
                    }
                    // Rows are keyed by bare file name, so a file with the same name from another
                    // folder collides. Unless the user answers Yes the new file is skipped;
                    // otherwise the old row is removed and replaced.
                    if (lstView.Items.ContainsKey(fname) &&
                        Util.MessageBox.ShowWarningQuestion(Strings.Get("WarnFileNameExist", fname)) != DialogResult.Yes)
                        continue;

                    // Remove the exist item
                    if (lstView.Items.ContainsKey(fname))
                        lstView.Items[fname].Remove();

                    // Add the file item
                    long fileSize = fi.Length / 1024;
                    // Size is whole kilobytes by integer division: 1500 bytes shows 1 and 900
                    // bytes shows 0.
                    string size = Strings.Get("SizeInKB", fileSize.ToString());
                    string lastWrite = Strings.Get("ModifiedTimeFormat", fi.LastWriteTime.ToShortDateString(),
                                                   fi.LastWriteTime.ToShortTimeString());
                    ListViewItem item = lstView.Items.Add(fname, fname, 0);
                    item.SubItems.Add(size);
                    item.SubItems.Add(lastWrite);
                    // The full source path is kept in Tag; bnOK_Click compares against it and
                    // copies from it.
                    item.Tag = filename;
                }
            }
        }

        /// <summary>
        /// Deletes one template file, reporting failures as warnings instead of letting them
        /// propagate.
        /// </summary>
        private void DeleteFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (UnauthorizedAccessException ex)
            {
                // A read-only file is retried with the flag cleared. The retry does not recurse
                // again, because if it fails the flag is already gone and the warning branch runs.
                FileAttributes attrs = File.GetAttributes(file);
                if ((attrs & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(file, attrs & ~FileAttributes.ReadOnly);
                    DeleteFile(file);
                }
                else
                    Util.MessageBox.ShowWarning(Strings.Get("ErrDeleteFile", file), ex);

            }
            catch (IOException ex)
            {
                // Other I/O failures are shown as a warning and the file is left in place.
                Util.MessageBox.ShowWarning(Strings.Get("ErrDeleteFile", file), ex);
            }
        }
    }
}

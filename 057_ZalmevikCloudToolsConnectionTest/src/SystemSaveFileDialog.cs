using System.IO;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Tools.ConnectionTest.Gui
{
    /// <summary>
    /// The system's save-file dialog with the settings the export uses.
    /// </summary>
    public class SystemSaveFileDialog
    {
        private readonly SaveFileDialog m_dialog = new SaveFileDialog();

        public string DefaultExt { get { return m_dialog.DefaultExt; } set { m_dialog.DefaultExt = value; } }
        public string Filter { get { return m_dialog.Filter; } set { m_dialog.Filter = value; } }
        public string Title { get { return m_dialog.Title; } set { m_dialog.Title = value; } }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            return m_dialog.ShowDialog(owner);
        }

        public Stream OpenFile()
        {
            return m_dialog.OpenFile();
        }
    }
}

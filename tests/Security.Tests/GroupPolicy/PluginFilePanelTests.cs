using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Security.Tests.Windows;
using Xunit;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Security.Tests.GroupPolicy
{
    /// <summary>
    /// The file policy panel's Import button: the person picks a file in the open file dialog.
    /// </summary>
    [Collection("UI")]
    public class PluginFilePanelTests
    {
        /// <summary>
        /// A file that another program holds open cannot be read: the panel tells the person and
        /// keeps showing the file it had, so name, size and content stay together.
        /// </summary>
        [Fact]
        public void ImportOfAFileThatCannotBeReadKeepsThePanelAsItWas()
        {
            string file = Path.Combine(Path.GetTempPath(), "locked_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "profile");
            // The dialog opens on the desktop folder, which a fresh machine may not have.
            string desktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.GetTempPath());
            try
            {
                using (var panel = new PluginFilePanel(FileType.PlainText))
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    TextBox name = ModalDriver.Find<TextBox>(panel, "m_text");
                    string before = name.Text;
                    string error = null;
                    ModalDriver.Drive(f => f.GetType().Name == "DialogForm", fileDialog =>
                    {
                        ModalDriver.Drive(f => f.GetType().Name == "MessageBoxForm", box => { error = box.Text; box.Close(); });
                        ModalDriver.All(fileDialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                        ModalDriver.Button(fileDialog, "Open").PerformClick();
                    });

                    typeof(PluginFilePanel).GetMethod("m_browse_Click", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(panel, new object[] { panel, EventArgs.Empty });

                    Assert.NotNull(error);
                    Assert.Equal(before, name.Text);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
                File.Delete(file);
            }
        }
    }
}

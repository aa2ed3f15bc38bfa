using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.RunAsRole.Common
{
    /// <summary>
    /// The run-as-role usage, shown by the GUI program (/h or wrong arguments) where the console
    /// program prints it.
    /// </summary>
    internal class UsageDialog : Form
    {
        private const string USAGE = @"Usage: runasroledialog /option:role [/env] [/wait] [/netdrives] application [argument]
       runasroledialog /removetimestamp
       runasroledialog /h

   options:
   /role          The role used as both the local and the network role.
   /localrole     The role used as local role.
   /networkrole   The roles used as network roles, separated by commas.

   role           rolename/zonename or rolename/zone DN.

   /env           Use the current environment variables.
   /wait          Wait till the application ends.
   /netdrives     Map network drives.
   /removetimestamp
                  Remove the grace period on Windows authentication and MFA
                  for the current user session.
   /h             Display usage.";

        public UsageDialog()
        {
            Text = "Run As Role";
            ClientSize = new Size(560, 330);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            var text = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 8.25F),
                Text = USAGE.Replace("\r\n", "\n").Replace("\n", "\r\n")
            };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(text);
            Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = ok;
        }
    }
}

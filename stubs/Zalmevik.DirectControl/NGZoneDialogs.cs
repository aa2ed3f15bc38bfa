// Stands in for DirectControl's zone console dialogs (Zalmevik.DirectControl.UI.MMC.NGZone): the
// "remove the computer from the zone" confirmation with its check box, and the message box with
// caller-named buttons.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.UI.MMC.NGZone
{
    public class AskDeleteComputer : Form
    {
        private readonly CheckBox m_deleteBox;

        public AskDeleteComputer(string message, string deleteComputerText)
        {
            Text = Application.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(420, 150);

            var label = new Label { Text = message, Location = new Point(12, 12), Size = new Size(396, 60) };
            m_deleteBox = new CheckBox { Text = deleteComputerText, Location = new Point(12, 76), Size = new Size(396, 24) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(252, 112) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 112) };
            Controls.AddRange(new Control[] { label, m_deleteBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Whether the computer's object in the zone (overrides, role assignments) is removed too
        /// </summary>
        public bool IsDeleteComputerZone
        {
            get { return m_deleteBox.Checked; }
        }
    }

    public static class OSStandardIcon
    {
        public enum Type
        {
            Information,
            Warning,
            Error,
            Question
        }

        internal static Icon Get(Type type)
        {
            switch (type)
            {
                case Type.Warning: return SystemIcons.Warning;
                case Type.Error: return SystemIcons.Error;
                case Type.Question: return SystemIcons.Question;
                default: return SystemIcons.Information;
            }
        }
    }

    public static class MessageBoxDialog
    {
        /// <summary>
        /// Shows the text with one button per entry of buttons and returns the chosen entry
        /// (the last one when the box is closed).
        /// </summary>
        public static string Popup(OSStandardIcon.Type icon, string text, string[] buttons, int defaultButton)
        {
            using (var form = new Form())
            {
                form.Text = Application.ProductName;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = form.MaximizeBox = false;
                form.ClientSize = new Size(460, 160);

                var picture = new PictureBox { Image = OSStandardIcon.Get(icon).ToBitmap(), Location = new Point(12, 12), Size = new Size(32, 32) };
                var label = new Label { Text = text, Location = new Point(56, 12), Size = new Size(392, 90) };
                form.Controls.Add(picture);
                form.Controls.Add(label);

                string choice = buttons[buttons.Length - 1];
                int x = 12;
                for (int i = 0; i < buttons.Length; i++)
                {
                    string name = buttons[i];
                    var button = new Button { Text = name, AutoSize = true, Location = new Point(x, 120) };
                    button.Click += (s, e) => { choice = name; form.Close(); };
                    form.Controls.Add(button);
                    if (i == defaultButton) form.AcceptButton = button;
                    x += 150;
                }
                form.ShowDialog();
                return choice;
            }
        }
    }
}

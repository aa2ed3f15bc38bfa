using System;
using System.Windows.Forms;
using Zalmevik.Cloud.Mobile.Properties;
using Zalmevik.Cloud.Mobile.View;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Lets the user mark the weekly hours in which the connector may update itself.
    /// </summary>
    class AutoUpdateScheduleDialog : BaseForm
    {
        readonly TimeSelectionPanel m_panel = new TimeSelectionPanel { Dock = DockStyle.Fill };
        readonly Label m_hint = new Label { Dock = DockStyle.Bottom, AutoSize = false, Height = 36 };

        public AutoUpdateScheduleDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new System.Drawing.Size(m_panel.Width + 16, m_panel.Height + 90);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 36 };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(m_panel);
            Controls.Add(m_hint);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;

            m_panel.SelectionChanged += (sender, e) => UpdateHint();
            UpdateHint();
        }

        public byte[] Data
        {
            get { return m_panel.Data; }
            set { m_panel.Data = value; }
        }

        /// <summary>
        /// Names the days and hours last selected.
        /// </summary>
        void UpdateHint()
        {
            var days = m_panel.GetWeekSelection();
            var hours = m_panel.GetHourSelection();
            var dayNames = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.DayNames;
            Func<int, string> day = i => i >= 0 && i < dayNames.Length ? dayNames[i] : string.Empty;
            m_hint.Text = days.Item1 == days.Item2
                ? Resx.FormatString(() => Resources.TIME_SELECTION_HINT_SAMEDAY, day(days.Item1), hours.Item1, hours.Item2 + 1)
                : Resx.FormatString(() => Resources.TIME_SELECTION_HINT, day(days.Item1), day(days.Item2), hours.Item1, hours.Item2 + 1);
        }
    }
}

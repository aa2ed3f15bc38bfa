/*
 * Edits one Exchange profile entry in a list dialog built on PluginListItemDialog. The constructor
 * binds each control to a named value and a default through Register, and binds name and host to
 * list columns through RegisterColumn. Simple controls use the short Register forms. The peak
 * days, peak times and signature use the four-delegate form: a reset action, a load action from
 * text, a save function returning text, and a predicate. ValidateData checks the fields in a fixed
 * order and stops at the first failure. The CheckedChanged handlers enable or disable the controls
 * that depend on a checkbox.
 */
using System;
using System.Linq;
using System.Resources;
using System.Windows.Forms;

using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class ExchangeSSProfileDialog : PluginListItemDialog
    {
        /// <summary>
        /// Bits run downward from Sunday (64) to Saturday (1), so Default is 32+16+8+4+2 = 62.
        /// </summary>
        [Flags]
        private enum QuavilorDay
        {
            None = 0,
            Sunday = 1 << 6,
            Monday = 1 << 5,
            Tuesday = 1 << 4,
            Wednesday = 1 << 3,
            Thursday = 1 << 2,
            Friday = 1 << 1,
            Saturday = 1 << 0,
            Default = Monday | Tuesday | Wednesday | Thursday | Friday
        }

        /// <summary>
        /// Each array holds as many entries as the designer gives its drop-down: 5 mail-day items,
        /// 8 peak and off-peak items, 2 roaming items, 10 retrieval-size items and 5 calendar
        /// items. Adding an item to a drop-down needs a matching string here.
        /// </summary>
        private static readonly string[] MAIL_DAYS_SYNC_SELECTION = new String[] { "1", "2", "3", "4", "5" };
        private static readonly string[] SCHEDULE_SELECTION = new String[] { "-2", "-1", "5", "15", "60", "120", "240", "720" };
        private static readonly string[] SCHEDULE_ROAMING_SELECTION = new String[] { "0", "1" };
        private static readonly string[] MAIL_RETRIEVAL_SIZE_SELECTION = new String[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
        private static readonly string[] CAL_DAYS_SYNC_SELECTION = new String[] { "0", "4", "5", "6", "7" };

        /// <summary>
        /// These are the value names that Register uses as keys for each control's stored setting.
        /// </summary>
        private const string VALUE_PROFILE_NAME = "PayloadDisplayName";
        private const string VALUE_HOST = "Host";
        private const string VALUE_SSL = "SSL";
        private const string VALUE_SSL_ACCEPT_ALL_CERTS = "AcceptAllCertificates";
        private const string VALUE_TLS = "TLS";
        private const string VALUE_UPN = "ForceUPN";
        private const string VALUE_MAIL_RETRIEVAL_SIZE = "RetrievalSize";
        private const string VALUE_MAIL_DAYS_SYNC = "MailNumberOfPastDaysToSync";
        private const string VALUE_CAL_DAYS_SYNC = "PeriodCalendar";
        private const string VALUE_DOMAIN = "AuthDomain";
        private const string VALUE_USER_NAME = "UserName";
        private const string VALUE_CERT = "ProvideCertificate";
        private const string VALUE_SIGNATURE = "Signature";
        private const string VALUE_VIBRATE_ALWAYS = "AlwaysVibrateOnEmailNotification";
        private const string VALUE_VIBRATE_SILENT = "SilentVibrateOnEmailNotification";
        private const string VALUE_DEFAULT_ACCOUNT = "DefaultAccount";
        private const string VALUE_PEAK_DAYS = "SyncPeakDays";
        private const string VALUE_PEAK_START = "SyncPeakStartMinute";
        private const string VALUE_PEAK_END = "SyncPeakEndMinute";
        private const string VALUE_SCHEDULE_PEAK = "SyncSchedulePeak";
        private const string VALUE_SCHEDULE_OFFPEAK = "SyncScheduleOff";
        private const string VALUE_SCHEDULE_ROAMING = "SyncScheduleRoaming";
        private const string VALUE_NOTIFY = "Notify";
        private const string VALUE_SYNC_CALENDAR = "SyncCalendar";
        private const string VALUE_SYNC_CONTACTS = "SyncContact";
        private const string VALUE_SMART_CARD_AUTH = "SmartCardAuth";

        /// <summary>
        /// Default peak window in minutes after midnight: 480 to 1020.
        /// </summary>
        private const int PEAK_START_MINUTES = 8 * 60;  // 08:00 AM
        private const int PEAK_END_MINUTES = 17 * 60;   // 05:00 PM

        /// <summary>
        /// Minutes are added to this fixed midnight so the time pickers show only a time of day.
        /// Save reads back Hour*60+Minute, so 480 round-trips as 08:00 and 480. A stored 1500 would
        /// show 01:00 and save as 60.
        /// </summary>
        private static readonly DateTime TIME_BASE = new DateTime(2010, 1, 1, 0, 0, 0);

        public ExchangeSSProfileDialog(bool smartcardAuthVisible = false)
        {
            // Must run first, because every Register call below needs the designer's controls to
            // exist.
            InitializeComponent();

            // ValidateData reads SubItems[1] as the host column, so the host column is kept
            // second.
            RegisterColumn(Resources.POLICY_EXCHANGE_COLUMN_NAME, m_name);
            RegisterColumn(Resources.POLICY_EXCHANGE_COLUMN_HOST, m_host);

            Register(VALUE_PROFILE_NAME, m_name, "Exchange");
            Register(VALUE_HOST, m_host, "");
            Register(VALUE_SSL, m_ssl, CheckState.Checked);
            Register(VALUE_TLS, m_tls, CheckState.Unchecked);
            Register(VALUE_SSL_ACCEPT_ALL_CERTS, m_sslAllCerts, CheckState.Unchecked);
            Register(VALUE_UPN, m_upn, CheckState.Checked);
            Register(VALUE_USER_NAME, m_username, "");
            Register(VALUE_DOMAIN, m_domain, "");
            Register(VALUE_CERT, m_cert, CheckState.Unchecked);
            Register(VALUE_MAIL_RETRIEVAL_SIZE, MAIL_RETRIEVAL_SIZE_SELECTION, m_retrievalSize, 0);
            Register(VALUE_MAIL_DAYS_SYNC, MAIL_DAYS_SYNC_SELECTION, m_mailDaysSync, 0);
            Register(VALUE_CAL_DAYS_SYNC, CAL_DAYS_SYNC_SELECTION, m_calDaysSync, 0);

            // Reset ticks Monday to Friday, the same set as QuavilorDay.Default. Load falls back to
            // Default when the text is not an integer. Save ORs the ticked boxes, so Monday plus
            // Saturday gives 32+1 = "33", and no days ticked gives "0".
            Register(VALUE_PEAK_DAYS, () => { m_mon.CheckState = m_tue.CheckState = m_wed.CheckState = m_thu.CheckState = m_fri.CheckState = CheckState.Checked; m_sat.CheckState = m_sun.CheckState = CheckState.Unchecked; },
                (v) => { var i = 0; if (!int.TryParse(v, out i)) { i = (int)QuavilorDay.Default; } var sd = ((QuavilorDay)i); m_mon.Checked = sd.HasFlag(QuavilorDay.Monday); m_tue.Checked = sd.HasFlag(QuavilorDay.Tuesday); m_wed.Checked = sd.HasFlag(QuavilorDay.Wednesday); m_thu.Checked = sd.HasFlag(QuavilorDay.Thursday); m_fri.Checked = sd.HasFlag(QuavilorDay.Friday); m_sat.Checked = sd.HasFlag(QuavilorDay.Saturday); m_sun.Checked = sd.HasFlag(QuavilorDay.Sunday); },
                () => { var sd = QuavilorDay.None; if (m_mon.Checked) { sd |= QuavilorDay.Monday; } if (m_tue.Checked) { sd |= QuavilorDay.Tuesday; } if (m_wed.Checked) { sd |= QuavilorDay.Wednesday; } if (m_thu.Checked) { sd |= QuavilorDay.Thursday; } if (m_fri.Checked) { sd |= QuavilorDay.Friday; } if (m_sat.Checked) { sd |= QuavilorDay.Saturday; } if (m_sun.Checked) { sd |= QuavilorDay.Sunday; } return ((int)sd).ToString(); },
                () => true);
            // Start and end each fall back to their default minutes when the stored text is not an
            // integer.
            Register(VALUE_PEAK_START, () => { m_peakStart.Value = TIME_BASE.AddMinutes(PEAK_START_MINUTES); },
                (v) => { int i = 0; if (!int.TryParse(v, out i)) { i = PEAK_START_MINUTES; } m_peakStart.Value = TIME_BASE.AddMinutes(i); },
                () => { int m = m_peakStart.Value.Hour * 60 + m_peakStart.Value.Minute; return m.ToString(); },
                () => true);
            Register(VALUE_PEAK_END, () => { m_peakEnd.Value = TIME_BASE.AddMinutes(PEAK_END_MINUTES); },
                (v) => { int i = 0; if (!int.TryParse(v, out i)) { i = PEAK_END_MINUTES; } m_peakEnd.Value = TIME_BASE.AddMinutes(i); },
                () => { int m = m_peakEnd.Value.Hour * 60 + m_peakEnd.Value.Minute; return m.ToString(); },
                () => true);
            Register(VALUE_SCHEDULE_PEAK, SCHEDULE_SELECTION, m_peak, 0);
            Register(VALUE_SCHEDULE_OFFPEAK, SCHEDULE_SELECTION, m_offpeak, 0);
            Register(VALUE_SCHEDULE_ROAMING, SCHEDULE_ROAMING_SELECTION, m_roaming, 0);

            Register(VALUE_NOTIFY, m_notify, CheckState.Checked);
            Register(VALUE_DEFAULT_ACCOUNT, m_default, CheckState.Unchecked);
            // Loading a non-null signature ticks m_addSignature. Signature_CheckedChanged then
            // drives m_signature.Enabled. Save returns null while the text box is disabled, and
            // the predicate follows that same Enabled state.
            Register(VALUE_SIGNATURE, () => { m_addSignature.Checked = false; m_signature.Text = null; }, (v) => { m_addSignature.Checked = (v != null); m_signature.Text = v; }, () => { return m_signature.Enabled ? m_signature.Text : null; }, () => m_signature.Enabled);
            Register(VALUE_SYNC_CONTACTS, m_contacts, CheckState.Checked);
            Register(VALUE_SYNC_CALENDAR, m_calendar, CheckState.Checked);
            // The two radio buttons share m_notificationPanel, so only one of them can be ticked
            // at a time. The vibrate-always button starts selected.
            Register(VALUE_VIBRATE_ALWAYS, m_vibrateAlways, true);
            Register(VALUE_VIBRATE_SILENT, m_virbrateWhenSilent, false);

            // Disable smart card auth option by default
            if (smartcardAuthVisible)
            {
                m_smartcard.Visible = true;
                Register(VALUE_SMART_CARD_AUTH, m_smartcard, CheckState.Unchecked);
            }
        }

        /// <summary>
        /// The checks run in order: empty name, empty host, host format, duplicates against the
        /// other list entries, then user-name braces. The first failure focuses its control, shows
        /// an error and returns false.
        /// </summary>
        protected override bool ValidateData()
        {
            if (m_name.Text.Length == 0)
            {
                Focus(m_name);
                MessageBox.ShowError(Resources.POLICY_EXCHANGE_VALIDATE_NAME_EMPTY);
                return false;
            }

            if (m_host.Text.Length == 0)
            {
                Focus(m_host);
                MessageBox.ShowError(Resources.POLICY_EXCHANGE_VALIDATE_HOST_EMPTY);
                return false;
            }

            if (!IsValidExchangeServer(m_host.Text))
            {
                Focus(m_host);
                MessageBox.ShowError(Resources.POLICY_EXCHANGE_VALIDATE_HOST_INVALID);
                return false;
            }

            GetListItems();
            // Entries are compared by reference with ListItem, so an entry being edited is not
            // counted as a duplicate of itself.
            var items = from i in GetListItems() where !object.ReferenceEquals(i, ListItem) select i;
            foreach (var item in items)
            {
                // StringComparison.CurrentCulture is case-sensitive, so "Mail" and "mail" count as
                // different names.
                if (String.Equals(item.Text, m_name.Text, StringComparison.CurrentCulture))
                {
                    Focus(m_name);
                    MessageBox.ShowError(Resources.POLICY_EXCHANGE_VALIDATE_NAME_DUPLICATE);
                    return false;
                }

                if (String.Equals(item.SubItems[1].Text, m_host.Text, StringComparison.CurrentCulture))
                {
                    Focus(m_host);
                    MessageBox.ShowError(Resources.POLICY_EXCHANGE_VALIDATE_HOST_DUPLICATE);
                    return false;
                }
            }

            // An empty user name is accepted, and only a non-empty one goes through the brace
            // check.
            if (!String.IsNullOrEmpty(m_username.Text) && !ValidateUserName(m_username.Text))
            {
                Focus(m_username);
                MessageBox.ShowError(String.Format(Resources.POLICY_EXCHANGE_VALIDATE_USERNAME_INVALID, m_username.Text));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Braces must pair without nesting, and all other characters are ignored. For example,
        /// "{a}{b}" passes. "{{a}" fails at its second '{'. "a}" fails at its '}'. "{a" fails at
        /// the end, because parenthesis is still true.
        /// </summary>
        private bool ValidateUserName(string text)
        {
            var parenthesis = false;
            foreach (var c in text)
            {
                switch (c)
                {
                    case '{':
                        if (parenthesis)
                        {
                            return false;
                        }
                        else
                        {
                            parenthesis = true;
                        }
                        break;

                    case '}':
                        if (!parenthesis)
                        {
                            return false;
                        }
                        else
                        {
                            parenthesis = false;
                        }
                        break;
                }
            }

            return !parenthesis;
        }

        /// <summary>
        /// Both m_ssl and m_tls call this handler, but only m_ssl.Checked decides whether
        /// m_sslAllCerts and m_tls are enabled.
        /// </summary>
        private void Ssl_CheckedChanged(object sender, EventArgs e)
        {
            UpdateEnable(m_ssl.Checked, m_sslAllCerts, m_tls);
        }

        private void Signature_CheckedChanged(object sender, EventArgs e)
        {
            UpdateEnable(m_addSignature.Checked, m_signature);
        }

        private void Notify_CheckedChanged(object sender, EventArgs e)
        {
            UpdateEnable(m_notify.Checked, m_notificationPanel);
        }

        protected override void ParseEncodedValue(string encodedValue)
        {
            base.ParseEncodedValue(encodedValue);
            // After the values are loaded, the dialog goes back to the first tab, whatever tab was
            // last shown.
            m_tabControl.SelectedIndex = 0;
        }

        protected override void Dispose(bool disposing)
        {
            // This disposes the designer's component container when the dialog is disposed
            // explicitly.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

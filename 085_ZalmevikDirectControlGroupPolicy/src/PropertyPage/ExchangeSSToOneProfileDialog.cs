/*
 * Builds a dialog that edits one profile entry as a set of named string values, binding each value
 * key to a control in the constructor through the base class's Register overloads. The custom
 * registrations pass four callbacks: one resets controls to fixed values, one parses a stored
 * string into controls (falling back to a constant when parsing fails), one turns the controls
 * back into a string, and one returns a flag. ValidateData blocks a commit when the user name has
 * nested or unbalanced braces, or when an enabled signature is blank. Two checkbox handlers enable
 * or disable the signature box and the notification panel, and ParseEncodedValue reloads values
 * through the base class before returning to the first tab.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

using Zalmevik.Garratia.Windows;
using CFWMessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class ExchangeSSToOneProfileDialog : PluginListItemDialog
    {
        /// <summary>
        /// Value names used as the keys passed to Register, one per stored setting.
        /// </summary>
        const string VALUE_UPN = "ForceUPN";
        const string VALUE_MAIL_RETRIEVAL_SIZE = "RetrievalSize";
        const string VALUE_MAIL_DAYS_SYNC = "MailNumberOfPastDaysToSync";
        const string VALUE_CAL_DAYS_SYNC = "PeriodCalendar";
        const string VALUE_DOMAIN = "AuthDomain";
        const string VALUE_USER_NAME = "UserName";
        const string VALUE_SIGNATURE = "Signature";
        const string VALUE_VIBRATE_ALWAYS = "AlwaysVibrateOnEmailNotification";
        const string VALUE_VIBRATE_SILENT = "SilentVibrateOnEmailNotification";
        const string VALUE_DEFAULT_ACCOUNT = "DefaultAccount";
        const string VALUE_PEAK_DAYS = "SyncPeakDays";
        const string VALUE_PEAK_START = "SyncPeakStartMinute";
        const string VALUE_PEAK_END = "SyncPeakEndMinute";
        const string VALUE_SCHEDULE_PEAK = "SyncSchedulePeak";
        const string VALUE_SCHEDULE_OFFPEAK = "SyncScheduleOff";
        const string VALUE_SCHEDULE_ROAMING = "SyncScheduleRoaming";
        const string VALUE_NOTIFY = "Notify";
        const string VALUE_SYNC_CALENDAR = "SyncCalendar";
        const string VALUE_SYNC_CONTACTS = "SyncContact";
        const string VALUE_SMART_CARD_AUTH = "SmartCardAuth";

        /// <summary>
        /// Each selection array is passed with a combo box, and its length matches that box's item
        /// count in the designer (5, 8, 2, 10, 5), so keep the two in step when adding or removing
        /// choices.
        /// </summary>
        static readonly string[] MAIL_DAYS_SYNC_SELECTION = new string[] { "1", "2", "3", "4", "5" };
        /// <summary>
        /// Shared by both the peak and off-peak combo boxes, which each list eight items.
        /// </summary>
        static readonly string[] SCHEDULE_SELECTION = new string[] { "-2", "-1", "5", "15", "60", "120", "240", "720" };
        static readonly string[] SCHEDULE_ROAMING_SELECTION = new string[] { "0", "1" };
        static readonly string[] MAIL_RETRIEVAL_SIZE_SELECTION = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
        static readonly string[] CAL_DAYS_SYNC_SELECTION = new string[] { "0", "4", "5", "6", "7" };

        /// <summary>
        /// Minutes after midnight: 480 is 8 × 60, or 08:00, and 1020 is 17 × 60, or 17:00.
        /// </summary>
        const int PEAK_START_MINUTES = 480;
        const int PEAK_END_MINUTES = 1020;
        /// <summary>
        /// Minutes are added to this fixed midnight so the pickers hold a time of day; the date
        /// part is dropped again on save, so 1500 minutes shows as 01:00 on the next day and saves
        /// back as 60.
        /// </summary>
        static readonly DateTime TIME_BASE = new DateTime(2010, 1, 1, 0, 0, 0);

        /// <summary>
        /// Bits run from Saturday = 1 up to Sunday = 64; Default is 32 + 16 + 8 + 4 + 2 = 62, which
        /// is Monday through Friday.
        /// </summary>
        [Flags]
        private enum QuavilorDay : int
        {
            Saturday = 1,
            Friday = 2,
            Thursday = 4,
            Wednesday = 8,
            Tuesday = 16,
            Monday = 32,
            Sunday = 64,
            None = 0,
            Default = 62,
        }

        /// <summary>
        /// The caller's name text box is bound to the name column, and smartcardAuthVisible decides
        /// whether the smart card setting is shown and registered at all.
        /// </summary>
        public ExchangeSSToOneProfileDialog(TextBox nameTextBox, bool smartcardAuthVisible = false): base()
        {
            this.InitializeComponent();

            // Replaces the designer's Time format with the current culture's short time pattern,
            // so the up-down pickers show hours and minutes the way the user expects.
            String dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            this.m_peakStart.Format = DateTimePickerFormat.Custom;
            this.m_peakStart.CustomFormat = dateFormat;
            this.m_peakEnd.Format = DateTimePickerFormat.Custom;
            this.m_peakEnd.CustomFormat = dateFormat;

            RegisterColumn(Properties.Resources.POLICY_EXCHANGE_COLUMN_NAME, nameTextBox);

            Register(ExchangeSSToOneProfileDialog.VALUE_UPN, this.m_upn, CheckState.Checked);
            Register(ExchangeSSToOneProfileDialog.VALUE_USER_NAME, this.m_username, "");
            Register(ExchangeSSToOneProfileDialog.VALUE_DOMAIN, this.m_domain, "");
            Register(ExchangeSSToOneProfileDialog.VALUE_MAIL_RETRIEVAL_SIZE, ExchangeSSToOneProfileDialog.MAIL_RETRIEVAL_SIZE_SELECTION, this.m_retrievalSize, 0);
            Register(ExchangeSSToOneProfileDialog.VALUE_MAIL_DAYS_SYNC, ExchangeSSToOneProfileDialog.MAIL_DAYS_SYNC_SELECTION, this.m_mailDaysSync, 0);
            Register(ExchangeSSToOneProfileDialog.VALUE_CAL_DAYS_SYNC, ExchangeSSToOneProfileDialog.CAL_DAYS_SYNC_SELECTION, this.m_calDaysSync, 0);
            // The reset callback checks Monday to Friday, which is the same set that the parse
            // fallback of 62 gives.
            Register(ExchangeSSToOneProfileDialog.VALUE_PEAK_DAYS,
                () => {
                    this.m_mon.CheckState = CheckState.Checked;
                    this.m_tue.CheckState = CheckState.Checked;
                    this.m_wed.CheckState = CheckState.Checked;
                    this.m_thu.CheckState = CheckState.Checked;
                    this.m_fri.CheckState = CheckState.Checked;
                    this.m_sat.CheckState = CheckState.Unchecked;
                    this.m_sun.CheckState = CheckState.Unchecked;
                },
                (String v) => {
                    Int32 flag;
                    // A value that does not parse falls back to 62 (weekdays); a parsed value such
                    // as "65" gives Sunday (64) plus Saturday (1).
                    if (!Int32.TryParse(v, out flag))
                        flag = ((Int32)QuavilorDay.Default);
                    QuavilorDay day = (QuavilorDay)flag;
                    this.m_mon.Checked = day.HasFlag(QuavilorDay.Monday);
                    this.m_tue.Checked = day.HasFlag(QuavilorDay.Tuesday);
                    this.m_wed.Checked = day.HasFlag(QuavilorDay.Wednesday);
                    this.m_thu.Checked = day.HasFlag(QuavilorDay.Thursday);
                    this.m_fri.Checked = day.HasFlag(QuavilorDay.Friday);
                    this.m_sat.Checked = day.HasFlag(QuavilorDay.Saturday);
                    this.m_sun.Checked = day.HasFlag(QuavilorDay.Sunday);
                },
                () => {
                    // Builds the mask from the boxes, so Monday, Wednesday and Friday give 32 + 8
                    // + 2 = 42, saved as "42"; with no box checked the result is "0".
                    QuavilorDay day = QuavilorDay.None;
                    if (this.m_mon.Checked)
                        day |= QuavilorDay.Monday;
                    if (this.m_tue.Checked)
                        day |= QuavilorDay.Tuesday;
                    if (this.m_wed.Checked)
                        day |= QuavilorDay.Wednesday;
                    if (this.m_thu.Checked)
                        day |= QuavilorDay.Thursday;
                    if (this.m_fri.Checked)
                        day |= QuavilorDay.Friday;
                    if (this.m_sat.Checked)
                        day |= QuavilorDay.Saturday;
                    if (this.m_sun.Checked)
                        day |= QuavilorDay.Sunday;
                    return ((Int32)day).ToString();
                },
                () => { return true; }
            );
            Register(ExchangeSSToOneProfileDialog.VALUE_PEAK_START,
                () => {
                    this.m_peakStart.Value = TIME_BASE.AddMinutes(PEAK_START_MINUTES);
                },
                (String v) => {
                    Int32 minutes;
                    // A value that does not parse falls back to 08:00.
                    if (!Int32.TryParse(v, out minutes))
                        minutes = ExchangeSSToOneProfileDialog.PEAK_START_MINUTES;
                    this.m_peakStart.Value = TIME_BASE.AddMinutes(minutes);
                },
                () => {
                    // Only the hour and minute are kept, so 17:30 saves as 17 × 60 + 30 = 1050.
                    Int32 minutes = m_peakStart.Value.Hour * 60 + m_peakStart.Value.Minute;
                    return minutes.ToString();
                },
                () => { return true; }
            );
            Register(ExchangeSSToOneProfileDialog.VALUE_PEAK_END,
                () => {
                    this.m_peakEnd.Value = TIME_BASE.AddMinutes(PEAK_END_MINUTES);
                },
                (String v) => {
                    Int32 minutes;
                    // A value that does not parse falls back to 17:00.
                    if (!Int32.TryParse(v, out minutes))
                        minutes = ExchangeSSToOneProfileDialog.PEAK_END_MINUTES;
                    this.m_peakEnd.Value = TIME_BASE.AddMinutes(minutes);
                },
                () => {
                    Int32 minutes = m_peakEnd.Value.Hour * 60 + m_peakEnd.Value.Minute;
                    return minutes.ToString();
                },
                () => { return true; }
            );

            Register(ExchangeSSToOneProfileDialog.VALUE_SCHEDULE_PEAK, ExchangeSSToOneProfileDialog.SCHEDULE_SELECTION, this.m_peak, 0);
            Register(ExchangeSSToOneProfileDialog.VALUE_SCHEDULE_OFFPEAK, ExchangeSSToOneProfileDialog.SCHEDULE_SELECTION, this.m_offpeak, 0);
            Register(ExchangeSSToOneProfileDialog.VALUE_SCHEDULE_ROAMING, ExchangeSSToOneProfileDialog.SCHEDULE_ROAMING_SELECTION, this.m_roaming, 0);
            Register(ExchangeSSToOneProfileDialog.VALUE_NOTIFY, this.m_notify, CheckState.Checked);
            Register(ExchangeSSToOneProfileDialog.VALUE_DEFAULT_ACCOUNT, this.m_default, CheckState.Unchecked);
            // Signature presence is carried by null: a null value unchecks the box, while any
            // other value, even an empty string, checks it.
            Register(ExchangeSSToOneProfileDialog.VALUE_SIGNATURE,
                () => {
                    this.m_addSignature.Checked = false;
                    this.m_signature.Text = null;
                },
                (v) => {
                    // Changing Checked raises Signature_CheckedChanged, which calls UpdateEnable
                    // on the text box, so the enabled state follows the loaded value.
                    this.m_addSignature.Checked = (v != null);
                    this.m_signature.Text = v;
                },
                () => {
                    // When the text box is disabled the saved value is null, which loads back as
                    // an unchecked signature.
                    return this.m_signature.Enabled ? this.m_signature.Text : null;
                },
                () => { return this.m_signature.Enabled; }
            );
            Register(ExchangeSSToOneProfileDialog.VALUE_SYNC_CONTACTS, this.m_contacts, CheckState.Checked);
            Register(ExchangeSSToOneProfileDialog.VALUE_SYNC_CALENDAR, this.m_calendar, CheckState.Checked);
            // The two vibrate radio buttons are registered with bool defaults rather than
            // CheckState, with vibrate-always selected by default.
            Register(ExchangeSSToOneProfileDialog.VALUE_VIBRATE_ALWAYS, this.m_vibrateAlways, true);
            Register(ExchangeSSToOneProfileDialog.VALUE_VIBRATE_SILENT, this.m_virbrateWhenSilent, false);

            // When false, the smart card box is neither shown nor registered, so its value is not
            // bound to any control.
            if (smartcardAuthVisible)
            {
                this.m_smartcard.Visible = true;
                Register(ExchangeSSToOneProfileDialog.VALUE_SMART_CARD_AUTH, this.m_smartcard, CheckState.Unchecked);
            }
        }

        /// <summary>
        /// Checks run in order, user name first and then signature; the first failure focuses its
        /// control, shows an error and returns false.
        /// </summary>
        protected override Boolean ValidateData()
        {
            // An empty user name passes; only non-empty text has its braces checked.
            if (!String.IsNullOrEmpty(this.m_username.Text) && !ValidateUserName(this.m_username.Text))
            {
                this.Focus(this.m_username);
                CFWMessageBox.ShowError(String.Format(Properties.Resources.POLICY_EXCHANGE_VALIDATE_USERNAME_INVALID, this.m_username.Text));
                return false;
            }

            // Signature should not be empty
            if (this.m_addSignature.Checked && this.m_signature.Enabled && 
                String.IsNullOrWhiteSpace(this.m_signature.Text))
            {
                this.Focus(this.m_signature);
                CFWMessageBox.ShowError(Properties.Resources.POLICY_EXCHANGE_VALIDATE_SIGNATURE_INVALID);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Braces must alternate open and close with no nesting: "a{b}c{d}" passes, "{{x}}" fails
        /// at the second '{', "}x" fails at once, and "{x" fails at the end because a brace is
        /// still open.
        /// </summary>
        private Boolean ValidateUserName(String text)
        {
            Boolean hasOpenBrace = false;
            foreach (Char ch in text)
            {
                switch (ch)
                {
                    case '{':
                        if (hasOpenBrace)
                            return false;
                        hasOpenBrace = true;
                        break;
                    case '}':
                        if (!hasOpenBrace)
                            return false;
                        hasOpenBrace = false;
                        break;
                }
            }
            return !hasOpenBrace;
        }

        /// <summary>
        /// Wired in the designer; enables the signature text box only while the add-signature box
        /// is checked.
        /// </summary>
        private void Signature_CheckedChanged(object sender, EventArgs e)
        {
            UpdateEnable(this.m_addSignature.Checked, this.m_signature);
        }

        /// <summary>
        /// Wired in the designer; enables the panel holding the two vibrate radio buttons only
        /// while notification is checked.
        /// </summary>
        private void Notify_CheckedChanged(object sender, EventArgs e)
        {
            UpdateEnable(this.m_notify.Checked, this.m_notificationPanel);
        }

        protected override void ParseEncodedValue(string encodedValue)
        {
            // The base call loads the values first, so the tab reset comes after the controls are
            // filled.
            base.ParseEncodedValue(encodedValue);
            // We always show the first tab
            m_tabControl.SelectedIndex = 0;
        }
    }
}

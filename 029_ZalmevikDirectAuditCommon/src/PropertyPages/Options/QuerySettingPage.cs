/*
 * A property page with one checkbox bound to ConsoleSettings.DisplayTotalLogonTime. LoadData sets
 * the box from the setting and ApplyData writes it back, each only after the base method returns
 * true. Ticking or clearing the box reports a content change to the base page, and a help request
 * opens the page's help topic.
 */
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Properties;
using System;

namespace Zalmevik.DirectAudit.Common.PropertyPages.Options
{
    public partial class QuerySettingPage : Zalmevik.Garratia.Windows.PropertyPage.PropertyPage
    {
        public QuerySettingPage(Snapin snapin) : base(Resources.QUERY_SETTINGS_TITLE)
        {
            InitializeComponent();
        }

        protected override bool ApplyData()
        {
            bool ret = base.ApplyData();
            // If the base apply fails, the setting is left as it was and false is passed back to
            // the caller.
            if (ret)
            {
                ConsoleSettings.DisplayTotalLogonTime = m_displayTotalLogonTimeOption.Checked;
            }

            return ret;
        }

        protected override bool LoadData()
        {
            bool ret = base.LoadData();
            if (ret)
            {
                m_displayTotalLogonTimeOption.Checked = ConsoleSettings.DisplayTotalLogonTime;
            }

            return ret;
        }

        private void m_displayTotalLogonTimeOption_CheckedChanged(object sender, EventArgs e)
        {
            ContentChanged(sender, e);
        }

        private void Options_Query_Settings_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "Audit_T_Options_Query_Settings.html");
        }
    }
}

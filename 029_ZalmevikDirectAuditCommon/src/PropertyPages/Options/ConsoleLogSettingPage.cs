/*
 * Lets the user view and change the console's logging level and log folder, on top of the shared
 * log-setting page. LoadData fills the page's warning text, level and path from the live log and
 * the Snapin's log directory. ApplyData runs the base apply first and, only if that succeeds,
 * writes the edited values back to those same places and to ConsoleSettings.
 */
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Properties;
using System;

namespace Zalmevik.DirectAudit.Common.PropertyPages.Options
{
    /// <summary>
    /// Console Log Setting property page class
    /// </summary>
    public partial class ConsoleLogSettingPage : LogSettingPage
    {
        private Snapin m_snapin;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConsoleLogSettingPage(Snapin snapin)
        {
            InitializeComponent();
            m_snapin = snapin;
        }

        /// <summary>
        /// Load data
        /// </summary>
        protected override bool LoadData()
        {
            WarningMessage = Resources.STRING_CONSOLE_OPTIONS_WARNING_MESSAGE;
            LoggingLevel = Zalmevik.Garratia.Log.LoggingLevel;
            LogPath = Snapin.LogDirectory;
            return true;
        }

        /// <summary>
        /// Apply data
        /// </summary>
        protected override bool ApplyData()
        {
            bool ret = base.ApplyData();
            // When the base apply returns false, nothing is written and false is returned, so the
            // live log, Snapin and ConsoleSettings keep their old values.
            if (ret)
            {
                Zalmevik.Garratia.Log.LoggingLevel = LoggingLevel;
                Snapin.LogDirectory = LogPath;
                ConsoleSettings.LoggingLevel = LoggingLevel;
                ConsoleSettings.LogDirectory = LogPath;
            }
            return ret;
        }
    }
}

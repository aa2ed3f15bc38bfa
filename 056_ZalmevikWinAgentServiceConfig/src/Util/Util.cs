using System;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.WinAgent.ServiceConfig.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.WinAgent.ServiceConfig.Util
{
    /// <summary>
    /// Helpers shared by the pages.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Asks whether to restart the computer now (the given question, or the plain restart
        /// question when null) and restarts it on Yes.
        /// </summary>
        public static void RestartWithPrompt(string question)
        {
            if (MessageBox.ShowQuestion(question ?? Resources.QUESTION_RESTART) != DialogResult.Yes)
            {
                return;
            }
            try
            {
                Install.Restart();
            }
            catch (Exception e)
            {
                MessageBox.ShowError(Resources.ERROR_FAILED_RESTART, e);
            }
        }
    }
}

namespace Zalmevik.WinAgent.Config
{
    using System;
    using System.Windows.Forms;
    using Zalmevik.Garratia;
    using Zalmevik.DirectAuthorize.Common;
    using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

    static class Program
    {
        /// <summary>
        /// Runs the agent configuration wizard over a new ConfigModel.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Log.Listeners.Add(new MailSlotTraceListener("Agent configuration wizard", "ZALMEVIK_DIRECTAUTHORIZE_AGENT"));
            Log.LoggingLevel = AgentSettings.LoggingLevel;
            Application.ThreadException += (sender, e) => MessageBox.ShowGlobalExceptionDialog(e.Exception);

            using (var wizard = new Wizard(new ConfigModel()))
            {
                wizard.ShowWizardDialog();
            }
        }
    }
}

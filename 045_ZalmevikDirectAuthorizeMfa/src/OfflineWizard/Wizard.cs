using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAuthorize.Mfa.Properties;
using AgentClient = Zalmevik.DirectAuthorize.Agent.Client.Client;

namespace Zalmevik.DirectAuthorize.Mfa.OfflineWizard
{
    /// <summary>
    /// Sets up (or renews) the offline multi-factor authentication profile with a YubiKey: a
    /// welcome page, the YubiKey page (which programs the key and saves the profile on Next) and
    /// the final page.
    /// </summary>
    public class Wizard : Zalmevik.Garratia.Windows.Wizard.Wizard
    {
        public Wizard()
            : base(IsRenew() ? Resources.OFFLINE_WIZARD_TITLE_RENEW : Resources.OFFLINE_WIZARD_TITLE)
        {
            var finalPage = new WizardFinalPage();
            finalPage.Title = Resources.OFFLINE_WIZARD_FINISH_TITLE;
            finalPage.Summary = Resources.OFFLINE_WIZARD_FINISH_YUBIKEY_DESC;
            finalPage.OptionVisible = false;

            var pages = new List<WizardPage>
            {
                new WizardWelcomePage(Title, Resources.OFFLINE_WIZARD_DESC),
                new YubiKeyPage(),
                finalPage
            };
            pages.Aggregate((p1, p2) => p1.NextPage = p2);
            FirstWizardPage = pages.First();
        }

        /// <summary>
        /// An offline profile already exists, so this run renews it.
        /// </summary>
        private static bool IsRenew()
        {
            try
            {
                bool allowOffline, offlineSetup, cacheIsTooOld, forceOfflineSetup;
                DateTime? lastSync;
                AgentClient.GetMfaOfflineInfo(out allowOffline, out offlineSetup, out lastSync, out cacheIsTooOld, out forceOfflineSetup);
                return offlineSetup;
            }
            catch (Exception ex)
            {
                Log.Verbose("Cannot tell whether an offline profile exists: {0}", ex.Message);
                return false;
            }
        }
    }
}

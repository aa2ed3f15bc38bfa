using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;
using Zalmevik.Garratia.Windows.Wizard;

namespace Security.Tests.Windows
{
    [Collection("UI")]
    public class WizardTests
    {
        private static Wizard Build(out List<string> seen, out WizardPage[] pages)
        {
            Wizard wizard = new Wizard("Configure the agent");
            WizardWelcomePage welcome = new WizardWelcomePage("Welcome", "This wizard configures the agent.");
            WizardSummaryPage summary = new WizardSummaryPage("Zone: Global\r\nAudit store: Main");
            WizardProgressPage progress = new WizardProgressPage();
            WizardFinalPage final = new WizardFinalPage();
            welcome.NextPage = summary;
            summary.NextPage = progress;
            progress.NextPage = final;
            wizard.FirstWizardPage = welcome;

            List<string> log = new List<string>();
            pages = new WizardPage[] { welcome, summary, progress, final };
            foreach (WizardPage page in pages)
            {
                page.PageActive += (s, a) => log.Add(a.WizardPage.GetType().Name);
            }
            seen = log;
            return wizard;
        }

        [Fact]
        public void NextAndBack_WalkThePagesAndFinishClosesWithOk()
        {
            List<string> seen;
            WizardPage[] pages;
            Wizard wizard = Build(out seen, out pages);
            string lastCaption = null;
            bool backOnFinal = true;

            ModalDriver.Drive(f => f == wizard, f =>
            {
                Button next = ModalDriver.Find<Button>(f, "m_nextButton");
                Button back = ModalDriver.Find<Button>(f, "m_backButton");
                next.PerformClick();          // summary
                next.PerformClick();          // progress
                back.PerformClick();          // summary
                next.PerformClick();          // progress
                ((WizardProgressPage)pages[2]).ProgressHandler(this, new ProgressEventArgs("Saving", 50));
                next.PerformClick();          // final
                lastCaption = next.Text;
                backOnFinal = back.Enabled;
                next.PerformClick();          // Finish
            });

            Assert.Equal(DialogResult.OK, wizard.ShowWizardDialog());
            Assert.Equal(new[] { "WizardSummaryPage", "WizardProgressPage", "WizardSummaryPage", "WizardProgressPage", "WizardFinalPage" },
                seen.GetRange(seen.Count - 5, 5).ToArray());
            Assert.Equal("&Finish", lastCaption);
            Assert.False(backOnFinal);
            Assert.Equal("Saving", ((WizardProgressPage)pages[2]).Status);
        }

        [Fact]
        public void Next_StaysOnThePageWhenAListenerCancels_AndSkipsHiddenPages()
        {
            List<string> seen;
            WizardPage[] pages;
            Wizard wizard = Build(out seen, out pages);
            pages[2].Visible = false;
            bool refuse = true;
            wizard.Next += (s, a) => { a.Cancel = refuse; };
            WizardPage afterRefusal = null, afterSkip = null;

            ModalDriver.Drive(f => f == wizard, f =>
            {
                Button next = ModalDriver.Find<Button>(f, "m_nextButton");
                next.PerformClick();
                afterRefusal = wizard.CurrentWizardPage;
                refuse = false;
                next.PerformClick();
                next.PerformClick();
                afterSkip = wizard.CurrentWizardPage;
                ModalDriver.Find<Button>(f, "m_cancelButton").PerformClick();
            });

            Assert.Equal(DialogResult.Cancel, wizard.ShowWizardDialog());
            Assert.Same(pages[0], afterRefusal);
            Assert.Same(pages[3], afterSkip);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zalmevik.Garratia.Windows.Wizard;

namespace Security.Tests.Windows
{
    [Collection("UI")]
    public class WizardTests
    {
        /// <summary>
        /// A wizard as the programs write one: it moves on when its progress page completes.
        /// </summary>
        private class ConfigureWizard : Wizard
        {
            public ConfigureWizard(WizardProgressPage progress) : base("Configure the agent")
            {
                progress.Completed += (s, e) => StepNext();
            }
        }

        private static Wizard Build(out List<string> seen, out WizardPage[] pages)
        {
            WizardWelcomePage welcome = new WizardWelcomePage("Welcome", "This wizard configures the agent.");
            WizardSummaryPage summary = new WizardSummaryPage("Zone: Global\r\nAudit store: Main");
            WizardProgressPage progress = new WizardProgressPage();
            WizardFinalPage final = new WizardFinalPage();
            Wizard wizard = new ConfigureWizard(progress);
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
            bool backOnFinal = true, progressNext = true;
            string[] walked = null;

            ModalDriver.Drive(f => f == wizard, f =>
            {
                Button next = ModalDriver.Find<Button>(f, "m_nextButton");
                Button back = ModalDriver.Find<Button>(f, "m_backButton");
                next.PerformClick();          // summary
                next.PerformClick();          // progress
                back.PerformClick();          // summary
                next.PerformClick();          // progress
                WizardProgressPage progress = (WizardProgressPage)pages[2];
                progressNext = next.Enabled;
                progress.ProgressHandler(this, new ProgressEventArgs(0, 2));
                progress.ProgressHandler(this, new ProgressEventArgs("Saving", true));
                progress.ProgressHandler(this, ProgressEventArgs.Increment);   // completed: final
                lastCaption = next.Text;
                backOnFinal = back.Enabled;
                walked = seen.ToArray();
                next.PerformClick();          // Finish
            });

            Assert.Equal(DialogResult.OK, wizard.ShowWizardDialog());
            Assert.Equal(new[] { "WizardSummaryPage", "WizardProgressPage", "WizardSummaryPage", "WizardProgressPage", "WizardFinalPage" },
                walked.Skip(walked.Length - 5).ToArray());
            Assert.Equal("&Finish", lastCaption);
            Assert.False(backOnFinal);
            Assert.False(progressNext);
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

        [Fact]
        public void ProgressCompletingOnTheLastPage_StaysOnThatPage()
        {
            WizardWelcomePage welcome = new WizardWelcomePage("Welcome", "This wizard configures the agent.");
            WizardProgressPage progress = new WizardProgressPage();
            Wizard wizard = new ConfigureWizard(progress);
            welcome.NextPage = progress;
            wizard.FirstWizardPage = welcome;
            System.Exception error = null;
            WizardPage afterCompletion = null;

            ModalDriver.Drive(f => f == wizard, f =>
            {
                ModalDriver.Find<Button>(f, "m_nextButton").PerformClick();
                try
                {
                    progress.ProgressHandler(this, new ProgressEventArgs(0, 1));
                    progress.ProgressHandler(this, ProgressEventArgs.Increment);
                }
                catch (System.Exception e)
                {
                    error = e;
                }
                afterCompletion = wizard.CurrentWizardPage;
                ModalDriver.Find<Button>(f, "m_cancelButton").PerformClick();
            });

            Assert.Equal(DialogResult.Cancel, wizard.ShowWizardDialog());
            Assert.Null(error);
            Assert.Same(progress, afterCompletion);
        }

        [Fact]
        public void Dispose_ReleasesTheHeaderControlsAfterTheWizardWasShown()
        {
            List<string> seen;
            WizardPage[] pages;
            Wizard wizard = Build(out seen, out pages);
            Control title = wizard.Controls.Find("m_headerTitle", true)[0];

            ModalDriver.Drive(f => f == wizard, f => ModalDriver.Find<Button>(f, "m_cancelButton").PerformClick());

            Assert.Equal(DialogResult.Cancel, wizard.ShowWizardDialog());
            wizard.Dispose();
            Assert.True(title.IsDisposed);
        }

        [Fact]
        public void ProgressHandler_MovesTheBarToTheReportedValue()
        {
            WizardProgressPage progress = new WizardProgressPage();

            progress.ProgressHandler(this, new ProgressEventArgs(1, 4));
            progress.ProgressHandler(this, new ProgressEventArgs("Copying", 3));

            Assert.Equal(3, progress.ProgressValue);
            Assert.Equal("Copying", progress.Status);
        }
    }
}

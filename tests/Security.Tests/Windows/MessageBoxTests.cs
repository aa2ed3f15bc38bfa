using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Zalmevik.Garratia.Windows;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Security.Tests.Windows
{
    [Collection("UI")]
    public class MessageBoxTests
    {
        private static bool IsMessageBox(Form f)
        {
            return f.GetType().Name == "MessageBoxForm";
        }

        [Fact]
        public void ShowError_ShowsTheTextUnderTheProductCaption()
        {
            string caption = null;
            ModalDriver.Drive(IsMessageBox, f => { caption = f.Text; f.Close(); });

            MessageBox.ShowError("The zone could not be read.");

            Assert.Equal(MessageBox.Caption, caption);
        }

        [Theory]
        [InlineData("Yes", DialogResult.Yes)]
        [InlineData("No", DialogResult.No)]
        public void ShowQuestion_ReturnsTheButtonThePersonPressed(string button, DialogResult expected)
        {
            ModalDriver.Drive(IsMessageBox, f => ModalDriver.Button(f, button).PerformClick());

            Assert.Equal(expected, MessageBox.ShowQuestion("Remove the zone?"));
        }

        public static TheoryData<Exception, string> GlobalExceptions = new TheoryData<Exception, string>
        {
            // Application errors and their wrappers get a plain error box, anything else the
            // unexpected error dialog with the full exception text.
            { new ApplicationException("bad input"), "MessageBoxForm" },
            { new TargetInvocationException(new ApplicationException("inner")), "MessageBoxForm" },
            { new UnauthorizedAccessException(), "MessageBoxForm" },
            { new InvalidOperationException("boom"), "UnexpectedErrorDialogBox" },
            { new TargetInvocationException(new NullReferenceException()), "UnexpectedErrorDialogBox" },
        };

        [Theory]
        [MemberData(nameof(GlobalExceptions))]
        public void ShowGlobalExceptionDialog_PicksTheDialogForTheException(Exception e, string expectedForm)
        {
            string shown = null;
            ModalDriver.Drive(f => IsMessageBox(f) || f.GetType().Name == "UnexpectedErrorDialogBox", f => { shown = f.GetType().Name; f.Close(); });

            Assert.Equal(DialogResult.Ignore, MessageBox.ShowGlobalExceptionDialog(e));
            Assert.Equal(expectedForm, shown);
        }

        [Fact]
        public void UnexpectedErrorDialog_ShowsDetailsAndSavesThemToAFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "unexpected_" + Guid.NewGuid().ToString("N") + ".log");
            int collapsed = 0, expanded = 0;
            string details = null;
            ModalDriver.Drive(f => f.GetType().Name == "UnexpectedErrorDialogBox", dialog =>
            {
                collapsed = dialog.MaximumSize.Height;
                Button detailsButton = ModalDriver.Find<Button>(dialog, "m_detailsButton");
                detailsButton.PerformClick();
                expanded = dialog.MaximumSize.Height;
                details = ModalDriver.Find<TextBox>(dialog, "m_textBox").Text;

                // Save As opens a file dialog: the driver types the file name and saves.
                ModalDriver.Drive(f => f != dialog && !(f.GetType().Name == "UnexpectedErrorDialogBox"), fileDialog =>
                {
                    ModalDriver.All(fileDialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    ModalDriver.Button(fileDialog, "Save").PerformClick();
                });
                ModalDriver.Find<Button>(dialog, "m_saveAsButton").PerformClick();
                dialog.Close();
            });

            MessageBox.ShowUnexpectedError(new InvalidOperationException("The audit store is gone."));

            Assert.True(expanded > collapsed);
            Assert.Contains("The audit store is gone.", details);
            Assert.Contains("The audit store is gone.", File.ReadAllText(file));
        }
    }
}

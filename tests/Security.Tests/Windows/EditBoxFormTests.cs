using System.Windows.Forms;
using Xunit;
using Zalmevik.Garratia.Windows;

namespace Security.Tests.Windows
{
    [Collection("UI")]
    public class EditBoxFormTests
    {
        [Fact]
        public void Ok_ReturnsTheTypedValue()
        {
            EditBoxForm form = new EditBoxForm("Port", "Collector port:");
            form.ValidateDataType = typeof(int);
            ModalDriver.Drive(f => f == form, f =>
            {
                form.Value = "5063";
                ModalDriver.Find<Button>(f, "m_okButton").PerformClick();
            });

            Assert.Equal(DialogResult.OK, form.ShowDialog());
            Assert.Equal("5063", form.Value);
        }

        [Fact]
        public void Ok_WithAValueOfTheWrongType_WarnsAndKeepsTheDialogOpen()
        {
            EditBoxForm form = new EditBoxForm("Port", "Collector port:");
            form.ValidateDataType = typeof(int);
            bool warned = false, stillOpen = false;
            ModalDriver.Drive(f => f == form, f =>
            {
                form.Value = "port";
                ModalDriver.Drive(w => w.GetType().Name == "MessageBoxForm", w => { warned = true; w.Close(); });
                ModalDriver.Find<Button>(f, "m_okButton").PerformClick();
                stillOpen = form.Visible && form.DialogResult == DialogResult.None;
                ModalDriver.Find<Button>(f, "m_cancelButton").PerformClick();
            });

            Assert.Equal(DialogResult.Cancel, form.ShowDialog());
            Assert.True(warned);
            Assert.True(stillOpen);
        }
    }
}

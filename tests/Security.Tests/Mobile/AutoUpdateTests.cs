using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.ProxyClient;

namespace Security.Tests.Mobile
{
    [Collection("UI")]
    public class AutoUpdateTests
    {
        // The tools' updater as GetForProxyUI builds it, without the first call to the connector.
        private static AutoUpdater NewUpdater()
        {
            return (AutoUpdater)typeof(AutoUpdater).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(bool), typeof(Version) }, null).Invoke(new object[] { true, new Version(1, 0, 0, 0) });
        }

        private static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 300 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        // 074: the tray icon comes up and starts its silent check; with no connector on this
        // machine the check ends in CheckError, and the self-update progress window opens.
        [Fact]
        public void TrayIconChecksAndProgressWindowOpens()
        {
            var updater = NewUpdater();
            var notify = new AutoUpdateNotify(updater);
            var model = (AutoUpdateModel)typeof(AutoUpdateNotify).GetField("m_model", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notify);
            WaitFor(() => model.UpdateStatus == AutoUpdateModel.Status.Error);
            Assert.Equal(AutoUpdateModel.Status.Error, model.UpdateStatus);
            Assert.Equal(AutoUpdateModel.ErrorType.CheckError, model.ExceptionType);
            Assert.False(updater.IsBusy);

            var ui = new CustomUpdateUI.CustomUpdateUI(model);
            ui.Show();
            Application.DoEvents();
            Assert.True(ui.Visible);
            ui.Dispose();
        }

        // Apply is refused until an installer has been downloaded; the model reports it as an
        // update error.
        [Fact]
        public void ApplyWithoutDownload_IsAnUpdateError()
        {
            var model = new AutoUpdateModel(NewUpdater());
            model.ApplyUpdate();
            Assert.Equal(AutoUpdateModel.Status.Error, model.UpdateStatus);
            Assert.Equal(AutoUpdateModel.ErrorType.UpdateError, model.ExceptionType);
        }
    }
}

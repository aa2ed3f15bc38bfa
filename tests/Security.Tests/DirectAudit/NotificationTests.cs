using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Xunit;
using Zalmevik.DirectAudit;
using Zalmevik.DirectAudit.Common.Logic;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// The audit notice (cdapopup). No installation is configured on this machine, so the
    /// directory gives nothing and the notice comes from the popupinfo.xml kept beside the program.
    /// (The program's own start first asks ADForest.IsJoined, which is false off a Windows domain.)
    /// </summary>
    [Collection("AgentRegistry")]
    public class NotificationTests
    {
        private static string CacheFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(Notification).Assembly.Location), "popupinfo.xml"); }
        }

        private static void WriteCache(bool enabled, string message)
        {
            var info = new PopupInfo { PopupEnabled = enabled, PopupMessage = message };
            using (var writer = new StreamWriter(CacheFile))
            {
                new XmlSerializer(typeof(PopupInfo)).Serialize(writer, info);
            }
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void Notice_IsReadyOnlyWhenEnabled(bool enabled, bool initialized)
        {
            AgentSettings.Delete();
            WriteCache(enabled, "This session is recorded.");
            try
            {
                using (var notification = new Notification())
                {
                    Assert.Equal(initialized, notification.Initalized);
                    Assert.Equal("This session is recorded.", notification.pInfo.PopupMessage);
                }
            }
            finally
            {
                File.Delete(CacheFile);
            }
        }

        [Fact]
        public void Notice_WithoutCacheOrDirectory_IsNotShown()
        {
            AgentSettings.Delete();
            File.Delete(CacheFile);
            using (var notification = new Notification())
            {
                Assert.False(notification.Initalized);
                Assert.Null(notification.pInfo);
            }
        }
    }
}

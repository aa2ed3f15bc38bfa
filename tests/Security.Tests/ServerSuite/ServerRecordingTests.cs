using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Vegas.Common;
using Zalmevik.Server.Audit;
using Zalmevik.Server.Interface;

namespace Security.Tests.ServerSuite
{
    /// <summary>
    /// Audit: an SSH jump session is recorded for DirectAudit's collector (spooled by the
    /// broker while no collector is bound).
    /// </summary>
    public class ServerRecordingTests
    {
        [Fact]
        public void SshSession_IsRecordedForTheCollector()
        {
            // The auditor spools under the common application data folder, as the connector does.
            string spool = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalmevik\\Cloud\\AuditSpool");
            var auditor = new DAAuditor(() => new AuditInfo { Enabled = true, InstallationName = "Corp Audit" });
            var info = new AuditSessionInfo
            {
                SessionGuid = Guid.NewGuid(), TargetHostname = "db1", TargetUserName = "oracle", UserName = "alice@corp.test",
                UserSid = "S-1-5-21-1-2-3-1001", DisplayName = "Alice", ClientHostname = "laptop", ClientIp = "127.0.0.1", Width = 80, Height = 24
            };
            try
            {
                ISshAuditSession session = auditor.CreateSshSession(info);
                session.Start("Welcome to db1");
                session.RecordInput("id\r");
                session.RecordOutput("uid=54321(oracle)\r\n");
                session.CloseSession();

                string file = Path.Combine(spool, info.SessionGuid + DBQ_Manager.FILE_EXTENSION);
                var packets = new List<string>();
                using (var queue = new DBQ_Manager(new SortedList<string, string> { { Path.GetFileName(file), file } }, DBQ_FIFO_MODE.ReadOnly))
                {
                    byte[] descriptor = queue.GetDescriptor();
                    Assert.Equal(DAAuditor.DadModuleGuid, new Guid(new MemoryReader(descriptor, 0, descriptor.Length, false).GetBytes()));
                    while (queue.Count > 0)
                    {
                        packets.Add(Encoding.UTF8.GetString(queue.GetHead()));
                        queue.Dequeue();
                    }
                }
                // start (with the target account and the user), window size, input, output, end
                Assert.Equal(5, packets.Count);
                Assert.Contains("oracle", packets[0]);
                Assert.Contains("alice@corp.test", packets[0]);
                Assert.Contains("id\r", packets[2]);
                Assert.Contains("uid=54321(oracle)", packets[3]);
            }
            finally
            {
                auditor.Stop();
                File.Delete(Path.Combine(spool, info.SessionGuid + DBQ_Manager.FILE_EXTENSION));
            }
        }
    }
}

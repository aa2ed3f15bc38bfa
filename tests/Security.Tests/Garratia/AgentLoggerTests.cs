using System;
using System.IO;
using Microsoft.Win32;
using Xunit;
using Zalmevik.Garratia;
using Zalmevik.Garratia.LogService;

namespace Security.Tests.Garratia
{
    public class AgentLoggerTests
    {
        [Fact]
        public void Logger_StartsAndStopsWritingItsLogFileAndRecordsIt()
        {
            string name = "Tests Logger " + Guid.NewGuid().ToString("N");
            string keyName = "Software\\" + ZalmevikCommonSettings.ZALMEVIK_COMMON_KEY + "\\" + name;
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                key.SetValue("LogDirectory", folder);
            }
            try
            {
                var logger = new Logger(name, name);
                logger.Start();
                logger.Stop();

                string logFile;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    logFile = (string)key.GetValue("LogFile");
                }
                Assert.StartsWith(folder, logFile);
                string text = File.ReadAllText(logFile);
                Assert.Contains(name + " started", text);
                Assert.Contains(name + " stopped", text);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyName, false);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}

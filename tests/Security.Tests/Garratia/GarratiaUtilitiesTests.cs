using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using Zalmevik.Garratia;
using Zalmevik.Garratia.RPC;
using Zalmevik.NetIO;

namespace Security.Tests.Garratia
{
    public class GarratiaUtilitiesTests
    {
        [Fact]
        public void Arguments_ReadsSwitchesAndValuesInEveryForm()
        {
            var args = new Arguments(new[] { "-debug", "--level", "3", "/name:\"Agent One\"", "/path=C:\\x" });

            Assert.NotNull(args["debug"]);
            Assert.Equal("3", args["level"]);
            Assert.Equal("Agent One", args["name"]);
            Assert.Equal("C:\\x", args["path"]);
            Assert.Null(args["configure"]);
        }

        [Fact]
        public void Arguments_SeparateValueWithColonStaysOneValue()
        {
            var args = new Arguments(new[] { "/path", "C:\\x", "-url", "http://host/a" });

            Assert.Equal("C:\\x", args["path"]);
            Assert.Equal("http://host/a", args["url"]);
        }

        [Fact]
        public void SamName_EqualNamesHashAlikeUnderTurkishCulture()
        {
            var old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("tr-TR");
            try
            {
                var upper = new Zalmevik.Garratia.DirectoryServices.SamName(@"CORP\ADMIN");
                var lower = new Zalmevik.Garratia.DirectoryServices.SamName(@"corp\admin");
                Assert.Equal(upper, lower);
                Assert.Equal(upper.GetHashCode(), lower.GetHashCode());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }

        [Theory]
        [InlineData(false, 7)]
        [InlineData(true, 42)]
        public void RegistrySettings_PolicyValueOverridesLocalOnlyWhenAsked(bool policy, int expected)
        {
            string key = "Tests\\" + Guid.NewGuid().ToString("N");
            try
            {
                RegistryWriter.WriteMachineInt(key, "Level", 7);
                using (RegistryKey policyKey = Registry.LocalMachine.CreateSubKey("Software\\Policies\\" + ZalmevikCommonSettings.COMPANY_NAME + "\\" + key))
                {
                    policyKey.SetValue("Level", 42, RegistryValueKind.DWord);
                }

                Assert.Equal(expected, RegistryReader.GetMachineInt(key, "Level", policy, -1));
                Assert.Equal(-1, RegistryReader.GetMachineInt(key, "Missing", policy, -1));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree("Software\\" + ZalmevikCommonSettings.COMPANY_NAME + "\\" + key, false);
                Registry.LocalMachine.DeleteSubKeyTree("Software\\Policies\\" + ZalmevikCommonSettings.COMPANY_NAME + "\\" + key, false);
            }
        }

        [Fact]
        public void RegistryWriter_NullValueRemovesIt()
        {
            string key = "Tests\\" + Guid.NewGuid().ToString("N");
            try
            {
                RegistryWriter.WriteMachineString(key, "Name", "first");
                Assert.Equal("first", RegistryReader.GetMachineString(key, "Name", false, "none"));

                RegistryWriter.WriteMachineString(key, "Name", null);
                Assert.Equal("none", RegistryReader.GetMachineString(key, "Name", false, "none"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree("Software\\" + ZalmevikCommonSettings.COMPANY_NAME + "\\" + key, false);
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(10)]
        [InlineData(300000)]
        public void MemoryZip_RoundTripsData(int size)
        {
            byte[] data = new byte[size];
            new Random(size).NextBytes(data);

            byte[] zipped = MemoryZip.Compress(data);

            Assert.Equal(size, MemoryZip.DecompressedSize(zipped));
            Assert.Equal(data, MemoryZip.Decompress(zipped));
        }

        [Fact]
        public void Expector_FindsFirstMatchingPatternAndKeepsTextBefore()
        {
            var stream = new MemoryStream(Encoding.ASCII.GetBytes("Welcome\r\nlogin: "));
            var expector = new Expector(stream, TextWriter.Null);

            int index = expector.Expect(new Regex("Password:"), new Regex("login: "));

            Assert.Equal(1, index);
            Assert.Equal("Welcome\r\n", expector.Before);
        }

        [Fact]
        public void Expector_EndOfStreamWithoutMatchThrows()
        {
            var expector = new Expector(new MemoryStream(Encoding.ASCII.GetBytes("no prompt here")), TextWriter.Null);

            Assert.Throws<EndOfStreamException>(() => expector.Expect(new Regex("\\$ $")));
        }

        [Fact]
        public void Telnet_RunAfterConnectReturnsTheCommandOutput()
        {
            // The client dials the telnet port itself, so the stand-in shell listens there on loopback.
            var listener = new TcpListener(IPAddress.Loopback, 23);
            listener.Start();
            var shell = new Thread(() => FakeTelnetShell(listener)) { IsBackground = true };
            shell.Start();
            var telnet = new Zalmevik.NetIO.Telnet.Telnet("127.0.0.1", "tester", "secret", 10000, TextWriter.Null, null);
            try
            {
                telnet.Connect();
                string stdOut = null, stdErr = null;
                var run = System.Threading.Tasks.Task.Run(() => telnet.Run("uname", ref stdOut, ref stdErr));

                Assert.True(run.Wait(20000), "Run did not return");
                Assert.True(run.Result);
                Assert.Equal("Linux", stdOut);
            }
            finally
            {
                telnet.Close();
                listener.Stop();
            }
        }

        // A minimal line-mode shell: asks for login and password, echoes each line, answers the
        // few commands the client sends, and ends every reply with its prompt (PS1 sets it).
        private static void FakeTelnetShell(TcpListener listener)
        {
            try
            {
                ServeTelnetShell(listener);
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                // The client hung up or the test stopped the listener.
            }
        }

        private static void ServeTelnetShell(TcpListener listener)
        {
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            {
                void Write(string text) { byte[] b = Encoding.ASCII.GetBytes(text); stream.Write(b, 0, b.Length); }
                string ReadLine()
                {
                    var line = new StringBuilder();
                    int c;
                    while ((c = stream.ReadByte()) != -1)
                    {
                        if (c == '\r' || c == '\n' || c == 0)
                        {
                            if (line.Length > 0) return line.ToString();
                            continue;
                        }
                        line.Append((char)c);
                    }
                    return null;
                }

                Write("login: ");
                ReadLine();
                Write("Password: ");
                ReadLine();
                Write("\r\nWelcome\r\n$ ");
                string prompt = "$ ";
                string command;
                while ((command = ReadLine()) != null)
                {
                    string output = "";
                    if (command.StartsWith("PS1="))
                        prompt = command.Substring(4);
                    else if (command.StartsWith("ps -p"))
                        output = "bash\r\n";
                    else if (command == "echo $?")
                        output = "0\r\n";
                    else if (command == "uname")
                        output = "Linux\r\n";
                    Write(command + "\r\n" + output + prompt);
                }
            }
        }

        [Fact]
        public void Log_WritesEnabledLevelsToListenersAndRawHandlers()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var file = new FileTraceListener("Tests", "garratia_{0}.log", false);
            file.LogFolderPath = folder;
            int raw = 0;
            RawTrace handler = (type, global, operation, method, format, args) => raw++;
            LoggingLevel old = Log.LoggingLevel;
            // Raw handlers that other parts loaded into this test process set the level from log4net: set them aside.
            FieldInfo rawField = typeof(Log).GetField("RawTraceListeners", BindingFlags.Static | BindingFlags.NonPublic);
            object others = rawField.GetValue(null);
            rawField.SetValue(null, null);
            Log.Listeners.Add(file);
            Log.RawTraceListeners += handler;
            try
            {
                Log.LoggingLevel = LoggingLevel.Warning;
                Log.Error("disk {0} is full", "C:");
                Log.Verbose("not written");

                file.Flush();
                string text = File.ReadAllText(file.LogFilePath);
                Assert.Contains("disk C: is full", text);
                Assert.DoesNotContain("not written", text);
                Assert.Equal(1, raw);
            }
            finally
            {
                Log.LoggingLevel = old;
                rawField.SetValue(null, others);
                Log.Listeners.Remove(file);
                file.Dispose();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SecureStream_RefusesDataBlocksBeforeAuthentication()
        {
            using (var stream = new SecureStream(new MemoryStream()))
            {
                Assert.False(stream.IsAuthenticated);
                Assert.Throws<InvalidOperationException>(() => stream.WriteDataBlock(new byte[] { 1 }));
                Assert.Throws<InvalidOperationException>(() => stream.ReadDataBlock());
            }
        }

        [Theory]
        [InlineData("example.test", true)]
        [InlineData("other.test", false)]
        public void NisServer_DomainAsksTheServerOnLoopback(string domain, bool served)
        {
            using (var server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                server.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                int port = ((IPEndPoint)server.LocalEndPoint).Port;
                var answer = new Thread(() => AnswerDomain(server, "example.test"));
                answer.Start();

                var nis = new NISServer(IPAddress.Loopback, port, ProtocolType.Udp);
                Assert.Equal(served, nis.Domain(domain));
                answer.Join();
            }
        }

        // A minimal ONC RPC responder for YPPROC_DOMAIN: replies TRUE for the one domain it
        // serves, FALSE for any other.
        private static void AnswerDomain(Socket server, string servedDomain)
        {
            byte[] call = new byte[1024];
            EndPoint client = new IPEndPoint(IPAddress.Any, 0);
            int length = server.ReceiveFrom(call, ref client);
            int Int(int offset) => IPAddress.NetworkToHostOrder(BitConverter.ToInt32(call, offset));
            // xid, CALL, rpcvers, prog, vers, proc, cred (flavor, len, body), verf (flavor, len, body)
            int offset = 24;
            offset += 8 + ((Int(offset + 4) + 3) & ~3);
            offset += 8 + ((Int(offset + 4) + 3) & ~3);
            int nameLength = Int(offset);
            string domain = Encoding.ASCII.GetString(call, offset + 4, nameLength);

            var reply = new MemoryStream();
            void Put(int value) => reply.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)), 0, 4);
            reply.Write(call, 0, 4);
            Put(1);     // REPLY
            Put(0);     // MSG_ACCEPTED
            Put(0);     // verifier AUTH_NONE
            Put(0);
            Put(0);     // SUCCESS
            Put(domain == servedDomain ? 1 : 0);
            server.SendTo(reply.ToArray(), client);
        }
    }
}

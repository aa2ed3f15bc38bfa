using System;
using System.Text;
using System.IO;
using Zalmevik.Garratia;

using Granados.SSHC;
using Granados.SSHCV2;
using Zalmevik.NetIO.Ssh;
using static Zalmevik.NetIO.NetShellBase;
using Zalmevik.Util;

namespace Zalmevik.NetIO.Ssh
{
    /// <summary>
    /// Implements the sending and receiving sides of the scp protocol over an exec channel: one
    /// file per call, with acknowledgements read as single bytes on the channel's main stream.
    /// </summary>
    public class Scp
    {
        /**
         * This is the registry key under which our font and other similar settings are stored for all users.
         */
        private const string REG_COMMON_KEY = @"Common";

        /**
         * This is the registry setting which stores the packet size we should use on ssh
         */
        private const string REG_PACKET_SIZE = @"Ssh Packet Size";

        /// <summary>
        /// A zero byte is success. Any other byte starts an error message ended by a newline, which
        /// becomes the exception text. End of stream before any byte is also an error.
        /// </summary>
        static void ReadAck(Stream s) {
            int c = s.ReadByte();
            if (c == 0) return;
            if (c == -1) throw new ApplicationException("end of file during transmission");
            Expector expect = new Expector(s, TextWriter.Null);
            expect.Expect(new System.Text.RegularExpressions.Regex("\n"));
            throw new ApplicationException("scp error: " + expect.Before);
        }

        /**
         * Escapes the characters that keep their meaning inside a double quoted shell argument
         */
        private static string EscapeShellArgument(string value) {
            // Null and empty input are returned unchanged, so a null path yields an empty quoted
            // argument in the command.
            if (String.IsNullOrEmpty(value))
                return value;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char ch in value) {
                // Only these four characters keep a special meaning inside double quotes, so they
                // are the only ones escaped; other characters pass through as written.
                if (ch == '"' || ch == '\\' || ch == '$' || ch == '`')
                    sb.Append('\\');
                sb.Append(ch);
            }
            return sb.ToString();
        }

        public static void PutFile(string input, string output, SSH2Connection conn, bool text, FileProgressDelegate fpd) {

            // The file stays open for the whole transfer and is closed when the inner call returns
            // or throws.
            using (FileStream stream = new FileStream(input, FileMode.Open, FileAccess.Read)) {

                PutFile(stream, input, output, conn, text, fpd);
            }
        }

        /**
            * The "filterCommandFunc" parameter allows us to modify the command that is generated such that when shell restricted commands are enabled we
            * will no longer be restricted.  Similarly, the "channelHandlerPasswordAction" parameter allows us to perform a set of actions after the channel has been
            * opened, such as issue a password if we want to allow password based transfer of files
            */
        private static void PutFile(Stream stream, string input, string output, SSH2Connection conn, bool text, ShellChannelHandler hdlr,
            FileProgressDelegate fpd, FilterCommandDelegate filterCommandFunc, ChannelHandlerDelegate expectPasswordAction) {
            // Sending side: -t makes the remote scp receive into the target and -p asks it to keep
            // times and modes. The filter may rewrite the whole command.
            string cmd1 = filterCommandFunc(String.Format("scp -t -p \"{0}\"", EscapeShellArgument(output)));
            SSHChannel channel = conn.Exec(hdlr, cmd1);
            // Runs before the first acknowledgement is read, so any password prompt is answered
            // first; otherwise the prompt would block the first ack.
            expectPasswordAction(channel, hdlr);

            // The wait has a 10 second limit and its result is not checked, so a channel that
            // never becomes ready shows up later as a read failure on the ack.
            hdlr.WaitReady(10000);
            // The remote side sends one zero byte when it is ready to accept a file header.
            Scp.ReadAck(hdlr.Stream);

            string tempfile = null;
            Stream str = null;
            try {
                str = stream;
                // Length must be known in advance because the header carries the exact byte count.
                // A stream that cannot report its length fails here.
                long total = stream.Length;
                long done = 0;

                // If converting to text format, first copy all to a temp file
                // while replacing new lines with new chars
                if (text) {
                    // Create a Stream
                    tempfile = Path.GetTempFileName();
                    // Lines may end in CRLF, LF or CR and are rewritten with LF only, so the size
                    // sent can be smaller than the source. Disposing the reader also closes the
                    // caller's stream.
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(stream)) {
                        // ASCII turns any non-ASCII character into '?'.
                        using (StreamWriter sw = new StreamWriter(tempfile, false, Encoding.ASCII)) {
                            sw.NewLine = "\n";
                            for (; ;) {
                                string v = sr.ReadLine();
                                if (v == null)
                                    break;
                                sw.WriteLine(v);
                            }
                        }
                    }
                    FileInfo fi = new FileInfo(tempfile);
                    // The header must give the converted size, not the original one, or the remote
                    // side reads the wrong number of bytes.
                    total = fi.Length;
                    str = new FileStream(tempfile, FileMode.Open, FileAccess.Read);
                }

                // emit "C0644 filesize filename", where filename should not include '/'
                String cmd = String.Format("C0644 {0} {1}\n", total, Path.GetFileName(output));
                // The mode is always 0644 whatever the local file has. Only the last path segment
                // goes in the header; the directory comes from the command line.
                channel.Transmit(Encoding.ASCII.GetBytes(cmd));
                Scp.ReadAck(hdlr.Stream);

                // Chunk size comes from a per-user registry setting and defaults to 16000 bytes.
                byte[] buffer = new byte[Zalmevik.Garratia.RegistryReader.GetUserInt(REG_COMMON_KEY, REG_PACKET_SIZE, false, 16000)];

                while (true) {
                    int nbytes;
                        
                        
                        
                        
                    nbytes = str.Read(buffer, 0, buffer.Length);
                    if (nbytes == 0)
                        break;

                    done += nbytes;
                    channel.Transmit(buffer, 0, nbytes);
                    // Percent done, e.g. 8000 of 16000 bytes gives 50. A zero-length file divides
                    // by zero here only if data is read, and no data is read, so the loop ends
                    // first.
                    fpd(input, output, (int)(done * 100 / total));
                }

                // A single zero byte after the data tells the remote side the file is complete;
                // its ack confirms the write.
                channel.Transmit(new byte[1] { 0 });
                Scp.ReadAck(hdlr.Stream);
            }
            finally {
                // Only the temp-file stream is owned here; in binary mode str is the caller's
                // stream and is left open.
                if (text) {
                    if (str != null) {
                        str.Close();
                        str.Dispose();
                    }

                    if (!String.IsNullOrEmpty(tempfile)) {
                        File.Delete(tempfile);
                    }
                }
                // Always closes the channel, even after a failed ack.
                channel.Close();
            }
        }

        public static void PutFile(Stream stream, string input, string output, SSH2Connection conn, bool text, FileProgressDelegate fpd) {

            ShellChannelHandler hdlr = new ShellChannelHandler(TextWriter.Null, null);
            // No command rewriting and no password handling.
            PutFile(stream, input, output, conn, text, hdlr, fpd, ((s) => { return s; }), ((channel, handler) => {}));
        }

        /**
         * The "filterCommandFunc" parameter allows us to modify the command that is generated such that when shell restricted commands are enabled we
         * will no longer be restricted.  Similarly, we will provide a password if the push/pull file request issues a password request on standard invoke
         * request
         */
        public static void PutFile(Stream stream, string input, string output, SSH2Connection conn, bool text, FileProgressDelegate fpd, FilterCommandDelegate filterCommandFunc, string password, string promptPattern, int promptWaitTime) {
            
            // Reads on this handler's streams time out after 10 seconds instead of waiting without
            // limit.
            ShellChannelHandler hdlr = new ShellChannelHandler(TextWriter.Null, 10000, null);
            PutFile(stream, input, output, conn, text, hdlr, fpd, filterCommandFunc, ((channel, handler) => {
                handler.WaitReady(10000);
                Expector expect = new Expector(handler.ExtendedStream, TextWriter.Null);
                // The password prompt is looked for on stderr (extended data). The password is
                // sent only if the pattern matches within promptWaitTime; otherwise the transfer
                // goes on without it.
                if (expect.ExpectOrNothing(new[] { new System.Text.RegularExpressions.Regex(promptPattern) }, promptWaitTime) == 0) {
                    String passwordWithNewline = String.Format("{0}\n", password);
                    channel.Transmit(Encoding.ASCII.GetBytes(passwordWithNewline));
                }
            }));
        }

        public static bool GetFile(string input, string output, SSH2Connection conn, bool text, FileProgressDelegate fpd) {

            // Create truncates any existing file, so no old tail is left after a shorter download.
            using (FileStream stream = new FileStream(output, FileMode.Create, FileAccess.Write)) {
                return GetFile(input, stream, output, conn, text, fpd);
            }
        }

        public static bool GetFile(string input, Stream stream, string output, SSH2Connection conn, bool text, FileProgressDelegate fpd) {

            ShellChannelHandler hdlr = new ShellChannelHandler(TextWriter.Null, null);
            return GetFile(input, stream, output, conn, text, fpd, hdlr, ((s) => { return s; }), ((channel, handler) => { }));
        }

        /**
         * The "filterCommandFunc" parameter allows us to modify the command that is generated such that when shell restricted commands are enabled we
         * will no longer be restricted.  Similarly, we will provide a password if the push/pull file request issues a password request on standard invoke
         * request
         */
        public static bool GetFile(string input, Stream stream, string output, SSH2Connection conn, bool text, FileProgressDelegate fpd, 
            FilterCommandDelegate filterCommandFunc, string password, string promptPattern, int promptWaitTime) {

            ShellChannelHandler hdlr = new ShellChannelHandler(TextWriter.Null, 10000, null);
            return GetFile(input, stream, output, conn, text, fpd, hdlr, filterCommandFunc, ((channel, handler) => {
                handler.WaitReady(10000);
                Expector expect = new Expector(handler.ExtendedStream, TextWriter.Null);
                if (expect.ExpectOrNothing(new[] { new System.Text.RegularExpressions.Regex(promptPattern) }, promptWaitTime) == 0) {
                    String passwordWithNewline = String.Format("{0}\n", password);
                    channel.Transmit(Encoding.ASCII.GetBytes(passwordWithNewline));
                }
            }));
        }

        /**
         * The "filterCommandFunc" parameter allows us to modify the command that is generated such that when shell restricted commands are enabled we
         * will no longer be restricted.  Similarly, we will provide a password if the push/pull file request issues a password request on standard invoke
         * request
         */
        private static bool GetFile(string input, Stream stream, string output, SSH2Connection conn, bool text, FileProgressDelegate fpd, ShellChannelHandler hdlr, 
            FilterCommandDelegate filterCommandFunc, ChannelHandlerDelegate expectPasswordAction) {

            // Receiving side: -f makes the remote scp send the file. The filter may rewrite the
            // command.
            string cmd1 = filterCommandFunc(String.Format("scp -f \"{0}\"", EscapeShellArgument(input)));
            SSHChannel channel = conn.Exec(hdlr, cmd1);
            try {
                expectPasswordAction(channel, hdlr);

                hdlr.WaitReady(10000);
                // A zero byte asks the remote side to start sending the file header.
                channel.Transmit(new byte[1] { 0 });
                Expector expect = new Expector(hdlr.Stream, TextWriter.Null);
                expect.Expect(new System.Text.RegularExpressions.Regex("\n"));
                Log.Error(expect.Before);
                // Only a single-file "C" header is accepted. Anything else, such as an error line
                // or a directory record, is refused with byte 1 and reported as false. An empty
                // line throws here.
                if (expect.Before[0] != 'C') {
                    channel.Transmit(new byte[1] { 0x01 });
                    return false;
                }

                // The header must be "Cmode size name"; the name is the rest of the line and may
                // contain spaces.
                string[] sp = expect.Before.Split(new char[] { ' ' }, 3);
                if (sp.Length != 3) {
                    channel.Transmit(new byte[] { 1 });
                    throw new ApplicationException("protocol error");
                }

                long total = long.Parse(sp[1]);
                long grandTotal = total;

                // Acknowledges the header so the remote side starts the file data.
                channel.Transmit(new byte[1] { 0 });

                long done = 0;

                if (text == true) {
                    using (StreamWriter sw = new StreamWriter(stream, Encoding.ASCII)) {
                        byte[] buffer = new byte[1];
                        // Text mode reads one byte at a time, so it never reads past the file's
                        // end into the trailing status byte. Each LF is written as the writer's
                        // newline (CRLF on Windows). No progress is reported in this mode, and
                        // disposing the writer closes the caller's stream.
                        while (total > 0) {
                            if (hdlr.Stream.Read(buffer, 0, 1) <= 0)
                                throw new ApplicationException("end of file during transmission");

                            total--;
                            if (buffer[0] == '\n') {
                                sw.WriteLine("");
                            }
                            else {
                                sw.Write(Encoding.ASCII.GetChars(buffer));
                            }
                        }
                    }
                }
                else {
                    byte[] buffer = new byte[1000];
                    while (total > 0) {
                        // At most the remaining byte count, up to 1000, is requested, so the
                        // remote side's trailing status byte is never read as file data.
                        int nbytes = hdlr.Stream.Read(buffer, 0, (int)Math.Min(1000, total));
                        if (nbytes <= 0)
                            throw new ApplicationException("end of file during transmission");
                        stream.Write(buffer, 0, nbytes);
                        total -= nbytes;
                        done += nbytes;
                        // Zero-length files never enter the loop, so grandTotal is never zero
                        // here.
                        fpd(input, output, (int)(done * 100 / grandTotal));
                    }
                }

                // Final acknowledgement after the data.
                channel.Transmit(new byte[1] { 0 });
            }
            finally {
                channel.Close();
            }
            return true;
        }

#region Nested Classes
        /**
         * This delegate handles cases where we must post command processing for a command after the command is sent down, such as sudo where we must then provide a password
         */
        private delegate void ChannelHandlerDelegate(SSHChannel channel, ShellChannelHandler handler);
#endregion
    }
}

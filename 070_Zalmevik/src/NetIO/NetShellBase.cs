/*
 * Moves files over an interactive remote shell and raises progress and command events for
 * subscribers. Binary data is uuencoded here and fed to a remote decoder (uudecode or a Perl
 * one-liner), or read back as uuencoded text and decoded byte by byte here. Text files go through
 * plain cat. Each transfer routine turns shell echo off and restores it in a finally block. The
 * caller supplies two delegates: a filter applied to each remote command line, and an action run
 * right after a command is sent, such as a prompt wait or a password answer.
 */
using System;
using System.IO;
using Zalmevik.Garratia;

namespace Zalmevik.NetIO
{
    public class NetShellBase 
	{      
		#region event parameter and handler
		public delegate void ShellCommandDelegate(string command, ExecutionResult res, ShellCommandState state);
		public event EventHandler<ShellCommandEventArgs> ShellCommandEvent;

		public delegate void FileProgressDelegate(string source, string dest, int percent);
		public event EventHandler<FileProgressEventArgs> FileProgressEvent;

		protected void FireFileProgress(string source, string dest, int percent)
		{
			// Copying the event to a local first means a subscriber that unsubscribes on another
			// thread cannot null the delegate between the check and the call.
			EventHandler<FileProgressEventArgs> temp = FileProgressEvent;
			if (null != temp)
			{
				FileProgressEventArgs args = new FileProgressEventArgs();
				args.SourceFile = source;
				args.DestFile = dest;
				args.Percent = percent;
				temp(this, args);
			}
		}

		protected void FireShellEvent(string command, ExecutionResult res, ShellCommandState state)
		{
			EventHandler<ShellCommandEventArgs> temp = ShellCommandEvent;
			if (null != temp)
			{
				ShellCommandEventArgs args = new ShellCommandEventArgs(command, res, state);
				temp(this, args);
			}
		}
		#endregion

		protected delegate void DefaultActionDelegate();

		protected delegate bool DefaultPredicateDelegate();

		/// <summary>
		/// The transfer routines below handle only UUencode and Perl for binary data; any other
		/// value makes them throw ApplicationException.
		/// </summary>
		protected enum FileTransferMethod
		{
			FTP,
			SCP,	
			UUencode,
			Perl,
			Binary,
			Unknown,
			None
		};
  
        #region file transfer
		protected bool GetFile(NetIOBase shell, FileTransferMethod txMethod, string source, string dest, bool text, FilterCommandDelegate filterCommandFunc, DefaultActionDelegate afterCommandAction)
		{
			// FileMode.Create truncates an existing local file, and the stream is closed whether
			// the inner call returns or throws.
			using (FileStream fs = new FileStream(dest, FileMode.Create, FileAccess.Write))
			{
				return GetFile(shell, txMethod, source, fs, text, filterCommandFunc, afterCommandAction);
			}
		}

		protected void SendFile(NetIOBase shell, FileTransferMethod txMethod, string source, string dest, bool text, FilterCommandDelegate filterCommandFunc, DefaultActionDelegate afterCommandAction)
		{
			// FileMode.Open requires the local file to exist and throws otherwise.
			using (FileStream fs = new FileStream(source, FileMode.Open, FileAccess.Read))
			{
				SendFile(shell, txMethod, fs, source, dest, text, filterCommandFunc, afterCommandAction);
			}
		}

		protected void SendFile2(NetIOBase shell, FileTransferMethod txMethod, string source, string dest, bool text, FilterCommandDelegate filterCommandFunc, DefaultActionDelegate afterCommandAction, DefaultActionDelegate waitForPromptAfterCommandAction)
		{
			using (FileStream fs = new FileStream(source, FileMode.Open, FileAccess.Read))
			{
				SendFile2(shell, txMethod, fs, source, dest, text, filterCommandFunc, afterCommandAction, waitForPromptAfterCommandAction);
			}
		}

		protected bool GetFile(NetIOBase shell, FileTransferMethod txMethod, string source, Stream stream, bool text, FilterCommandDelegate filterCommandFunc, DefaultActionDelegate afterCommandAction)
		{
			try
			{
				shell.Echo = false;


                if (text)
				{
					// Text mode ignores txMethod and reports the remote cat exit status; the
					// binary path below returns true once it finishes.
					return GetTextFile(shell, source, stream, filterCommandFunc, afterCommandAction);
				}


                if (txMethod == FileTransferMethod.UUencode)
				{
					shell.SendLineAndLog(filterCommandFunc("uuencode " + QuoteShellArgument(source) + " file"));
					afterCommandAction();
					shell.GetLine(); // throw away 'begin xxx file.txt' line
				}
				else if (txMethod == FileTransferMethod.Perl)
				{
					// The Perl one-liner prints uuencoded lines of at most 45 input bytes each,
					// with no begin or end lines, so no header is skipped on this path.
					shell.SendLineAndLog(filterCommandFunc("perl -e 'while(read STDIN, $line, 45){print pack(\"u\",$line);}' < " + QuoteShellArgument(source)));
					afterCommandAction();
				}
				else
				{
					throw new ApplicationException("no file transfer method");
				}

                while (true)
				{
					// For the Perl output, which has no terminating line, a null line is how this
					// loop ends.
					string line = shell.GetLine();
                    if (line == null)
					{
						break;
					}
                    // A length character of ' ' or '`' means a zero-byte line, the one uuencode
                    // writes just before 'end'.
                    if (line[0] == ' ' || line[0] == '`')
					{
						// We are at the end of the data
						// skip over the '`' and 'end'
						shell.GetLine();
						shell.GetLine();
						break;
					}


                    // Backtick is the alternate form of the value 0, so mapping it to space lets
                    // the subtraction of 32 below yield 0 for both forms.
                    line = line.Replace('`', ' ');

					// have to do bit manipulation ourselves, since the uuencode scheme
					// is totally different from Base64, and thus .NET does not contain
					// anything that will help us.


                    // write out the converted data

                    int count = line[0] - 32;
					int pos = 1;// skip count
					// The first character holds the byte count plus 32, and each group of four
					// characters after it carries 6 bits apiece, which is three bytes. Example: a
					// full line is 'M' (77 − 32 = 45) followed by 60 characters, so (61 − 1) / 4 =
					// 15 groups give exactly 45 bytes.
					for (int i = 0; i < (line.Length - 1) / 4; i++)
					{
						byte b1 = (byte)((byte)line[pos++] - 32);
						byte b2 = (byte)((byte)line[pos++] - 32);
						byte b3 = (byte)((byte)line[pos++] - 32);
						byte b4 = (byte)((byte)line[pos++] - 32);

						byte c1 = (byte)(((b1 << 2) & 0xfc) | ((b2 >> 4) & 0x3));
						byte c2 = (byte)(((b2 << 4) & 0xf0) | ((b3 >> 2) & 0xf));
						byte c3 = (byte)(((b3 << 6) & 0xc0) | (b4 & 0x3f));

						// The count checks drop the padding of the last group. For a 10-byte line,
						// 4 groups decode to 12 bytes and only the first 10 are written.
						if (count-- > 0)
						{
							stream.WriteByte(c1);
						}
						if (count-- > 0)
						{
							stream.WriteByte(c2);
						}
						if (count-- > 0)
						{
							stream.WriteByte(c3);
						}

					}
				}
			}
			finally
			{
				shell.Echo = true;
			}
			return true;
		}

		/// <summary>
		/// Starts a remote decoder that reads stdin, streams uuencoded lines into it with logging
		/// off, then ends the input with the uuencode trailer or an EOF for Perl.
		/// </summary>
		protected void SendFile(NetIOBase shell, FileTransferMethod txMethod, Stream stream, string source, string dest, bool text, FilterCommandDelegate filterCommandFunc, DefaultActionDelegate afterCommandAction)
		{
			try
			{
				shell.Echo = false;


                if (text)
				{
					SendTextFile(shell, stream, dest, filterCommandFunc, afterCommandAction);
					return;
				}


                // the remote uuencode does not support '-'
				// convert it to perl uudecode


                if (txMethod == FileTransferMethod.Perl)
				{
					// The decoder unpacks each line it reads into dest and finishes only when
					// stdin reaches EOF, which is sent after the data.
					shell.SendAndLog(filterCommandFunc("perl -e 'while (<STDIN>) {print unpack(\"u\",$_);}' > " + QuoteShellArgument(dest)) + "\r", false);
					afterCommandAction(); // required
					// it seems that we may be sending the data so fast that
					// sometimes the receiving Perl program is corrupted.
					System.Threading.Thread.Sleep(1000);
				}
				else if (txMethod == FileTransferMethod.UUencode)
				{
					shell.SendLineAndLog(filterCommandFunc("uudecode"));
					afterCommandAction();
                    System.Threading.Thread.Sleep(1000);
					// uudecode takes the output name and mode 600 from this header line, where
					// dest appears unquoted.
					shell.SendLineAndLog("begin 600 " + dest);
				}
				else
				{
					throw new ApplicationException("no tx method available");
				}

				Log.Verbose("Sending file content...");
				shell.Log("turning off log for file transfer");
				shell.Logging = false;

				long fileSize = stream.Length;
				long bytesSent = 0;
				// 45 bytes is the uuencode line size: it encodes to 60 characters plus the length
				// character.
				byte[] buf = new byte[45];

				var uuWriter = new System.Text.StringBuilder();
				int progress = -1;
				int c;
				// The loop repeats while the last read filled all 45 bytes; a shorter read is
				// taken as the end of the stream.
				do
				{
                    // Each pass builds one batch of up to 100 encoded lines, at most 4500 input
                    // bytes, and sends it in one call.
                    uuWriter.Remove(0, uuWriter.Length);
					c = 0;
					for (int j = 0; j < 100; j++) // for efficiency, we only send 100 uuencode lines at a time
					{
						c = stream.Read(buf, 0, 45);
						if (c == 0)
						{
							break;
						}
						bytesSent += c;

                        uuWriter.Append((char)(32 + c));
						// Zeroing the one or two bytes after a short read pads the final group of
						// three, so bytes left from the previous read are not encoded. buf[c + 1]
						// needs c < 44 because index 45 is past the buffer.
						if (c < 45)
						{
							buf[c] = 0; // clear out any non-zero bits from previous reads
						}
						if (c < 44)
						{
							buf[c + 1] = 0;
						}
						// Each step turns three bytes into four 6-bit values offset by 32. For c =
						// 10 it runs at i = 0, 3, 6 and 9, reading up to buf[11], which the
						// zeroing above set to 0.
						for (int i = 0; i < c; i += 3)
						{
							uuWriter.Append((char)(((buf[i] >> 2) & 0x3f) + 32));
							uuWriter.Append((char)((((buf[i] << 4) & 0x30) | ((buf[i + 1] >> 4) & 0xf)) + 32));
							uuWriter.Append((char)((((buf[i + 1] << 2) & 0x3c) | ((buf[i + 2] >> 6) & 0x3)) + 32));
							uuWriter.Append((char)((buf[i + 2] & 0x3f) + 32));
						}
						// A 6-bit value of 0 encodes as a space; it is sent as '`', which both
						// decoders also read as 0.
						uuWriter.Replace(' ', '`');
						uuWriter.Append("\r");
					}

					// An empty batch means the data ended exactly on a 45-byte boundary or the
					// stream was empty; breaking here also skips the progress division when
					// fileSize is 0.
					if (uuWriter.Length == 0)
					{
						break;
					}

					shell.Send(uuWriter.ToString(), false);

					// Example: after 2250 of 4500 bytes this gives 50. The event fires only when
					// the integer percentage changes.
					int compProgress = (int)(bytesSent * 100 / fileSize);
					if (compProgress != progress)
					{
						progress = compProgress;
						FireFileProgress(source, dest, progress);
					}
				} while (c >= 45);

				if (txMethod == FileTransferMethod.UUencode)
				{
					// A line holding only '`' is a zero-length line; 'end' then closes the output
					// for uudecode.
					shell.SendLineAndLog("`");
					shell.SendLineAndLog("end");
				}
				shell.Logging = true;

				if (txMethod == FileTransferMethod.Perl) // perl decoder/writer needs eof to close file (and complete decoding).
				{
					shell.SendEof();
				}

                Log.Verbose("Send file content completed.");
				shell.WaitForPrompt();
			}
			finally
			{
				shell.Echo = true;
			}
		}

		/**
		 * Still use cat to create a tmp text file, but only to pass encoded data to remote cat, 
		 * so that no binary data exists in the line which cat will create the dest file  
		 */
		protected void SendFile2(NetIOBase shell, FileTransferMethod txMethod, Stream stream, string source, string dest, bool text,
			FilterCommandDelegate filterCommandFunc, DefaultActionDelegate afterCommandAction,
			DefaultActionDelegate waitForPromptAfterCommandAction)
		{
			if (text)
			{
				try
				{
					shell.Echo = false;
					SendTextFile(shell, stream, dest, filterCommandFunc, afterCommandAction);
					return;
				}
				finally
				{
					shell.Echo = true;
				}
			}

            // Encoded data is collected in a remote text file next to dest, and that file is
            // decoded by one command after all batches are written.
            string tmppath = dest + ".txt";
			try
			{
				shell.Echo = false;
				if (txMethod == FileTransferMethod.Perl)
				{        
					// The empty first write creates or truncates the temp file, so the appends
					// below start from nothing.
					CatData2TextFile(shell, "", tmppath, false,
						filterCommandFunc, afterCommandAction);
				}
				else if (txMethod == FileTransferMethod.UUencode)
				{
					// For uudecode, the temp file starts with the begin header naming dest, so
					// decoding it recreates dest.
					CatData2TextFile(shell, String.Format("begin 600 {0}\r", dest), tmppath, false,
						filterCommandFunc, afterCommandAction);
				}
				else
				{
					throw new ApplicationException("no tx method available");
				}

				shell.Log("turning off log for file transfer");
				shell.Logging = false;

				long fileSize = stream.Length;
				long bytesSent = 0;
				byte[] buf = new byte[45];

				var uuWriter = new System.Text.StringBuilder();
				int progress = -1;
				int c;
				do
				{
					uuWriter.Remove(0, uuWriter.Length);
					c = 0;
					for (int j = 0; j < 100; j++) // for efficiency, we only send 100 uuencode lines at a time
					{
						c = stream.Read(buf, 0, 45);
						if (c == 0)
						{
							break;
						}
						bytesSent += c;

						uuWriter.Append((char)(32 + c));
						if (c < 45)
						{
							buf[c] = 0; // clear out any non-zero bits from previous reads
						}
						if (c < 44)
						{
							buf[c + 1] = 0;
						}
						for (int i = 0; i < c; i += 3)
						{
							uuWriter.Append((char)(((buf[i] >> 2) & 0x3f) + 32));
							uuWriter.Append((char)((((buf[i] << 4) & 0x30) | ((buf[i + 1] >> 4) & 0xf)) + 32));
							uuWriter.Append((char)((((buf[i + 1] << 2) & 0x3c) | ((buf[i + 2] >> 6) & 0x3)) + 32));
							uuWriter.Append((char)((buf[i + 2] & 0x3f) + 32));
						}
						uuWriter.Replace(' ', '`');
						uuWriter.Append("\r");
					}

					if (uuWriter.Length == 0)
					{
						break;
					}

					// Each batch costs one remote cat -u >> run, closed by EOF and a prompt wait,
					// before the next batch is encoded.
					CatData2TextFile (shell, uuWriter.ToString(), tmppath, true,
						filterCommandFunc, afterCommandAction);

					int compProgress = (int)(bytesSent * 100 / fileSize);
					if (compProgress != progress)
					{
						progress = compProgress;
						FireFileProgress(source, dest, progress);
					}
				} while (c >= 45);

				if (txMethod == FileTransferMethod.UUencode)
				{
					// The trailer lines are appended by two more cat runs so the temp file is a
					// complete uuencode document.
					CatData2TextFile(shell, "`\r", tmppath, true,
						filterCommandFunc, afterCommandAction);
					CatData2TextFile(shell, "end\r", tmppath, true,
						filterCommandFunc, afterCommandAction);
				}
				shell.Logging = true;
			}
			finally
			{
				shell.Echo = true;
			}

			// Decoding runs after echo is back on, outside the try block.
			if (txMethod == FileTransferMethod.Perl)
			{
				// {2} and {3} supply literal braces for the Perl block, since braces written in
				// the format string itself would be read as placeholders.
				shell.SendLineAndLog	(filterCommandFunc(String.Format("perl -e 'open(FILE,\"<\",$ARGV[0]); while (<FILE>) {2}print unpack(\"u\",$_);{3}; close(FILE);' {0} > {1}", 
					QuoteShellArgument(tmppath), QuoteShellArgument(dest), '{', '}')));       
			}
			else if (txMethod == FileTransferMethod.UUencode)
			{
				shell.SendLineAndLog(filterCommandFunc(String.Format("uudecode {0}", QuoteShellArgument(tmppath))));
			}
			waitForPromptAfterCommandAction();

			if (txMethod == FileTransferMethod.UUencode) 
			{
				// On the UUencode path this deletes the temp file; the command is sent without
				// passing through filterCommandFunc.
				shell.SendLine(String.Format("rm  -f {0}", QuoteShellArgument(tmppath)));
				shell.WaitForPrompt();
			}
		}

		private void CatData2TextFile(NetIOBase shell, string data, string textfile, bool append,
			FilterCommandDelegate filterCommandFunc, DefaultActionDelegate afterCommandAction)
		{
			// cat -u copies stdin into the file, with > starting it afresh and >> appending. The
			// data is sent as is, so callers end it with '\r' themselves, and the EOF ends cat
			// before the prompt wait.
			if (append)
			{
                shell.SendLineAndLog(filterCommandFunc(String.Format("cat -u >> {0}", QuoteShellArgument(textfile))));
				afterCommandAction();
			}
			else
			{
				shell.SendLineAndLog(filterCommandFunc(String.Format("cat -u > {0}", QuoteShellArgument(textfile))));
				afterCommandAction();

			}
			shell.Send(data, false);
			shell.SendEof();
			shell.WaitForPrompt();
		}

		private static bool GetTextFile(NetIOBase shell, string source, Stream stream,
			FilterCommandDelegate filterCommandFunc, DefaultActionDelegate afterCommandAction)
		{
			shell.SendLineAndLog(filterCommandFunc("cat " + QuoteShellArgument(source)));
			afterCommandAction();
			// Each received line is written with the writer's newline. Disposing the StreamWriter
			// also closes the stream passed in.
			using (StreamWriter sw = new StreamWriter(stream))
			{
				while (true)
				{
					string line = shell.GetLine();
					if (line == null)
					{
						break;
					}
					sw.WriteLine(line);
				}
			}
			if (shell.GetStatus() != 0)
			{
				return false;
			}
			return true;
		}

		private static void SendTextFile(NetIOBase shell, Stream stream, string dest,
			FilterCommandDelegate filterCommandFunc, DefaultActionDelegate afterCommandAction)
		{
			shell.SendLineAndLog(filterCommandFunc("cat > " + QuoteShellArgument(dest)));
			afterCommandAction();
			// Lines are re-sent one at a time through SendLine. Disposing the StreamReader closes
			// the caller's stream.
			using (System.IO.StreamReader sr = new System.IO.StreamReader(stream))
			{
				while (true)
				{
					string fileLine = sr.ReadLine();
					if (null == fileLine)
					{
						break;
					}
					shell.SendLine(fileLine);
				}
			}
			shell.SendEof();
			shell.WaitForPrompt();
		}

		private static string QuoteShellArgument(string arg)
		{
			// Wraps the argument in single quotes and turns each embedded quote into '\'' (close,
			// escaped quote, reopen), so it's becomes 'it'\''s'.
			return "'" + arg.Replace("'", "'\\''") + "'";
		}
		#endregion
    }
}

/*
 * Implements an FTP client that uploads and downloads files using one control socket plus a
 * passive-mode data socket for each transfer. Login connects, checks the greeting, authenticates
 * with USER and PASS, records the directory the server starts in and then moves to RemotePath.
 * Public operations call Login themselves whenever loggedin is false. Every command goes through
 * sendCommand, which writes one line and reads the reply into the shared fields result, message
 * and resultCode, so each caller checks resultCode right after the call. Transfers send PASV
 * before RETR or STOR, stream the data, close the data socket and then read the server's final
 * reply.
 */
namespace Zalmevik.Proxy.NetIO.Telnet
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    /// <summary>
    /// The stream-based INetFileTransfer overloads are not supported here, so only path-based
    /// SendFile and GetFile do any work.
    /// </summary>
    class Ftp:NetShellBase, INetFileTransfer, IDisposable
    {
        /// <summary>
        /// The value "." means "stay where the server put us", because ChangeDir returns at once
        /// for ".".
        /// </summary>
        private string m_remotePath = ".";
        /// <summary>
        /// Holds the directory reported by PWD right after login. SendFile uses it as the base for
        /// relative destination paths.
        /// </summary>
        private string m_loginPath = ".";
        /// <summary>
        /// While this is empty, Upload stores the file under the local file name it was given.
        /// </summary>
        private string m_remoteFileName = "";
        private string m_server;
        private string m_username;
        private string m_password;
        /// <summary>
        /// This sets the size of the shared buffer, which every control read and data transfer uses
        /// in turn.
        /// </summary>
        private static int BUFFER_SIZE = 32767;
        private static Encoding ASCII = Encoding.ASCII;
        /// <summary>
        /// message, result and resultCode are overwritten by each reply. result keeps the whole
        /// final reply line including the three-digit code, so result.Substring(4) is the text
        /// after the code and its separator.
        /// </summary>
        private string message = "";
        private string result = "";
        private int m_port = 21;
        private TextWriter m_log;
        private bool m_asciiMode = true;
        private byte[] buffer = new byte[Ftp.BUFFER_SIZE];
        private int bytes = 0;
        private int resultCode = 0;
        /// <summary>
        /// Given in seconds. Download uses it as the deadline for its whole receive loop.
        /// </summary>
        private int m_timeout = 10;
        /// <summary>
        /// Set only after authentication succeeds and cleared by cleanup. Public operations check
        /// it to decide whether to run Login first.
        /// </summary>
        private bool loggedin = false;
        Socket clientSocket;

        public Ftp(string server, string username, string password, int timeoutSeconds, TextWriter log)
        {
            m_server = server;
            m_username = username;
            m_password = password;
            m_timeout = timeoutSeconds;
            m_log = log;
        }

        /// <summary>
        /// Login reads this value only when it connects, so a new port takes effect on the next
        /// Login.
        /// </summary>
        public int Port { get { return m_port; } set { m_port = value; } }

        public int Timeout { get { return m_timeout; } set { m_timeout = value; } }

        public string Server { get { return m_server; } set { m_server = value; } }

        public string UserName { get { return m_username; } set { m_username = value; } }

        public string Password { get { return m_password; } set { m_password = value; } }

        public string RemotePath { get { return m_remotePath; } set { m_remotePath = value; } }

        public string RemoteFileName { get { return m_remoteFileName; } set { m_remoteFileName = value; } }

        /// <exception cref="Zalmevik.Proxy.NetIO.Telnet.FtpException"></exception>
        public bool AsciiMode
        {
            get
            {
                return m_asciiMode;
            }
            set
            {
                // The field is updated before the TYPE command is sent. Login runs first if
                // needed, because TYPE needs an authenticated session.
                m_asciiMode = value;
                if (!loggedin)
                {
                    Login();
                }
                if (value)
                {
                    sendCommand("TYPE A");
                }
                else
                {
                    sendCommand("TYPE I");
                }
                if (resultCode != 200)
                {
                    throw new FtpException(result.Substring(4));
                }
            }
        }

        /// <exception cref="Zalmevik.Proxy.NetIO.Telnet.FtpException"></exception>
        public void Login()
        {
            // Calling Login again closes the current session first, so clientSocket is always
            // replaced by a fresh connection.
            if (loggedin)
            {
                Close();
            }
            Zalmevik.Garratia.Log.Information("FtpClient: opening connection to " + m_server);
            IPEndPoint endPoint = null;
            try
            {
                clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); //create the socket object
                // IPv4 only; the first IPv4 address DNS returns is used, and an IP address is used as it is.
                endPoint = new IPEndPoint(Array.Find(Dns.GetHostAddresses(m_server), a => a.AddressFamily == AddressFamily.InterNetwork), m_port);
                clientSocket.Connect(endPoint);
                readResponse();
                // 220 is the server greeting. Any other code ends the connection before
                // credentials are sent.
                if (resultCode != 220)
                {
                    Close();
                    throw new FtpException(result.Substring(4));
                }
                sendCommand("USER " + UserName);
                // 331 means a password is needed, and 230 means the user is already logged in
                // without one.
                if (resultCode != 331 && resultCode != 230 )
                {
                    cleanup();
                    throw new FtpException(result.Substring(4));
                }
                if (resultCode != 230)
                {
                    sendCommand("PASS " + Password);
                    // 230 means logged in, and 202 means the server did not need the PASS command.
                    if (resultCode != 230 && resultCode != 202)
                    {
                        cleanup();
                        throw new FtpException(result.Substring(4));
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch also catches the FtpExceptions thrown above. Every login failure
                // therefore surfaces as "could not connect", with the real cause kept as the inner
                // exception.
                if (clientSocket != null && clientSocket.Connected) clientSocket.Close();
                throw new FtpException("FTP could not connect to remote server", ex);
            }
            // loggedin is set only after authentication. The directory the server starts in is
            // kept for relative destinations; ChangeDir then reapplies RemotePath, so a reconnect
            // returns to the previous directory.
            loggedin = true;
            Zalmevik.Garratia.Log.Information("FtpClient: Connected to " + m_server);
            // A 257 reply carries the path in double quotes, and Split('"')[1] takes the text
            // between the first pair. For example, 257 "/home/u" gives /home/u. On any other code
            // m_loginPath keeps its earlier value.
            sendCommand("PWD");
            if (resultCode == 257)
            {
                m_loginPath = message.Split('"')[1];
            }
            ChangeDir(RemotePath);
        }

        /// <summary>
        /// Reads from the control socket until a receive fills less than the whole buffer, then
        /// reduces the text to one reply line. It calls itself again until it sees a line whose
        /// code is followed by a space.
        /// </summary>
        private string readLine()
        {
            bytes = 0;
            message = "";
            while (true)
            {
                bytes += clientSocket.Receive(buffer, buffer.Length, 0);
                message += ASCII.GetString(buffer, 0, bytes);
                Zalmevik.Garratia.Log.Trace("FtpClient: Bytes Received " + bytes);
                // A receive shorter than the buffer is taken as the end of what the server has
                // sent for now.
                if (bytes < buffer.Length)
                {
                    Zalmevik.Garratia.Log.Trace("FtpClient: got break in readline");
                    break;
                }
                Zalmevik.Garratia.Log.Trace("FtpClient: bytes/buffer: " + bytes + "/" + buffer.Length);
            }
            Zalmevik.Garratia.Log.Verbose("FtpClient: message Received: " + message);
            var theArray = message.Split('\n');
            // if ends with a \n then we have \n\r and the last message is en empty so we want the one before.
            // otherwise, its missing a \r and we should take the whole thing.
            if (message.Length > 2 && theArray.Length > 1)
            {
                // For example, "220 ready\r\n" splits into "220 ready\r" and "", and this picks
                // "220 ready\r".
                message = theArray[theArray.Length - 2];
            }
            else
            {
                message = theArray[0];
            }
            // A fourth character other than a space, as in "220-Welcome", marks a line that does
            // not end the reply, so another read follows until a line like "220 " arrives.
            if (message.Length > 4 && !message.Substring(3, 1).Equals(" "))
            {
                return readLine();
            }
            // Logs each element except the last, which the split leaves as the text after the
            // final newline.
            for (int i = 0; i < theArray.Length - 1; i++)
            {
                Zalmevik.Garratia.Log.Trace("FtpClient: Mulitple messages Received: " + theArray[i]);
            }
           return  message;
        }

        /// <exception cref="Zalmevik.Proxy.NetIO.Telnet.FtpException"></exception>
        public void ChangeDir(string dirName)
        {
            // null, empty and "." are no-ops and do not even trigger a login.
            if (dirName == null || dirName.Equals(".") || dirName.Length == 0)
            {
                return;
            }
            if (!loggedin)
            {
                Login();
            }
            // 250 confirms the directory change. The PWD that follows then reads back the server's
            // own form of the path.
            sendCommand("CWD " + dirName);
            if (resultCode != 250)
            {
                throw new FtpException(result.Substring(4));
            }
            sendCommand("PWD");
            if (resultCode != 257)
            {
                throw new FtpException(result.Substring(4));
            }
            // Storing the absolute path means a later Login, which calls ChangeDir(RemotePath),
            // returns to this same directory.
            RemotePath = message.Split('"')[1];
            Zalmevik.Garratia.Log.Verbose("FtpClient: Current directory is " + RemotePath);
        }

        public void Close()
        {
            Zalmevik.Garratia.Log.Information("FtpClient: Closing FTP connection to " + m_server );
            if (clientSocket != null)
            {
                // QUIT is sent only while a control socket exists. cleanup then drops the socket
                // and clears loggedin, even where the socket is dead or already closed.
                try
                {
                    sendCommand("QUIT");
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
            // cleanup runs whether or not QUIT could be sent, so the object always ends up logged
            // out.
            cleanup();
        }

        /// <summary>
        /// Example: dest "out\logs\a.txt" gives RemotePath "out/logs" under the login directory and
        /// RemoteFileName "a.txt"; a bare file name stays in the current directory. If dest has no
        /// file name part, RemoteFileName keeps its earlier value.
        /// </summary>
        public void SendFile(string source, string dest, bool ascii)
        {
            // Setting AsciiMode sends TYPE and also logs in if needed, so it runs before any
            // directory work.
            AsciiMode = ascii;
            // Path.GetDirectoryName gives "" for a bare file name, which leaves RemotePath empty.
            RemotePath = Path.GetDirectoryName(dest);
            RemotePath = RemotePath.Replace('\\', '/');
            // For a login directory of "/home/u/" and dest "out\logs\a.txt", this builds
            // "/home/u/out/logs". TrimEnd prevents a doubled slash.
            if (RemotePath.Length > 0 && !RemotePath.StartsWith("/"))
            {
                RemotePath = m_loginPath.TrimEnd('/') + "/" + RemotePath;
            }
            // An empty RemotePath makes ChangeDir a no-op, so the upload goes to the current
            // directory.
            ChangeDir(RemotePath);
            if (!Path.GetFileName(dest).Equals(""))
            {
                RemoteFileName = Path.GetFileName(dest);
            }
            // Resume is off, so the remote file is written from the beginning.
            Upload(source, false);
        }

        /// <summary>
        /// Always returns true. Any failure surfaces as an exception from AsciiMode or Download
        /// instead.
        /// </summary>
        public bool GetFile(string source, string dest, bool ascii)
        {
            AsciiMode = ascii;
            // source is a remote name resolved against the current remote directory, and dest is a
            // local path.
            Download(source, dest, false);
            return true;
        }

        /// <exception cref="Zalmevik.Proxy.NetIO.Telnet.FtpException"></exception>
        private void Download(string remFileName, string locFileName, bool resume)
        {
            if (!loggedin)
            {
                Login();
            }
            Zalmevik.Garratia.Log.Information("FtpClient: Downloading file " + remFileName + " from " + Server + "/" + RemotePath);
            if (locFileName.Equals(""))
            {
                // An empty local name stores the download under the remote name in the process's
                // current directory.
                locFileName = remFileName;
            }
            FileStream output = null;
            
            // The local file is created, or truncated when resume is off, before the server is
            // contacted.
            if (!File.Exists(locFileName))
                output = File.Create(locFileName);
            else
                output = new FileStream(locFileName, resume ? FileMode.Open : FileMode.Truncate);
            long size = 0;
            long recv = 0;
            Socket socketData = null;
            try
            {
                // SIZE must succeed with 213, or the FtpException aborts the download before any
                // data connection is used.
                size = GetFileSize(remFileName); //restart is not implemented in sesssion - this would become bigger
                Zalmevik.Garratia.Log.Verbose(String.Format("FTPClient: download {0} {1}\n", size.ToString(), remFileName));

                // The passive data socket is opened before REST and RETR, so the server has a
                // connection ready when the transfer starts.
                socketData = createDataSocket();
                long offset = 0;
                if (resume)
                {
                    // With resume on, the current length of the local file is the restart point. A
                    // 350 reply accepts it; otherwise the download starts again from 0.
                    offset = output.Length;
                    if (offset > 0)
                    {
                        sendCommand("REST " + offset);
                        if (resultCode != 350)
                        {
                            offset = 0;
                            Zalmevik.Garratia.Log.Warning("FtpClient: FTP Server does not support Resume:" + result.Substring(4));
                        }
                        else
                        {
                            Zalmevik.Garratia.Log.Verbose("FtpClient: Resuming at offset " + offset);
                            output.Seek(offset, SeekOrigin.Begin);
                        }
                    }
                }
                sendCommand("RETR " + remFileName);
                // 150 and 125 both mean the server is starting to send the data.
                if (resultCode != 150 && resultCode != 125)
                {
                    throw new FtpException(result.Substring(4));
                }
            }
            catch (Exception)
            {
                // On failure the local stream and any data socket are closed, and the original
                // exception is rethrown unchanged.
                output.Close();
                if (socketData != null)
                {
                    socketData.Close();
                }
                throw;
            }
            int thisprogress, lastprogress = -1;
            // The deadline is fixed once, so the whole transfer must finish within m_timeout
            // seconds. The loop otherwise ends when Receive returns 0 because the server closed
            // the data connection.
            DateTime timeout = DateTime.Now.AddSeconds(m_timeout);
            while (timeout > DateTime.Now)
            {
                bytes = socketData.Receive(buffer, buffer.Length, 0);
                output.Write(buffer, 0, bytes);
                recv += bytes;
                // Gives a percentage of the reported size: 16384 of 65536 bytes gives 25, and a
                // size of 0 gives 100. FireFileProgress is called only when the percentage
                // changes.
                thisprogress = size > 0 ? (int)((recv * 100) / size) : 100;
                if (thisprogress != lastprogress)
                {
                    lastprogress = thisprogress;
                    FireFileProgress(locFileName, remFileName, lastprogress);
                }

                // The final zero-byte read still passes through Write and the progress check
                // before the loop breaks.
                if (bytes <= 0)
                {
                    break;
                }
            }
            output.Close();
            if (socketData.Connected)
            {
                socketData.Shutdown(SocketShutdown.Both);
                socketData.Close();
            }
            // The completion reply arrives on the control socket after the data socket is closed.
            // It must be 226 or 250.
            readResponse();
            if (resultCode != 226 && resultCode != 250)
            {
                throw new FtpException(result.Substring(4));
            }
        }

        /// <exception cref="Zalmevik.Proxy.NetIO.Telnet.FtpException"></exception>
        private void Upload(string fileName, bool resume)
        {
            if (!loggedin)
            {
                Login();
            }
            // When no name has been set, the local path is used as the remote name exactly as it
            // was given.
            if (RemoteFileName == "")
            {
                RemoteFileName = fileName;
            }
            int total = 0;
            Socket socketData = null;
            long offset = 0;
            if (resume)
            {
                // try to get the file size, but if we fail - don't send REST command
                try
                {
                    // The resume check switches the session to ASCII before asking for the size of
                    // the file's base name. Any failure counts as offset 0, so no REST is sent.
                    AsciiMode = true;
                    offset = GetFileSize(Path.GetFileName(fileName));
                }
                catch (Exception)
                {
                    offset = 0;
                }
            }
            FileStream input = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            // A remote file longer than the local file is overwritten from the start. An equal
            // size counts as already uploaded, and the method returns without a transfer.
            if (resume && input.Length < offset)
            {
                Zalmevik.Garratia.Log.Warning("FtpClient: FTP Overwriting file " + RemoteFileName);
                offset = 0;
            }
            else if (resume && input.Length == offset)
            {
                input.Close();
                Zalmevik.Garratia.Log.Verbose("FtpClient: Skipping completed " + RemoteFileName + " - turn resume off to not detect.");
                return;
            }
            try
            {
                socketData = createDataSocket();
                // REST is sent only for a positive offset. If the server rejects it, offset drops
                // back to 0, so the whole file is sent.
                if (offset > 0)
                {
                    sendCommand("REST " + offset);
                    if (resultCode != 350)
                    {
                        Zalmevik.Garratia.Log.Warning("FtpClient: FTP does not support Resuming");
                        offset = 0;
                    }

                }
                sendCommand("STOR " + RemoteFileName);
                if (resultCode != 125 && resultCode != 150)
                {
                        throw new FtpException(result.Substring(4));
                }
            }
            catch (Exception)
            {
                input.Close();
                if (socketData != null)
                {
                    socketData.Close();
                }
                throw;
            }
            // Seeking the local file to the accepted offset sends only the bytes the server does
            // not have yet.
            if (offset != 0)
            {
                Zalmevik.Garratia.Log.Verbose("FtpClient: FTP Resuming at offset " + offset);
                input.Seek(offset, SeekOrigin.Begin);
            }
            FileInfo f = new FileInfo(fileName);
            long total_size = f.Length;
            string ts = total_size.ToString();
            Zalmevik.Garratia.Log.Information("FtpClient: FTP Uploading file " + fileName + "  "+ts+" to " + RemotePath + "/" + RemoteFileName);
            // Sends each chunk as it is read, until Read returns 0 at the end of the file.
            while ((bytes = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                socketData.Send(buffer, bytes, 0);
                total += bytes;
                Zalmevik.Garratia.Log.Trace("FtpClient: bytes sent "+total);
            }
            input.Close();
            // Closing the data socket tells the server the file is complete. Only after that does
            // it send 226 or 250 on the control socket.
            if (socketData.Connected)
            {
                socketData.Shutdown(SocketShutdown.Both);
                socketData.Close();
            }
            readResponse();
            if (resultCode != 226 && resultCode != 250)
            {
                throw new FtpException(result.Substring(4));
            }
        }

        /// <exception cref="Zalmevik.Proxy.NetIO.Telnet.FtpException"></exception>
        public long GetFileSize(string fileName)
        {
            if (!loggedin)
            {
                Login();
            }
            sendCommand("SIZE " + fileName);
            long size = 0;
            if (resultCode == 213)
            {
                // For a reply such as "213 1048576", the size is 1048576. Text after the code that
                // is not a number makes Int64.Parse throw rather than raising an FtpException.
                size = Int64.Parse(result.Substring(4));
            }
            else
            {
                throw new FtpException(result.Substring(4));
            }
            return size;
        }

        private void readResponse()
        {
            message = "";
            result = readLine();
            // For a reply of three characters or fewer, result becomes null and resultCode keeps
            // the previous command's value.
            if (result.Length > 3)
            {
                resultCode = Int32.Parse(result.Substring(0, 3));
            }
            else
            {
                result = null;
            }
        }

        private void sendCommand(String command)
        {
            // The argument of PASS is masked in the log.
            Zalmevik.Garratia.Log.Verbose("FtpClient: send command " + (command.StartsWith("PASS ") ? "PASS ****" : command));
            // FTP commands end with CR LF.
            byte[] cmdBytes = Encoding.ASCII.GetBytes((command + "\r\n").ToCharArray());
            clientSocket.Send(cmdBytes, cmdBytes.Length, 0);
            // The reply is read at once, so each command is finished before the next one starts
            // and resultCode belongs to it.
            readResponse();
        }

        /// <exception cref="Zalmevik.Proxy.NetIO.Telnet.FtpException"></exception>
        private Socket createDataSocket()
        {
            sendCommand("PASV");
            if (resultCode != 227)
            {
                throw new FtpException(result.Substring(4));
            }
            // A 227 reply carries "(h1,h2,h3,h4,p1,p2)", and this takes the text inside the
            // parentheses.
            int index1 = result.IndexOf('(');
            int index2 = result.IndexOf(')');
            string ipData = result.Substring(index1 + 1, index2 - index1 - 1);
            int[] parts = new int[6];
            int len = ipData.Length;
            int partCount = 0;
            string buf = "";
            for (int i = 0; i < len && partCount <= 6; i++)
            {
                char ch = Char.Parse(ipData.Substring(i, 1));
                if (Char.IsDigit(ch))
                    buf += ch;
                else if (ch != ',')
                {
                    // Any character other than a digit or a comma, a space for example, rejects
                    // the reply.
                    throw new FtpException("Malformed PASV result: " + result);
                }
                if (ch == ',' || i + 1 == len)
                {
                    try
                    {
                        parts[partCount++] = Int32.Parse(buf);
                        buf = "";
                    }
                    catch (Exception ex)
                    {
                        // An empty field, as in "1,,2", fails Int32.Parse and is reported as a
                        // malformed reply.
                        throw new FtpException("Malformed PASV result (not supported?): " + result, ex);
                    }
                }
            }
            string ipAddress = parts[0] + "." + parts[1] + "." + parts[2] + "." + parts[3];
            int port = (parts[4] << 8) + parts[5];
            Socket s = null;
            IPEndPoint endPoint = null;
            try
            {
                s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); //create the socket object
                endPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
                s.Connect(endPoint);
            }
            catch (Exception ex)
            {
                if (s != null && s.Connected) s.Close();
                throw new FtpException("FTP Can't connect to remote server", ex);
            }
            return s;
        }

        private void cleanup()
        {
            // Closing the socket and setting it to null makes the next operation run a full Login.
            if (clientSocket != null)
            {
                clientSocket.Close();
                clientSocket = null;
            }
            loggedin = false;
        }
        #region IDisposable Members

        /// <summary>
        /// Drops the connection without sending QUIT. Close is the method that ends the session
        /// politely first.
        /// </summary>
        public void Dispose()
        {
            cleanup();
        }
        #endregion

        #region INetFileTransfer Members

        public void SendFile( Stream stream, string dest, bool text)
        {
            throw new NotSupportedException();
        }

        public bool GetFile(string source, Stream stream, bool text)
        {
            throw new NotSupportedException();
        }

        public void SendFile(Stream stream, string dest, bool text, FilterCommandDelegate filterCommandFunc, string password, string promptPattern, int promptTimeout)
        {
            throw new NotSupportedException();
        }

        public bool GetFile(string source, Stream stream, bool text, FilterCommandDelegate filterCommandFunc, string password, string promptPattern, int promptTimeout)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}

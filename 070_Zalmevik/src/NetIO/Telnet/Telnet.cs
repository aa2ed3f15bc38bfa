/*
 * Runs a Telnet session over TCP port 23. Connect opens the socket, waits on connectDone, starts
 * the receive loop and then waits on loginDone while incoming chunks answer the login and password
 * prompts. Each chunk passes through ProcessOptions, then to the terminal callback and
 * OnDataAvailableHandler, which answers negotiation and, after login, writes the text into the
 * stream the Expector was built on. Run needs a finished Connect; it sends the command, then sends
 * echo $? to get the exit status.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.Text.RegularExpressions;
using Zalmevik.Garratia.Properties;
using Zalmevik.Util;
namespace Zalmevik.NetIO.Telnet
{
	public class Telnet : NetIOBase
	{
		private const int PORT = 23;
		/// <summary>
		/// Pairs the socket with one 32767-byte buffer that every receive reuses; the next receive
		/// is posted only after a chunk is fully handled, so the buffer is not overwritten while in
		/// use.
		/// </summary>
		internal class State
		{
				private Socket socket;
				private byte[] receiveBuff;
				public State(Socket s)
				{
						socket = s;
						receiveBuff = new byte[32767];
				}
				public Socket Socket
				{
						get { return socket; }
				}
				public byte[] Buffer
				{
						get { return receiveBuff; }
				}
		}
		/// <summary>
		/// One received chunk after ProcessOptions: the text with negotiation removed, and the
		/// option sequences, each a string starting with IAC.
		/// </summary>
		internal class DataAvailableEventArgs
		{
				string data;
				ArrayList oplist;
				public DataAvailableEventArgs(string d, ArrayList o)
				{
						data = d;
						oplist = o;
				}
				public string Data
				{
						get { return data; }
				}
				public ArrayList Op
				{
						get { return oplist; }
				}
		}

		private delegate void DataAvailableEventHandler(DataAvailableEventArgs e);
		private event DataAvailableEventHandler OnDataAvailable;


		private State state;
		private string host;
		private string user;
		private string password;
		StringBuilder Response;
		/// <summary>
		/// Set once the password has been sent, not once it is accepted; it switches the handler
		/// from prompt matching to stream writes, and Run requires it.
		/// </summary>
		bool bConnect = false;
		/// <summary>
		/// Socket error text saved by ConnectCallBack or SendCallBack; Connect throws it when the
		/// socket ends up unconnected.
		/// </summary>
		string lastMessage;
		private int m_timeout = 90000;
		/// <summary>
		/// Set by ConnectCallBack on both success and socket failure, and by receive errors, so the
		/// first wait in Connect wakes either way.
		/// </summary>
		ManualResetEvent connectDone = new ManualResetEvent(false);
		ManualResetEvent commandDone = new ManualResetEvent(false);
		ManualResetEvent loginDone = new ManualResetEvent(false);
		/// <summary>
		/// Char forms of the command bytes; they work because ProcessOptions maps each byte to the
		/// char of the same value, so negotiation is parsed with string searches.
		/// </summary>
		char	IAC = Convert.ToChar(255);
		char 	DO = Convert.ToChar(253);
		char 	DONT = Convert.ToChar(254);
		char 	WILL = Convert.ToChar(251);
		char 	WONT = Convert.ToChar(252);
		char 	SB = Convert.ToChar(250);
		char	SE = Convert.ToChar(240);

		string[] PROMPT = {"# ","$ ","% "};
		/// <summary>
		/// Matched against each whole chunk before login; because of the trailing \s*$ the prompt
		/// must end the chunk, so "host login: " matches but a prompt followed by more text in the
		/// same chunk does not.
		/// </summary>
		string[] LOGIN = {"[Ll]ogin:\\s*$"};
		string[] PASSWORD = {"[Pp]assword:\\s*$"};
		TerminalCallback m_terminalCallback;

 		const Byte BIAC = 255;
 		const Byte BDO = 253;
 		const Byte BDONT = 254;
 		const Byte BWILL = 251;
 		const Byte BWONT = 252;
 		const Byte BSB = 250;
 		const Byte BSE = 240;
		const Byte NVTOPT_BIN = 0;
		const Byte NVTOPT_ECHO = 1;
		const Byte NVTOPT_SUPP = 3;
		const Byte NVTOPT_TERM = 24;
		const Byte NVTOPT_NAWS = 31;
		const Byte NVTOPT_FLOWCONTROL = 33;
		const char IS = '\0';
		const char SEND = '\x0001';
		const char INFO = '2';
		const char VAR = '0';
		const char VALUE = '1';
		const char ESC = '2';
		const char USERVAR = '3';
		const string echo = "echo $?";
		
		public bool Connected { get { return bConnect; } }
		public string Username { get { return user; } }
		public string Password { get { return password; } }
		public string Host { get { return host; } }

	public Telnet(string host, string user, string pwd,int timeout,
				TextWriter log, TerminalCallback callback)
		: this(host,user,pwd,timeout,log,callback,null,null,null)
	{
	}

	/// <summary>
	/// Builds the stream and Expector that post-login data feeds but opens no connection; Connect
	/// must run before Run or Close.
	/// </summary>
	public Telnet(string host, string user, string pwd,int timeout,
				TextWriter log, TerminalCallback callback,
				System.Collections.Generic.IEnumerable<string> commands,
				System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string,string>> expectPatterns,
				string targetPrompt)
			:base(log, commands, expectPatterns, targetPrompt)
		{
			m_astream = new AsyncStream(timeout);
			m_expect = new Expector(m_astream, log);
			m_timeout = timeout;
			this.host = host;
			this.user = user;
			this.password = pwd;
			this.m_terminalCallback = callback;
			Response = new StringBuilder();
			OnDataAvailable = new DataAvailableEventHandler(OnDataAvailableHandler);
		}
		/// <summary>
		/// Bytes map one-to-one to chars, and a NUL after CR is dropped. At each IAC:
		/// WILL/WONT/DO/DONT take three chars into the list, IAC IAC yields one literal 255, SB is
		/// recorded up to the first SE after it, and any other command skips two chars. Example:
		/// "hi" IAC DO 1 "x" returns "hix" with list [IAC DO 1]. A command cut off by the chunk end
		/// stops the scan.
		/// </summary>
		private string ProcessOptions(byte [] strLineToProcess, int len, out ArrayList opList)
		{
			ArrayList list = new ArrayList();
			string strTemp = "";
			StringBuilder sb = new StringBuilder();
			string strOption = "";
			bool b = false;
			int indx = 0;
			int indx1 = 0;
			for (int i=0; i<len;i++)
			{
			   	if ((i > 0) && (strLineToProcess[i] == 0 && strLineToProcess[i-1] == 13))
				      continue;
			
				char ch = Convert.ToChar(strLineToProcess[i]);
				sb.Append(ch);
			}
			string strOrig = sb.ToString();
			while(!b)
			{
				int len1 = strOrig.Length;
				indx = strOrig.IndexOf(Convert.ToString(IAC));
				if (indx > len1)
					indx = strOrig.Length;
				if (indx != -1)
				{
					strTemp += strOrig.Substring(0, indx);
					// Reads the char after IAC; an IAC that ends the chunk has no following char,
					// so it is dropped and scanning stops.
					if (indx + 1 >= strOrig.Length)
					{
						b = true;
						continue;
					}
					switch(Convert.ToByte(strOrig[indx + 1]))
					{
					  case BWILL:
				      case BWONT:
					  case BDO:
					  case BDONT:
					     // A three-char command cut short by the chunk end is not recorded; the
					     // text gathered so far is returned.
					     if (indx + 3 > strOrig.Length)
					     {
					         b = true;
					         break;
					     }
					     strOption = strOrig.Substring(indx, 3);
					     strOrig = strOrig.Substring(indx + 3);
					     list.Add(strOption);
					     break;
					  case BIAC:
						   strTemp += IAC;
						   strOrig =  strOrig.Substring(indx + 2);
					     break;
					  case BSB:
						   indx1 =  strOrig.IndexOf(Convert.ToString(SE));
						   // The recorded sequence runs from the IAC up to but not including the
						   // SE.
						   if ((indx1 != -1)  && (indx1 > indx))
						   {
							   strOption = strOrig.Substring(indx, indx1 - indx);
						       list.Add(strOption);
						       strOrig = strOrig.Substring(indx1);
						   }
						   else
						   {
						   	   strOption = strOrig.Substring(indx);
						       list.Add(strOption);
						       b = true;
						   }
						   break;
						  default:
						   strOrig = strOrig.Substring(indx + 2);
					     break;
					}
				}
				else
				{
				   strTemp += strOrig;
				   b = true;
				}
			}
			string s = strTemp;
			opList = list;
			return s;
		}

		internal override void DispatchMessage(string strText)
		{
			  DispatchMessage(strText, true);
		}
		    
		/// <summary>
		/// Convert.ToByte throws OverflowException for chars above 255, so only char values 0 to
		/// 255 can be sent. showinLog is false for the password so it stays out of the trace.
		/// </summary>
		internal override void DispatchMessage(string strText, bool showinLog)
		{
		    if (showinLog)
			    Zalmevik.Garratia.Log.Trace("Sending data...\n" + strText);

			byte[] Buff = new byte[strText.Length];
			for(int i=0;i<strText.Length;i++)
			{
  			   byte bT = Convert.ToByte(strText[i]);
			   Buff[i] = bT;
			}
			
			IAsyncResult result;
			try
			{
				result = state.Socket.BeginSend (Buff,0, Buff.Length, SocketFlags.None,
						   new AsyncCallback (SendCallBack),  state);
			}
			catch (ObjectDisposedException oe)
			{
				throw new Zalmevik.Garratia.ZalmevikException(Zalmevik.Garratia.Properties.Resources.ERROR_SOCKET_DISPOSED, oe);
			}
		 	// Blocks the caller until the send completes; a send error is only logged by
		 	// SendCallBack and never reaches the caller.
		 	result.AsyncWaitHandle.WaitOne();
		}
		public void Send(byte[] buff)
		{
			Zalmevik.Garratia.Log.Trace("Sending data...\n" + System.Text.Encoding.ASCII.GetString(buff));
			
			IAsyncResult result;
			try
			{
				result = state.Socket.BeginSend (buff,0, buff.Length, SocketFlags.None,
						   new AsyncCallback (SendCallBack),  state);
			}
			catch (ObjectDisposedException oe)
			{
				throw new Zalmevik.Garratia.ZalmevikException(Zalmevik.Garratia.Properties.Resources.ERROR_SOCKET_DISPOSED, oe);
			}
		 	result.AsyncWaitHandle.WaitOne();
		}
		
		/// <summary>
		/// Concatenates the replies in order, skipping empty ones, so one DispatchMessage answers
		/// every option in a chunk.
		/// </summary>
		private string RespondToOptions(ArrayList opList)
		{
			string strOp;
			string strResp = "";
			for(int i= 0; i<opList.Count;i++)
			{
			   strOp = (string)opList[i];
			   string s = ArrangeReply(strOp);
			   if (s != "")
			   		strResp += s;
			}
			return strResp;
		}

		/// <summary>
		/// Sends IAC DO BIN and IAC WILL BIN; ArrangeReply gives no reply to binary requests, so
		/// binary mode is offered only through this call.
		/// </summary>
		public void DoBinary()
		{
		      string strMsg = "" + (char)255 + (char)253 + (char)0 + (char)255 + (char)251 + (char)0;
			  
			  // Sending do binary and will binary.
			  DispatchMessage(strMsg);
		}

		public void DontBinary()
		{
		      string strMsg = "" + (char)255 + (char)254 + (char)0 + (char)255 + (char)252 + (char)0;
			  
			  // Sending don't binary and won't binary.
			  DispatchMessage(strMsg);
		}
		/// <summary>
		/// Char 1 is the verb and char 2 the option code. BIN gets no reply. ECHO, TERM, NAWS and
		/// SUPP are accepted: DO becomes WILL, DONT becomes WONT, WILL becomes DO, WONT becomes
		/// DONT, and a SEND subnegotiation gets IAC SB option IS, then IAC SE. Other options are
		/// refused: DO and DONT get WONT, WILL and WONT get DONT. Example: IAC DO 1 returns IAC
		/// WILL 1.
		/// </summary>
		private string ArrangeReply(string strOption)
		{
			string s = "";
			char ch,ch1,ch2;
			bool bFlag = false;
			if (strOption.Length < 3)
				return "";
			ch = strOption[1];
			ch1 = strOption[2];
			switch(Convert.ToByte(ch1))
			{
			   case NVTOPT_BIN:
			      return "";
				   
			   case NVTOPT_ECHO:
			   case NVTOPT_TERM:
			   case NVTOPT_NAWS:
			   case NVTOPT_SUPP:
				   bFlag = true;
				   break;
			   case NVTOPT_FLOWCONTROL:
				   break;
			   default:
				   break;
			}
			s += IAC;
			// 0x21 is NVTOPT_FLOWCONTROL; its verb is only logged, and the option goes to the
			// refusal branch.
			if (Convert.ToByte(ch1) == 0x21)
				Zalmevik.Garratia.Log.Verbose("Flow control verb : {0}", Convert.ToByte(ch));

			if (bFlag)
			{
				switch(Convert.ToByte(ch))
				{
				   case BDO:
				       //reply will
					   ch2 = WILL;
					   s += ch2;
					   s += ch1;

					   // Agreeing to NAWS also reports the window size in NAWS order, two bytes of
					   // width and then two of height: 0x07D0 by 0x0019.
					   if (Convert.ToByte(ch1) == NVTOPT_NAWS)
					   {
						   s += IAC;
						   s += SB;
						   s += ch1;
						   s += (char)0x07;
						   s += (char)0xD0;
						   s += (char)0x00;
						   s += (char)0x19;
						   s += IAC;
						   s += SE;
					   }
					   break;
			       case BDONT:
					   //reply wont
					   ch2 = WONT;
					   s += ch2;
					   s += ch1;
					   break;
				   case BWILL:
					   //reply do
					   ch2 = DO;
					   s += ch2;
					   s += ch1;
					   break;
				   case BWONT:
					   //reply dont
					   ch2 = DONT;
					   s += ch2;
					   s += ch1;
					   break;
				   case BSB:
					   if (strOption[3] == SEND)
					   {
						   //reply suboption
						   ch2 = SB;
						   s += ch2;
						   s += ch1;
						   s += (char)0;
						   
						   if (Convert.ToByte(ch1) == NVTOPT_TERM)
							   	  s += "dumb";
						   s += IAC;
						   s += SE;
					   }
					   break;
				   default:
					   break;
				}
			}
			else
			{
				switch(Convert.ToByte(ch))
				{
				   case BDO:
				       //reply wont
					   ch2 = WONT;
					   s += ch2;
					   s += ch1;
					   break;
			       case BDONT:
					   //reply wont
					   ch2 = WONT;
					   s += ch2;
					   s += ch1;
					   break;
				   case BWILL:
					   //reply dont
					   ch2 = DONT;
					   s += ch2;
					   s += ch1;
					   break;
				   case BWONT:
					   //reply dont
					   ch2 = DONT;
					   s += ch2;
					   s += ch1;
					   break;
				   default:
					   break;
				}
			}
			return s;
		}

		/// <summary>
		/// Removes the first line, which is the echoed command, and everything from the last CRLF
		/// on. Example: "ls\r\na\r\nb\r\n" gives "a\r\nb". With no CRLF the result is empty.
		/// </summary>
		private string GetResponse(string response)
		{
		    string s = "";
			int i =  response.IndexOf( "\r\n");
			if (i >=0)
			    s = response.Substring(i + 2);
		    
		    int j = s.LastIndexOf("\r\n");
		    if (j > 0)
		    	s = s.Substring(0, j);
		    
		    return s;
		}
		/// <summary>
		/// Posts only the first receive. A socket error here is logged and the socket closed
		/// without setting loginDone, so Connect then waits out its login timeout.
		/// </summary>
		private void Receive ( State state )
		{
			try
			{
				state.Socket.BeginReceive ( state.Buffer, 0, state.Buffer.Length, SocketFlags.None,
					new AsyncCallback ( ReceiveCallBack ), state );
			}
			catch(SocketException se)
			{
				Zalmevik.Garratia.Log.Error("Socket error occurred in telnet. ErrorCode={0}\n{1}", se.ErrorCode, se);
				if (state.Socket.Connected)
				{
					state.Socket.Shutdown(SocketShutdown.Both);
					state.Socket.Close();
				}
			}
			catch (ObjectDisposedException oe)
			{
				throw new Zalmevik.Garratia.ZalmevikException(Zalmevik.Garratia.Properties.Resources.ERROR_SOCKET_DISPOSED, oe);
			}
		}
		
		/// <summary>
		/// Strips negotiation, passes the text to the terminal callback and raises OnDataAvailable
		/// before posting the next receive. Zero bytes means the peer closed, so the socket is
		/// closed and DISCONNECT is raised as data. On errors the events are set so that waiters
		/// stop blocking, with bConnect false.
		/// </summary>
		private void ReceiveCallBack ( IAsyncResult ar )
		{
		    State s = ar.AsyncState as State;
			Socket workSocket = s.Socket;
			try
			{
			   int i =  workSocket.EndReceive ( ar );
			   if (i > 0)
			   {
				  ArrayList opl;
				  string m_recvStream =  ProcessOptions(s.Buffer, i, out opl);
				  
				  //Send response via terminal
				  if (m_terminalCallback != null)
					m_terminalCallback(workSocket, m_recvStream);
				  
				  this.OnDataAvailable(new DataAvailableEventArgs(m_recvStream, opl));
				 
				  workSocket.BeginReceive ( s.Buffer, 0, s.Buffer.Length, SocketFlags.None,
					  new AsyncCallback ( ReceiveCallBack ), s );
			   }
			   else
			   {
				   workSocket.Shutdown(SocketShutdown.Both);
				   workSocket.Close();
				  
				   this.OnDataAvailable(new DataAvailableEventArgs(DISCONNECT, new ArrayList()));
			   }
			}
			catch(SocketException se)
			{
				Zalmevik.Garratia.Log.Error("Socket error occurred in telnet. ErrorCode={0}\n{1}", se.ErrorCode, se);
				if (workSocket.Connected)
				{
					workSocket.Shutdown(SocketShutdown.Both);
					workSocket.Close();
				}
				bConnect = false;
				loginDone.Set();
				connectDone.Set();
			}
			catch(Exception ex)
			{
				Zalmevik.Garratia.Log.Critical("Unexpected error occurred in telnet connection.\n{0}", ex);
				if (workSocket.Connected)
				{
					workSocket.Shutdown(SocketShutdown.Both);
					workSocket.Close();
				}
				bConnect = false;
				loginDone.Set();
				connectDone.Set();
				commandDone.Set();
			}
		}

		private void SendUser()
		{
			DispatchMessage (user + "\r\n");
		}
		
		private void SendPassword()
		{
			DispatchMessage ( password  + "\r\n", false);
		}
		
		
		private void SendEcho()
		{
			DispatchMessage(echo + "\r\n");
		}
		
		internal System.IO.Stream GetStream()
		{
			return m_astream;
		}
		/// <summary>
		/// Option replies go out first. Before login, a login prompt sends the user name; a
		/// password prompt sends the password, sets bConnect and loginDone, and returns without
		/// storing the chunk. After login the text is written to m_astream as ASCII, which turns
		/// chars above 127 into '?'.
		/// </summary>
		private void OnDataAvailableHandler(DataAvailableEventArgs e)
		{
			//Send OP's
			if (e.Op.Count > 0)
			{
				string response = RespondToOptions(e.Op);
				DispatchMessage(response);
			}

		    Zalmevik.Garratia.Log.Trace("Incoming data...\n" + e.Data);
			
			if (!bConnect)
			{
				string strData = e.Data;
				if (strData.Length > 0)
				{
					foreach(string s in LOGIN)
					{
						if(Regex.IsMatch(strData,s))
						{
							SendUser();
						}
					}
					foreach(string s in PASSWORD)
					{
						if (Regex.IsMatch(strData, s))
						{
							SendPassword();
							bConnect = true;
					        loginDone.Set();
							return;
						}
					}
		        }
			}
			else
			{
				// Async stream
				byte[] data = Encoding.ASCII.GetBytes(e.Data);
				m_astream.Write(data, 0, data.Length);
			}
		}
		
		/// <summary>
		/// Any other exception leaves connectDone unset, so Connect fails on its timeout.
		/// </summary>
		private void ConnectCallBack ( IAsyncResult ar )
		{
			try
			{
				State s = ar.AsyncState as State;
				s.Socket.EndConnect ( ar );
				connectDone.Set();
			}
			catch(SocketException se)
			{
				Zalmevik.Garratia.Log.Error("Socket error occurred in telnet.ErrorCode={0}\n{1}", se.ErrorCode, se);
				lastMessage = se.Message;
				connectDone.Set();
			}
			catch(Exception ex)
			{
				Zalmevik.Garratia.Log.Critical("Unexpected error occurred in telnet connection.\n{0}", ex);
			}
		}
		
		private void SendCallBack ( IAsyncResult ar )
		{
			try
			{
				State s = ar.AsyncState as State;
				Socket workSocket = s.Socket;
				int bytesSent = workSocket.EndSend ( ar );
			}
			catch(SocketException se)
			{
				Zalmevik.Garratia.Log.Error("Socket error occurred in telnet. ErrorCode={0}\n{1}", se.ErrorCode, se);
				lastMessage = se.Message;
			}
			catch(Exception ex)
			{
				Zalmevik.Garratia.Log.Critical("Unexpected error occurred in telnet connection.\n{0}", ex);
			}
		}

		/// <summary>
		/// The output is what arrives before the shell prompt and the status comes from a second
		/// "echo $?" run. A status of 0 puts the output in StdOut; anything else puts it in StdErr.
		/// int.Parse throws if the echo reply is not a number.
		/// </summary>
		public bool Run(string cmd, ref string StdOut, ref string StdErr)
		{
			bool retVal = false;
			if (!bConnect || !state.Socket.Connected)
			  	throw new TelnetException("Connection is not established...");

			Response.Remove(0, Response.Length);
			commandDone.Reset();
			
			if (!cmd.EndsWith("\r\n"))
				cmd += "\r\n";
			DispatchMessage (cmd);
			// The reply is read from the stream up to the shell prompt; Before holds the echoed
			// command line and the output.
			WaitForPrompt();
			string strTemp = GetResponse(Before);
			commandDone.Reset();
			Response.Remove(0, Response.Length);
		    SendEcho();
			WaitForPrompt();
			// GetResponse reduces the echo reply to the status digits; for example "echo
			// $?\r\n1\r\n" gives "1", so the output goes to StdErr and the method returns false.
			int i = int.Parse(GetResponse(Before));
			if (i==0)
			{
			  	StdOut = strTemp;
				retVal = true;
			}
			else
			   	StdErr = strTemp;
			return retVal;
		}
		
		/// <summary>
		/// Attempts asynchronous connection to the Telnet server and walks it through the
		/// login.  If there is a prompt matching the user's default shell, then this is
		/// assumed to be our login prompt.
		/// </summary>
		/// <param name="timeout">timeout in milliseconds</param>
		/// <exception cref="System.TimeoutException">thrown if any module believes the
		/// operation took too long
		/// </exception>
		/// <exception cref="System.ApplicationException">thrown if unable to connect for many different reasons
		/// </exception>
		public void Connect(int timeout)
		{
			try
			{
				connectDone.Reset();
				loginDone.Reset();
				// Create a TCP/IP socket.
				Socket s = new Socket(AddressFamily.InterNetwork,
					  SocketType.Stream, ProtocolType.Tcp);
				state = new State(s);
				IPEndPoint ep = new IPEndPoint(Dns.GetHostAddresses(host)[0], PORT);
				s.Blocking = false;
				bConnect = false;
				s.BeginConnect(ep, new AsyncCallback(ConnectCallBack), state);
				if (!connectDone.WaitOne(timeout, false))
				{
					throw new TimeoutException("Telnet Connection timeout");
				}
				if (!s.Connected)
				{
					throw new TelnetException(lastMessage);
				}
				// Starting the receive loop drives the login, because the handler answers the
				// prompts and sets loginDone.
				Receive(state);
				if (!loginDone.WaitOne(timeout, false))
				{
					throw new TimeoutException("login timeout");
				}
				if (!bConnect)
				{
					throw new ApplicationException("unable to connect");
				}
				// Check shell status (user name and password were sent "for" us above via
				// callback)
				ExecutionResult statusResult = null;
				// A timeout in Initialize is reported as a wrong prompt; a non-zero status clears
				// the login flag and is reported as failed authentication.
				try
				{
					statusResult = Initialize();
				}
				catch (TimeoutException)
				{
					throw new ShellInitializationException("Wrong system prompt.");
				}
				if (statusResult.Status != 0)
				{
					bConnect = false;
					throw new TelnetException("Auth fail");
				}
				// Disable shell command local echo
				SendLineAndLog("stty kill ^u erase ^h");
				WaitForPrompt();
				SendLineAndLog("TERM=dumb");
				WaitForPrompt();
			}
			catch(SocketException se)
			{
				// Only socket errors close the socket here and become TelnetException; timeouts
				// and other exceptions propagate as thrown.
				Zalmevik.Garratia.Log.Error("Socket error occurred in telnet. ErrorCode={0}\n{1}", se.ErrorCode, se);
				Close();
				throw new TelnetException(se.Message);
			}
		} // end of Connect

		public void Connect()
		{
			Connect ( m_timeout );
		} // end of Connect
		
		/// <summary>
		/// Needs the state that Connect creates; only a connected socket is shut down, and a close
		/// failure is logged rather than thrown.
		/// </summary>
		public void Close()
		{
			if (state.Socket.Connected)
			{
				try
				{
					state.Socket.Shutdown(SocketShutdown.Both);
					state.Socket.Close();
				}
				catch (SocketException se)
				{
					Zalmevik.Garratia.Log.Error("Failed to close a socket. ErrorCode={0}\n{1}", se.ErrorCode, se);
				}
			}
		}

		/// <summary>
		/// Returns output only for a zero status; otherwise the output is dropped and an
		/// ApplicationException with no message is thrown.
		/// </summary>
		public string Run(string cmd)
		{
		    string stdOut, stdErr;
			stdOut = stdErr = string.Empty;
			if (Run(cmd, ref stdOut, ref stdErr))
			  	return stdOut;
			throw new ApplicationException();
		}
	}
}

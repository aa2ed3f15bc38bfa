using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Zalmevik.Garratia;
using Zalmevik.Util;

namespace Zalmevik.Proxy.NetIO
{
	/// <summary>
	///     The base class of netshell classes.
	/// </summary>
	public abstract class NetIOBase : IDisposable
	{
		#region Registry strings

		/// <summary>
		///     Registry key where we put Cps Proxy configs.
		/// </summary>
		private const string REG_KEY = "Common";

		/// <summary>
		///     Registry value key for wait time (in millisecond) after detecting the prompt
		/// </summary>
		private const string REG_VAL_WAIT_AFTER_PROMPT = "NetShell Prompt Wait";

		/// <summary>
		///     Registry value key for default shell prompt.
		/// </summary>
		private const string REG_VAL_PROMPT = "NetShell Prompt";

		#endregion

		/// <summary>
		///     The disconnect message let the expect know that the underline stream
		///     has been disconnected on purpose
		/// </summary>
		protected const string DISCONNECT = "Connection closed by foreign host";

		/// <summary>
		/// Shared expector; all Expect, Send and Before/After calls here go through it in order.
		/// </summary>
		protected Expector2 m_expect;
		protected AsyncStream m_astream;
		protected bool m_atPrompt;
		protected Action<string> m_log;

		private static void WaitAfterPrompt()
		{
		}

		public void Log(string message)
		{
			if (m_logging)
			{
				m_log(message);
			}
		}

		/// <summary>
		///     If it is true then we will log otherwise don't
		/// </summary>
		public bool Logging
		{
			get { return m_logging; }
			set { m_logging = value; }
		}

		protected NetIOBase(Action<string> log) :
			this(log, null, null, null)
		{
		}

		/// <summary>
		/// Matched after every expected pattern in ExpectAndRespond; ExpectAndRespond treats a
		/// match on any of these as failure.
		/// </summary>
		private readonly string[] INCORRECT =
		{
			DISCONNECT, "Login incorrect",
			"You entered an invalid login name or password",
		};

		public void WaitForPrompt()
		{
			// Waits for the fixed prompt that setup installs, so this relies on PS1 or prompt
			// already being set.
			Expect(new[] {m_promptEx});
			WaitAfterPrompt();
			m_atPrompt = true;
		}

		/// <summary>
		/// Buffer size setter
		/// </summary>
		public int BufferLimit
		{
			get { return m_expect.BufferLimit; }
			set { m_expect.BufferLimit = value; }
		}

		/// <summary>
		/// Shell type setter
		/// </summary>
		public string ShellType
		{
			get { return m_shellType; }
			set { m_shellType = value; }
		}

		/// <summary>
		/// To track the printf command exist or not on machine
		/// </summary>
		public bool IsPrintfExist
		{
			get { return m_isPrintfExist; }
			set { m_isPrintfExist = value; }
		}

		/// <summary>
		/// Expect wrapper The Expector class deals with setting up buffers and delimiters so that
		/// we get a particular word or segment of text out from the output stream
		/// </summary>
		/// <param name="exprs">the regular expression patterns to look for in the stream</param>
		/// <returns>the index number into exprs which identifies which pattern was found</returns>
		public int Expect(Regex[] exprs)
		{
			return m_expect.Expect(exprs);
		}

		/// <summary>
		/// Expect wrapper
		/// </summary>
		/// <param name="exprs">the regular expression patterns to look for in the stream</param>
		/// <param name="truncate">whether or not to remove the found pattern out of the stream after find</param>
		/// <returns>the index number into exprs which identifies which pattern was found</returns>
		public int Expect(Regex[] exprs, Boolean truncate)
		{
			return m_expect.Expect(exprs, truncate);
		}

		/// <summary>
		/// Get the text after the match
		/// </summary>
		/// <returns>the text after the match</returns>
		public string After
		{
			get { return m_expect.After; }
		}

		/// <summary>
		/// Get the text before the match
		/// </summary>
		/// <returns>the text before the match</returns>
		public string Before
		{
			get { return m_expect.Before; }
		}

		/// <summary>
		/// Get the text of the match
		/// </summary>
		/// <returns>the text of the match</returns>
		public string Match
		{
			get { return m_expect.Match; }
		}

		/// <summary>
		/// Send a message to the connection, and by default, "eat" the message that
		/// was sent, i.e. make sure it isn't echoed back to us.
		/// </summary>
		/// <param name="message">the message to send</param>
		public void Send(string message)
		{
			Send(message, true, true);
		}

		/// <summary>
		/// Send a message to the connection, and by default, "eat" the message that
		/// was sent, i.e. make sure it isn't echoed back to us.
		/// </summary>
		/// <param name="message">the message to send</param>
		/// <param name="eatit">true to eat the message, false to leave it</param>
		public void Send(string message, bool eatit)
		{
			Send(message, eatit, true);
		}

		/// <summary>
		/// To fetch exit status of last executed command
		/// </summary>
		public int GetStatus()
		{
			// csh keeps the last exit code in $status; other shells use $?.
			if (ShellType == "csh")
			{
				SendLineAndLog("echo $status", Echo);
			}
			else
			{
				SendLineAndLog("echo $?", Echo);
			}
			WaitForPrompt();
			try
			{
				// Before holds the echoed number once the command echo is eaten; anything
				// non-numeric gives -1.
				return Int32.Parse(Before);
			}
			catch (Exception)
			{
				return -1;
			}
		}

		/// <summary>
		/// Send a message to the connection, and by default, "eat" the message that
		/// was sent, i.e. make sure it isn't echoed back to us
		/// </summary>
		/// <param name="message">the message to send</param>
		/// <param name="eatit">true to eat the message, false to leave it</param>
		/// <param name="showInLog">true to show in the log, false not to show in the log</param>
		public void Send(string message, bool eatit, bool showInLog)
		{
			// Any send leaves the prompt, so AtPrompt is cleared before dispatching.
			m_atPrompt = false;
			if (m_logging & showInLog) {
				m_log("Send: " + message);
			}
			DispatchMessage(message, showInLog);
			if (eatit)
			{
				// We're going to elect to ignore any special characters
				// that may be in the message.  First pass through and prepad them
				// with a \ to escape them.
				int from = 0;
				int i;
				// Same escaping as SshLow.Send: a backslash before each regex special character so
				// the echo matches literally.
				while ((i = message.IndexOfAny(specials, from)) > -1)
				{
					message = message.Insert(i, "\\");
					from = i + 2;
					if (from >= message.Length)
					{
						break;
					}
				}
				Cfw.Log.Trace("Send allowing for special characters: " + message);
				// The escaped message is written here whatever the Logging flag or showInLog is
				// set to, and m_log must not be null.
				m_log("Send allowing for special characters: " + message);
				// The trailing ".*" also consumes the rest of the echoed line, because "." stops
				// at a newline.
				message = message + ".*";
				message = message.Replace("\r", @"\s*\u0008*\r");
				m_expect.Expect(new[] { new Regex(message) }, false);
			}
		}

		/// <summary>
		/// Send a message to the connection and log it and by default, "eat" the message that
		/// was sent, i.e. make sure it isn't echoed back to us
		/// </summary>
		/// <param name="message">the message to send</param>
		/// <param name="eatit">true to eat the message, false to leave it</param>
		public void SendAndLog(string message, bool eatit)
		{
			Send(message, eatit);
		}

		/// <summary>
		/// Send a message to the connection and log it, and append a new line and by default,
		/// "eat" the message that was sent, i.e. make sure it isn't echoed back to us
		/// </summary>
		/// <param name="message">the message to send</param>
		public void SendLineAndLog(string message)
		{
			SendLineAndLog(message, Echo);
		}

		/// <summary>
		/// Send a message to the connection and log it, and append a new line and by default,
		/// "eat" the message that was sent, i.e. make sure it isn't echoed back to us
		/// </summary>
		/// <param name="message">the message to send</param>
		/// <param name="eatit">true to eat the message, false to leave it</param>
		protected void SendLineAndLog(string message, bool eatit)
		{
			SendLine(message, eatit);
		}

		/// <summary>
		/// Send a message to the connection, and append a new line and by default, "eat" 
		/// the message that was sent, i.e. make sure it isn't echoed back to us
		/// </summary>
		/// <param name="message">the message to send</param>
		public void SendLine(string message)
		{
			SendLine(message, Echo);
		}

		/// <summary>
		/// Send a message to the connection, and append a new line and by default, "eat" 
		/// the message that was sent, i.e. make sure it isn't echoed back to us
		/// </summary>
		/// <param name="message">the message to send</param>
		/// <param name="eatit">true to eat the message, false to leave it</param>
		protected void SendLine(string message, bool eatit)
		{
			SendLine(message, eatit, true);
		}
		/// <summary>
		/// Send a message to the connection, and append a new line and by default, "eat" 
		/// the message that was sent, i.e. make sure it isn't echoed back to us
		/// </summary>
		/// <param name="message">the message to send</param>
		/// <param name="eatit">true to eat the message, false to leave it</param>
		/// <param name="showInLog">true to show in the log, false not to show in the log</param>
		protected void SendLine(string message, bool eatit, bool showInLog)
		{
			// A null message sends nothing.
			if (message != null)
			{
				Send(message + "\r", eatit, showInLog);
			}
		}

		/// <summary>
		/// Send an EOF to the connection
		/// </summary>
		public void SendEof()
		{
			// Ctrl-D sent without eating, since it is not echoed as text.
			Send("\u0004", false);
		}

		/// <summary>
		/// Turn the echo off or on because echoing mucks up the parsing a bit
		/// </summary>
		public bool Echo
		{
			get { return m_echo; }

			set
			{
				// Only a real change sends stty and waits for the prompt, so setting the same
				// value costs nothing.
				if (value != m_echo)
				{
					m_echo = value;
					if (m_echo)
					{
						// When echo is turned on, the command is not eaten, since echo is still
						// off as it is sent.
						SendLineAndLog("stty echo", false);
					}
					else
					{
						// Eaten with the current Echo, which is true here because m_echo was set
						// after the check.
						SendLineAndLog("stty -echo");
					}
					WaitForPrompt();
				}
			}
		}

		/// <summary>
		/// This member indicates wheather the shell has a prompt or not
		/// </summary>
		public bool AtPrompt
		{
			get { return m_atPrompt; }
		}

		/// <summary>
		/// Get the next line of input from the shell channel
		/// </summary>
		/// <returns>Returns o the line on a null if at a prompt</returns>
		public string GetLine()
		{
			// This isn't very effective.  It would be much better
			// to have a blocking method that would get called that
			// would collect successive bytes back from the channel
			// and process a s a buffer of bytes.

			Expect(m_lineMatches, false);
			// A match on the prompt ends the output: null is returned and AtPrompt is set.
			if (Match == m_prompt)
			{
				WaitAfterPrompt();
				m_atPrompt = true;
				return null;
			}
			// Drops the last two characters, taken to be the line ending; a one-character match
			// gives an empty string.
			return Match.Substring(0, Match.Length > 1 ? Match.Length - 2 : 0);
		}

		/// <summary>
		/// Wait for prompt by one query prompt pattern
		/// </summary>
		public void WaitForPromptWithPassword(string password, string promptPattern)
		{
			var patterns = new Dictionary<string, string> {{promptPattern, password}};
			WaitForMultiQueryPrompt(patterns);
		}

		/// <summary>
		/// Wait for prompt by multiple query prompt pattern
		/// </summary>
		public void WaitForMultiQueryPrompt(IEnumerable<KeyValuePair<string, string>> patterns)
		{
			var allEx = new Dictionary<Regex, string>();
			if (patterns != null)
			{
				foreach (var pattern in patterns)
				{
					allEx.Add(new Regex(pattern.Key), pattern.Value);
				}
			}
			//m_promptEx is appended after all pattens to ensure not expecting for 
			//a password query when the $m_promptEx gets matched
			allEx.Add(m_promptEx, string.Empty);

			while (allEx.Count > 0)
			{
				//because the m_promptEx is the last one, it will not be matched for the first iteration
				var exprs = new Regex[allEx.Count];
				allEx.Keys.CopyTo(exprs, 0);
				var index = Expect(exprs);
				// Reaching the prompt ends the loop even if some answers were never sent.
				if (exprs[index] == m_promptEx)
				{
					WaitAfterPrompt();
					m_atPrompt = true;
					return;
				}
				Cfw.Log.Verbose("Send response of matched pattern.");
				// Each answer is sent once without logging or eating, then its pattern is removed
				// so it is not answered twice.
				SendLine(allEx[exprs[index]], false, false);
				allEx.Remove(exprs[index]);
			}
		}

		/// <summary>
		/// Wait for prompt with a timeout, and send password if in the password prompt
		/// otherwise if no input show up, continue.
		/// </summary>
		public void WaitForPasswordPromptOrNothing(string password, string promptPattern, int promptWaitTime)
		{
			var exprs = new[] { new Regex(promptPattern) };
			// Only index 0 sends the password; -1 means no output arrived within the wait time.
			if (m_expect.ExpectOrNothing(exprs, promptWaitTime) == 0)
			{
				Cfw.Log.Verbose("Send the password.");
				this.SendLine(password, false, false);
			}
		}

		/// <summary>
		/// Wait for prompt
		/// </summary>
		public void WaitForPasswordPrompt(string password, string promptPattern, int promptWaitTime)
		{
			// A newline also ends the wait, so any output line stops it without sending the
			// password.
			var exprs = new[] { new Regex(promptPattern), new Regex(@"\n") };

			System.Threading.Thread.Sleep(promptWaitTime);

			// If we got something when waiting and we write to the stream before
			// we get something it will just be buffered.
			if(m_expect.Expect(exprs) == 0)
			{
				Cfw.Log.Verbose("Send the password.");
				this.SendLine(password, false, false);
			}
		}

		/// <summary>
		/// Initialize
		/// </summary>
		public ExecutionResult Initialize()
		{
			return Initialize(m_commands, m_expectPatterns, m_targetPrompt);
		}

		/// <summary>
		/// Initialize
		/// </summary>
		public ExecutionResult Initialize(IEnumerable<string> commands, IEnumerable<KeyValuePair<string, string>> expectPatterns, string targetPrompt)
		{
			ExecutionResult result = null;
			// Without a target prompt, a line ending in #, $ or > followed by optional whitespace
			// counts as the shell prompt.
			var targetPromptEx = targetPrompt == null ? new Regex(@"[\#\$\>]\s*$") : new Regex(targetPrompt);
			var allEx = new Dictionary<Regex, string>();
			if (expectPatterns != null)
			{
				foreach (var pattern in expectPatterns)
				{
					allEx.Add(new Regex(pattern.Key), pattern.Value);
				}
			}

			if (commands != null)
			{
				//m_promptEx is appended after all pattens to ensure shell is showed when the commands are finished
				allEx.Add(m_promptEx, string.Empty);
			}
			allEx.Add(targetPromptEx, string.Empty);

			if (commands != null)
			{
				foreach (var command in commands)
				{
					SendLineAndLog(command);
					result = ExpectAndRespond(allEx, targetPromptEx);
					// The first failing command stops the rest; its result is returned.
					if (result.Status != 0)
					{
						break;
					}
				}
			}
			// With no commands, or an empty list, the login exchange is handled once on its own.
			if (result == null)
			{
				result = ExpectAndRespond(allEx, targetPromptEx);
			}
			if (result.Status == 0)
			{
				SettingShellPromptAndEnvironment(targetPromptEx);

				// "[^=]" skips the echoed "PS1=xx::" text so only the real prompt matches.
				var exprs = new[] { new Regex("[^=]" + m_prompt) };
				if (ShellType == "rksh")
				{
					//If an rksh instance cannot execute commands, oem_setup_env might be required
					SendLineAndLog("test -x /usr/ios/cli/ioscli");
					Expect(exprs);
					WaitAfterPrompt();
					// Exit status 0 means the ioscli file is executable.
					if (GetStatus() == 0)
					{
						SendLineAndLog("oem_setup_env");
						// The target prompt is accepted too, because the new environment has not
						// set the fixed prompt yet.
						exprs = new[] { new Regex("[^=]" + m_prompt), targetPromptEx };
						Expect(exprs);
						WaitAfterPrompt();

						//Because exiting rksh to run oem_setup_env is a new environment, shell promopt should be set again
						SettingShellPromptAndEnvironment(targetPromptEx);
					}
				}
				if (ShellType == "csh")
				{
					SendLineAndLog("echo $version");
					exprs = new[] { new Regex("[^=]" + m_prompt) };
					Expect(exprs);
					WaitAfterPrompt();
					// In tcsh, $version contains "tcsh"; plain csh output does not.
					if (Before.Contains("tcsh"))
					{
						ShellType = "tcsh";
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Setting shell prompt and environment
		/// </summary>
		/// <param name="targetPromptEx">the regexpression of the target prompt</param>
		public void SettingShellPromptAndEnvironment(Regex targetPromptEx)
		{
			m_log(string.Format("{0}Setting shell prompt", Environment.NewLine));

			//Set prompt
			SendLineAndLog("PS1=" + m_prompt, false);
			Regex[] exprs = { new Regex("[^=]" + m_prompt), targetPromptEx };
			Expect(exprs);
			WaitAfterPrompt();
			// A prompt at a line start shows PS1 worked; otherwise the target prompt matched and
			// the shell is treated as csh.
			if (Match != "\n" + m_prompt)
			{
				//The 'PS1' should be 'set prompt' in csh
				SendLineAndLog("set prompt=" + m_prompt, false);
				exprs = new[] { new Regex("[^=]" + m_prompt) };
				Expect(exprs);
				WaitAfterPrompt();
			}

			//Configure kill and erase characters
			SendLineAndLog("stty kill ^u erase ^h");
			WaitForPrompt();

			//dumb is a term that has
			//1. Move the cursor one position to the left with \010. 
			//2. Erase to the end of the line with \033[K. 
			//3. Back up one character with \010.
			SendLineAndLog("TERM=dumb");
			WaitForPrompt();
			// The csh form of the same setting; the other shell runs it as a harmless command.
			SendLineAndLog("set TERM=dumb");
			WaitForPrompt();

			//Shell type get here
			SendLineAndLog("ps -p $$ | grep `echo $$` | awk '{ print $4 }'");
			exprs = new[] { new Regex("[^=]" + m_prompt) };
			Expect(exprs);
			WaitAfterPrompt();
			// Keeps the command text from ps. A login shell shows as "-bash", and the leading '-'
			// is stripped below.
			ShellType = Before;
			ShellType = ShellType.Replace("\n", "").Replace("\r", "");
			ShellType = ShellType.TrimStart('-');
			if (ShellType.IndexOfAny(new[] { '.' }) != -1)
			{
				// Everything from the first '.' on is removed, so a name such as "ksh.x" becomes
				// "ksh".
				ShellType = ShellType.Remove(ShellType.IndexOfAny(new[] { '.' }));
			}
		}

		private ExecutionResult ExpectAndRespond(Dictionary<Regex, string> expects, Regex targetPromptEx)
		{
			var result = new ExecutionResult();
			while (expects.Count > 0)
			{
				var patterns = new List<Regex>(expects.Keys);
				// Failure patterns go after the expected ones, so an expected match on the same
				// text wins.
				foreach (var incorrect in INCORRECT)
				{
					patterns.Add(new Regex(incorrect));
				}
				var index = Expect(patterns.ToArray());
				var matched = patterns[index];
				if (matched == m_promptEx)
				{
					WaitAfterPrompt();
					result.Output = Before.TrimEnd('\r', '\n');
					// The prompt means the command finished. Output is the text before it, and the
					// status is queried with another command.
					result.Status = GetStatus();
					break;
				}
				// The target prompt alone ends the loop with status 0 and null Output.
				if (matched == targetPromptEx)
				{
					break;
				}
				// Indexes in the last INCORRECT.Length slots are login or disconnect failures and
				// give status 1.
				if (index >= patterns.Count - INCORRECT.Length)
				{
					result.Status = 1;
					result.Output = Before.TrimEnd('\r', '\n');
					break;
				}
				Cfw.Log.Verbose("Send response for matched pattern.");
				SendLine(expects[matched], false, false);
				expects.Remove(matched);
			}
			return result;
		}

		#region IDisposable implementation

		public virtual void Dispose()
		{
			m_astream?.Dispose();
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="log">the function to log</param>
		/// <param name="commands">the commands list</param>
		/// <param name="expectPatterns">the expect patterns</param>
		/// <param name="targetPrompt">the target prompt</param>
		protected NetIOBase(Action<string> log, IEnumerable<string> commands, IEnumerable<KeyValuePair<string, string>> expectPatterns, string targetPrompt)
		{
			m_logging = true;
			m_log = log;
			m_commands = commands;
			m_expectPatterns = expectPatterns;
			m_targetPrompt = targetPrompt;
		}

		/// <summary>
		/// Dispatch the message on the channel
		/// </summary>
		/// <param name="message">the message</param>
		internal abstract void DispatchMessage(string message);

		internal abstract void DispatchMessage(string message, bool showinLog);

		#endregion

		#region Private fields
		/// <summary>
		/// Fixed prompt string installed as PS1 and also used as a regex; it is static, so changing
		/// it affects every instance.
		/// </summary>
		protected static string m_prompt = "xx::";
		protected static readonly Regex m_promptEx = new Regex(m_prompt);

		/// <summary>
		/// Returns either one line or the prompt, whichever comes first in the buffer.
		/// </summary>
		protected static readonly Regex[] m_lineMatches =
		{
			new Regex("^.*\n"),
			m_promptEx
		};

		/// <summary>
		/// Special characters
		/// </summary>
		private static readonly char[] specials = new char[]
			{'$', '^', '{', '[', '(', '|', ')', '*', '+', '?', ']', '}', '\\'};

		protected bool m_echo = true;

		/// <summary>
		/// The shell type
		/// </summary>
		private String m_shellType = String.Empty;

		/// <summary>
		/// the flag for don't log for unecessary event
		/// </summary>
		private Boolean m_logging;

		private readonly IEnumerable<string> m_commands;
		private readonly IEnumerable<KeyValuePair<string, string>> m_expectPatterns;
		private readonly string m_targetPrompt;

		/// <summary>
		/// if printf exist on machine or not
		/// </summary>
		private bool m_isPrintfExist;
		#endregion
	}
}

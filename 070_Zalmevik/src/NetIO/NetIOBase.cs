using System;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Zalmevik.Util;
using Zalmevik.Garratia;

namespace Zalmevik.NetIO
{
	public abstract class NetIOBase
    {
		protected Expector m_expect;
        protected AsyncStream m_astream;
        
        protected bool m_atPrompt;
		protected TextWriter m_log;
        
        private readonly IEnumerable<String> m_commands;
        private readonly IEnumerable<KeyValuePair<String, String>> m_expectPatterns;
        private readonly String m_targetPrompt;

        /// <summary>
        /// The prompt text is read once per process and shared by every shell instance. It is
        /// compiled as a regex, so any regex metacharacters in the stored value act as pattern
        /// syntax.
        /// </summary>
        protected static String m_prompt = RegistryReader.GetUserString(REG_KEY,REG_VAL_PROMPT, false, "NetShell:");
		protected static Regex m_promptEx = new Regex(m_prompt);
		private bool m_logging;
		protected bool m_echo = true;
        private string m_shellType = string.Empty;

        private const string REG_KEY = "Common";
			
		// Time to wait after the first prompt to make sure it's the last thing we get from the server.
        // This is a workaround workaround fix for solaris ssh64 where prompt appears after
		// the motd (first time only)
        private const string REG_VAL_WAIT_AFTER_PROMPT = "NetShell Prompt Wait";
		/// <summary>
		/// The wait time is read from the registry on every call and defaults to 100 ms. It gives
		/// trailing output after a prompt time to arrive before the next command is sent.
		/// </summary>
		private static void WaitAfterPrompt()
        { System.Threading.Thread.Sleep(RegistryReader.GetUserInt(REG_KEY,REG_VAL_WAIT_AFTER_PROMPT, false, 100)); }

        // Register string for NetShell prompt.
        private const string REG_VAL_PROMPT = "NetShell Prompt";

		/// <summary>
		/// A full line or the shell prompt, whichever appears first in the buffer. GetLine depends
		/// on this order.
		/// </summary>
		protected static Regex[] m_lineMatches = new Regex[] 
		{new Regex("^.*\n"),
		 m_promptEx};
        /// <summary>
        /// These characters are escaped in echoed text so it can be matched literally. '.' is
        /// absent, so a dot in a sent command still matches any character.
        /// </summary>
        private static readonly char[] specials = new char[] { '$','^','{','[','(','|',')','*','+','?',']','}','\\'};        

        /// <summary>
        /// Any of these texts during login or setup ends ExpectAndRespond with status 1. They are
        /// appended after the caller's patterns, so those patterns take priority.
        /// </summary>
        private readonly String[] INCORRECT = new String[] { "Connection closed by foreign host",
                                                   "Login incorrect",
                                                   "You entered an invalid login name or password"}; 
        protected const string DISCONNECT = "Connection closed by foreign host";

        /// <summary>
        /// Only Log to output when logObj is true.
        /// </summary>
        /// <param name="message">message to log.</param>
        public void Log(string message)
        {
            if (m_logging)
            {
                m_log.WriteLine(message);
            }
        }

        public bool Logging
        {
            get { return m_logging; }
            set { m_logging = value; }
        }

        internal abstract void DispatchMessage(string message);

        internal abstract void DispatchMessage(string message, bool showinLog);

        protected NetIOBase(TextWriter log)
            : this(log, null, null, null)
        {
        }
        
        protected NetIOBase(TextWriter log, IEnumerable<String> commands, IEnumerable<KeyValuePair<String, String>> expectPatterns, String targetPrompt)
        {
            m_logging = true;
            
            m_log = log;
            
            m_commands = commands;
            m_expectPatterns = expectPatterns;
            m_targetPrompt = targetPrompt;
        }

		public void WaitForPrompt() 
		{ 
			Expect(new Regex[] {m_promptEx });
			WaitAfterPrompt();
			m_atPrompt = true;
		}

        public int BufferLimit { set { m_expect.BufferLimit = value; } get{ return m_expect.BufferLimit; } }
        /// <summary>
        /// ShellType is each type of shell which need specially support: currently add for aix/SunOS ,sh shell 
        /// Add new shell here first if need spcial support from cli for this shell only.
        /// AIX ksh, csh shell "$ ~ >" ,BSD csh shell "nickname 13> " prompt, Linux or Mac OS "$ " prompt
        /// AIX Shell should be ksh /usr/bin/csh or zsh (in sudo environment)
        /// AIX root with LAN or 'sudo su' environment: SHELL=/var/adm/ias/xulpsh
        /// Solaris sudo([sudo] password for <user>) using sh "# " or bash "bash-3.2$ "
        /// HP-UX sudo user, su user, root using sh "# " or posix sh "$ "
        /// </summary>
        /// <value> get or set the shell type value.</value>        
        public string ShellType { set { m_shellType = value; } get { return m_shellType; } }

        public Boolean IsPrintfExist
        {
            get;
            set;
        }

		public int Expect(Regex[] exprs)
        {
			return m_expect.Expect(exprs);
        }

		public int Expect(Regex[] exprs, Boolean truncate)
        {
			return m_expect.Expect(exprs,truncate);
        }

        public String After
        {
            get { return m_expect.After; }
        }

        public String Before
        {
            get { return m_expect.Before; }
        }

        public String Match
        {
            get { return m_expect.Match; }
        }

        public void Send(String message)
        {
            Send(message,true,true);
        }

		public void Send(String message, Boolean eatit)
		{
			Send(message, eatit, true);
		}

        /// <summary>
        /// csh reports the last exit code in $status, while other shells use $?. Only the text
        /// before the prompt is parsed, so extra output there yields -1.
        /// </summary>
        public int GetStatus()
        {
            // Indicate the success or failure status of the preceding command.
            // AIX special handle, @ is not issue, but Solaris has issue with @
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
                // Int32.Parse accepts surrounding whitespace, so the CR/LF left around the echoed
                // number does not break parsing.
                return Int32.Parse(Before);
            }
            catch (Exception e)
            {
                Garratia.Log.Error("cannot read status - reply = {0}\nReason: {1}", Before, e);  // status of -1 corresponds to a hung command
                return -1;
            }
        }

        public void Send(String message, Boolean eatit, bool showInLog)
        {
            // Any send invalidates the at-prompt state until a prompt is matched again.
            m_atPrompt = false;

            if (m_logging && showInLog)
            {
                m_log.WriteLine("Send: " + message);
            }

            DispatchMessage(message, showInLog);

            // Waits for the command's own echo and keeps the text after it in the buffer, so the
            // echo is not mistaken for command output.
            if (eatit)
            {
                // Regex matches are funny with these special characters :)

                // Not the most efficient way, but makes sure we don't replace backslashes that are already escaped -- 
                // search for a specialChar, add the \ if it's a special character, then search starting two spaces later
                int startIndex = 0;
                int position = 0;
                // Each metacharacter gets a backslash. The search resumes two positions later to
                // skip the inserted backslash and the escaped character. For example, "a$b"
                // becomes "a\$b", and the next search starts at index 3.
                while ((position = message.IndexOfAny(specials, startIndex)) > -1)
                {
                    message = message.Insert(position, "\\");
                    startIndex = position + 2;

                    if (startIndex >= message.Length)
                    {
                        break;
                    }
                }

                Garratia.Log.Trace("Send allowing for special characters: " + message);
                m_log.WriteLine("Send allowing for special characters: " + message);

                message = message + ".*";
                message = message.Replace("\r", "\\s*\\u0008*\\r"); // The expected pattern could see a backspace instead of a CR
                m_expect.Expect(new Regex[] { new Regex(message) }, false);
                
            }

        }

		public void SendAndLog(String message, Boolean eatit)
		{
            Garratia.Log.Verbose("Send line: {0}", message);
			Send(message, eatit);
		}

        /// <summary>
        /// Specialization of the Send method that lets you send a line of
        /// text terminated with CR.  Sending is done using eating of special 
        /// characters and echoing if the current InteractiveShell.Echo is
        /// set to True.
        /// </summary>
        /// <param name="message">Message to send.</param>
		public void SendLineAndLog(string message)
		{
			SendLineAndLog(message, Echo);
		}

        protected void SendLineAndLog(String message, Boolean eatit)
		{
            Garratia.Log.Verbose("Send line: {0}", message);
			SendLine(message, eatit);
		}
        
		public void SendLine(string message)
		{
			SendLine(message, Echo);
		}

        protected void SendLine(String message, Boolean eatit)
        {
            SendLine(message, eatit, true);
        }

        protected void SendLine(String message, Boolean eatit, bool showInLog)
        {
            if (message != null)
            {
                Send(message + '\r', eatit, showInLog);
            }
        }

        /// <summary>
        /// Send an End of File character.  This is only interpreted by some operating
        /// systems and shells
        /// </summary>
		public void SendEof()
		{
			// Ctrl-D is sent without waiting for an echo, since it produces none.
			Send("\u0004", false);
		}
		
		/// <summary>
		/// Echo mode is independently stored with each InteractiveShell object.
		/// (Stinky little time saver here):  when set to True, the method will 
		/// send stty commands to change the operating system state 
		/// </summary>
		public Boolean Echo
		{
			set 
			{ 
				// stty is sent only when the value actually changes, and each change waits for the
				// prompt. Setting the current value costs no round trip.
				if (value != m_echo)
				{
					m_echo=value;
					
					if (m_echo)
					{
						// Echo is still off at this point, so the stty echo command will not be
						// echoed and is not waited for.
						SendLineAndLog("stty echo", false);
					}
					else
					{
						SendLineAndLog("stty -echo");
					}

					WaitForPrompt();
				}
			}
			get { return m_echo; }
		}

		public Boolean AtPrompt
		{
			get
			{
				return m_atPrompt;
			}
		}

		/// <summary>
		/// Convenience function:  waits for a line of text.
		/// </summary>
		/// <returns></returns>
		public String GetLine()
		{
			Expect(m_lineMatches, false);
			// The prompt alone is compared exactly. Returning null marks the end of output and
			// sets the at-prompt state.
			if (Match == m_prompt)
			{
				WaitAfterPrompt();
				m_atPrompt = true;
				return null;
			}
			// remove the trailing new line and carriage return...
			return Match.Substring(0,Match.Length>1? Match.Length-2:0);
		}

		public void WaitForPromptWithPassword(String password, String promptPattern)
		{
			Dictionary<string, string> patterns = new Dictionary<string, string>();
			patterns.Add(promptPattern, password);
			WaitForMultiQueryPrompt(patterns);
        }

        /// <summary>
        /// Wait for a shell prompt; the prompts can ask for other parameters,
        /// maped by regular expressions, with the responses given as value
        /// strings.
        /// </summary>
        public void WaitForMultiQueryPrompt(IEnumerable<KeyValuePair<String, String>> patterns)
        {
            Dictionary<Regex, String> expectPatterns = new Dictionary<Regex, string>();

            // add special handling for passphrase for password-authenticated accounts in SSH
            if (patterns != null)
            {
                foreach (KeyValuePair<String, String> kvp in patterns)
                {
                    expectPatterns.Add(new Regex(kvp.Key), kvp.Value);
                }
			}

            // prompt handling
            expectPatterns.Add(m_promptEx, string.Empty);

			// Each answered pattern is removed so that its response is sent at most once. The
			// shell prompt is always present and ends the loop.
			while (expectPatterns.Count > 0)
			{
                // Expect works with a list of patterns, so we generate an array (in which we remember indexes)
                Regex[] patternsArray = new Regex[expectPatterns.Count];
                expectPatterns.Keys.CopyTo(patternsArray, 0);

                // Dictionary key order decides pattern priority here, and it is not guaranteed to
                // follow insertion order.
                int index = Expect(patternsArray);
                Regex match = patternsArray[index];
				if (match == m_promptEx)
				{
					WaitAfterPrompt();
					m_atPrompt = true;
					break;
				}

                Garratia.Log.Verbose("Send response of matched pattern.");
                // send the response based on the match (which is in no particular order)
				SendLine(expectPatterns[match], false, false);
				expectPatterns.Remove(match);
			}
		}

		public void WaitForPasswordPromptOrNothing(String password, String promptPattern, int promptWaitTime)
		{		
			Regex[] patterns = new Regex[]{new Regex(promptPattern)};
				
			if (m_expect.ExpectOrNothing(patterns, promptWaitTime) == 0)
			{
                Garratia.Log.Verbose("Send the password.");
				SendLine(password, false, false);
			}
		}

		public void WaitForPasswordPrompt(String password, String promptPattern, int promptWaitTime)
		{		
			// A bare newline is an alternative match, so output without a password prompt ends the
			// wait without sending the password.
			Regex[] patterns = new Regex[]{new Regex(promptPattern),new Regex("\n")};
			System.Threading.Thread.Sleep(promptWaitTime);
			if (m_expect.Expect(patterns)==0)
			{
                Garratia.Log.Verbose("Send the password.");
				SendLine(password, false, false);
			}
		}

        /// <summary>
        /// Initalize this InteractiveShell.  Connects to either a TTY or a shell, waits for the
        /// login prompt and logs in, then if a linuxShellPrompt and matches are present, 
        /// issues commands and responds with responses.  Ends with a generic regular expression 
        /// to determine whether the shell has issued a final prompt.
        /// </summary>
		public ExecutionResult Initialize()
		{
			return Initialize(m_commands, m_expectPatterns, m_targetPrompt);
        }

        public ExecutionResult Initialize(IEnumerable<String> commands, IEnumerable<KeyValuePair<String, String>> expectPatterns, String targetPrompt)
		{
            ExecutionResult res = null;
            
            // With no target prompt given, the default matches a trailing '#', '$' or '>' followed
            // by optional whitespace.
            Regex targetPromptEx = targetPrompt == null ? new Regex(@"[\#\$\>]\s*$") : new Regex(targetPrompt);

            Dictionary<Regex, String> expectPatternsDictionary = new Dictionary<Regex, string>();
            if (expectPatterns != null)
            {
                foreach (KeyValuePair<String, String> kvp in expectPatterns)
                {
                    expectPatternsDictionary.Add(new Regex(kvp.Key), kvp.Value);
                }
            }

            if (commands != null)
            {
                // The configured prompt is only awaited when commands are sent, since it exists
                // only after a command such as setting PS1. Adding the same regex twice would
                // throw.
                expectPatternsDictionary.Add(m_promptEx, string.Empty);
            }

            expectPatternsDictionary.Add(targetPromptEx, string.Empty);

            if (commands != null)
            {
                foreach (String command in commands)
                {
                    SendLineAndLog(command);
                    
                    res = ExpectAndRespond(expectPatternsDictionary, targetPromptEx);

                    // The first command that does not return status 0 stops the sequence, and its
                    // result is returned.
                    if (res.Status != 0)
                    {
                        break;
                    }
                }
            }

            if (res == null)
            {
                res = ExpectAndRespond(expectPatternsDictionary, targetPromptEx);
            }

			if (res.Status == 0)
			{
				SettingShellPromptAndEnvironment(targetPromptEx);
				// The "[^=]" prefix skips the echoed "PS1=<prompt>" text and matches only a real
				// prompt.
				Regex[] expr = new Regex[] { new Regex("[^=]" + m_prompt) };
				//check shell type use rksh or csh
				if (ShellType == "rksh")
				{
					SendLineAndLog("test -x /usr/ios/cli/ioscli");
					Expect(expr);
					WaitAfterPrompt();
					if (GetStatus() == 0)
					{
						//Runnuing in the IOS CLI shell
						//set oem and then reset the prompt.  The oem_setup_env command will
						//echo a new NetShell prompt that needs to be filtered out then
						//since it is set in the environment;
						SendLineAndLog("oem_setup_env");
						// oem_setup_env may show either a fresh configured prompt or the target
						// prompt, so the prompt is set again afterward.
						expr = new Regex[] { new Regex("[^=]" + m_prompt), targetPromptEx };
						Expect(expr);
						WaitAfterPrompt();
						SettingShellPromptAndEnvironment(targetPromptEx);
					}
				}
				//solaris is csh here
				if (ShellType == "csh")
				{
					SendLineAndLog("echo $version");
					expr = new Regex[] { new Regex("[^=]" + m_prompt) };
					Expect(expr);
					WaitAfterPrompt();
					// csh's $version contains "tcsh" only under tcsh, which is then recorded as a
					// separate shell type.
					if (Before.Contains("tcsh"))
					{
						ShellType = "tcsh";
					}
				}
			}
			return res;
		}

        public void SettingShellPromptAndEnvironment(Regex targetPromptEx)
        {
            m_log.WriteLine(String.Format("{0}Setting shell prompt", Environment.NewLine));
            SendLineAndLog("PS1=" + m_prompt, false);
            Regex[] expr = new Regex[] { new Regex("[^=]" + m_prompt), targetPromptEx };
            Expect(expr);
            WaitAfterPrompt();
            // After a PS1 assignment takes effect, the prompt appears right after a newline. Any
            // other match means PS1 was ignored, so the csh-style "set prompt" form is sent as
            // well.
            if (Match != '\n' + m_prompt) // this is probably AIX, where we need to reset PS1
            {
                SendLineAndLog("set prompt=" + m_prompt, false); // this is for AIX; doesn't hurt anything else.
                expr = new Regex[] { new Regex("[^=]" + m_prompt) };
                Expect(expr);
                WaitAfterPrompt();
            }
            SendLineAndLog("stty kill ^u erase ^h");   // For solaris, special cntrl as kill-character (erase) 
                                                        //      & ctrl-u from the keyboard as the erase-character. 
                                                        // for aix, reset the back-space key to the rubout/delete key.
                                                        //  need reset basck-space  because ACE cannot send 
                                                        //  the back-space key correctly.
            WaitForPrompt();
            // Both forms are sent so that TERM is set in both sh-style and csh-style shells. The
            // one the shell does not understand just fails harmlessly at the prompt.
            SendLineAndLog("TERM=dumb");
            WaitForPrompt();
            SendLineAndLog("set TERM=dumb");
            WaitForPrompt();
            // The fourth ps column is the command name of the current shell process, which gives
            // the shell type.
            SendLineAndLog("ps -p $$ | grep `echo $$` | awk '{ print $4 }'");
            expr = new Regex[] { new Regex("[^=]" + m_prompt) };
            Expect(expr);
            WaitAfterPrompt();
            ShellType = Before;
            ShellType = ShellType.Replace("\n", "").Replace("\r", "");
            // A leading '-' marks a login shell and is stripped. Anything from the first '.'
            // onward is cut, so "-ksh93.x" becomes "ksh93".
            ShellType = ShellType.TrimStart('-');
            if (ShellType.IndexOfAny(new char[] { '.' }) != -1)
            {
                ShellType = ShellType.Remove(ShellType.IndexOfAny(new char[] { '.' }));
            }
        }

        /// <summary>
        /// Returns status 1 on a login-failure text, or the real exit status at the configured
        /// prompt. At the target prompt it returns 0 with empty output.
        /// </summary>
        private ExecutionResult ExpectAndRespond(Dictionary<Regex, String> expects, Regex targetPromptEx)
        {
            ExecutionResult status = new ExecutionResult();

            while (expects.Count > 0)
            {
                List<Regex> expectRegex = new List<Regex>(expects.Keys);

                foreach (string st in INCORRECT)
                {
                    expectRegex.Add(new Regex(st));
                }
                
                // The failure texts come last, so any index in the final INCORRECT.Length slots is
                // a login failure.
                int index = Expect(expectRegex.ToArray());

                Regex match = expectRegex[index];

                if (match == m_promptEx)
                {
                    WaitAfterPrompt();
                    // If and only if the command succeed (with prompt and result code zero) 
                    //      we jam the before into the output.

                    // trim off the characters from the last prompt.
                    status.Output = Before.TrimEnd('\r', '\n');
                    status.Status = GetStatus();

                    break;
    			}
                else if (match == targetPromptEx)
                {
                    break;
                }
                else if (index >= expectRegex.Count - INCORRECT.Length)
                {
                    status.Status = 1;

                    // trim off the characters from the last prompt.
                    status.Output = Before.TrimEnd('\r', '\n');

                    break;
                }
                else
                {
                    Garratia.Log.Verbose("Send response for matched pattern.");
                    SendLine(expects[match], false, false);
                    // Each pattern is answered once, then removed so that repeated prompts are not
                    // answered in a loop.
                    expects.Remove(match);
                }
            }

            return status;
        }
    }
}

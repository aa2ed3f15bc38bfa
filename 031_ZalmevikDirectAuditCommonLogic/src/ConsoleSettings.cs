/*
 * Exposes console preferences as static properties backed by the registry through the Cfw reader
 * and writer. Each getter passes the reader the console key, a value name, a matching _GP name and
 * a default constant. Each setter writes only the value name under that key in the user scope.
 * QueryResultThreadSwitchInterval is the exception: it has no setter and reads from the machine
 * scope under the common audit key. Nothing is cached here, so every access goes back to the
 * registry.
 */
using Cfw = Zalmevik.Garratia;
using System;

namespace Zalmevik.DirectAudit.Common.Logic
{
	/// <summary>
	/// Console settings.
	/// </summary>
    public static class ConsoleSettings
    {
		/// <summary>
		/// Get/set max display count.
		/// </summary>
        public static int MaxDisplayCount
        {
            get
            {
				// The value is read on every access, so a value written through the setter is seen
				// on the next get.
				return Cfw.RegistryReader.GetUserInt(
					RegistrySchema.Console.CONSOLE_KEY, 
					RegistrySchema.Console.MAXCOUNT_NAME, 
					RegistrySchema.Console.MAXCOUNT_GP, 
					RegistrySchema.Console.MAXCOUNT_DEFAULT);
            }
            set
            {
				// Only the plain value name is written; no setter here writes the _GP name that
				// the reader is given.
				Cfw.RegistryWriter.WriteUserInt(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.MAXCOUNT_NAME,
					value);
            }
        }

		/// <summary>
		/// Get/set console logging level.
		/// </summary>
		public static Cfw.LoggingLevel LoggingLevel
		{
			get
			{
				// The enum default is cast to int because the value is stored as an integer.
				int v = Cfw.RegistryReader.GetUserInt(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.LOG_LEVEL,
					RegistrySchema.Console.LOG_LEVEL_GP,
					(int)RegistrySchema.Console.LOG_LEVEL_DEFAULT);
				// The cast does not check the range, so a stored integer with no matching
				// LoggingLevel member still comes back as that number typed as the enum.
				return (Cfw.LoggingLevel)(v);
			}
			set
			{
				// The level is stored as the enum's integer value, the form the getter casts back.
				Cfw.RegistryWriter.WriteUserInt(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.LOG_LEVEL,
					(int)value);
			}
		}

		/// <summary>
		/// Get/set console logging directory.
		/// </summary>
		public static string LogDirectory
		{
			get
			{
				// String settings use GetUserString with the same key, name, _GP name and default
				// pattern as the integer settings.
				return Cfw.RegistryReader.GetUserString(
					RegistrySchema.Console.CONSOLE_KEY, 
					RegistrySchema.Console.LOG_DIRECTORY,
					RegistrySchema.Console.LOG_DIRECTORY_GP,
					RegistrySchema.Console.LOG_DIRECTORY_DEFAULT);
			}
			set
			{
				Cfw.RegistryWriter.WriteUserString(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.LOG_DIRECTORY,
					value);
			}
		}
		
		/// <summary>
		/// Get/set console domain controller name, or FQDN.
		/// </summary>
		public static string DomainController
		{
			get
			{
				return Cfw.RegistryReader.GetUserString(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.DOMAIN_CONTROLLER,
					RegistrySchema.Console.DOMAIN_CONTROLLER_GP,
					RegistrySchema.Console.DOMAIN_CONTROLLER_DEFAULT);
			}
			set
			{
				Cfw.RegistryWriter.WriteUserString(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.DOMAIN_CONTROLLER,
					value);
			}
		}

		/// <summary>
		/// Get/set database name.
		/// </summary>
		public static string DatabaseName
		{
			get
			{
				// This stored database name is separate from the /database command-line value that
				// ConsoleProcess.GetConnection parses.
				return Cfw.RegistryReader.GetUserString(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.DATABASE_NAME,
					RegistrySchema.Console.DATABASE_NAME_GP,
					RegistrySchema.Console.DATABASE_NAME_DEFAULT);
			}
			set
			{
				Cfw.RegistryWriter.WriteUserString(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.DATABASE_NAME,
					value);
			}
		}

		/// <summary>
		/// Get/set server name.
		/// </summary>
		public static string ServerName
		{
			get
			{
				// This stored server name is likewise separate from the /server command-line
				// value.
				return Cfw.RegistryReader.GetUserString(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.SERVER_NAME,
					RegistrySchema.Console.SERVER_NAME_GP,
					RegistrySchema.Console.SERVER_NAME_DEFAULT);
			}
			set
			{
				Cfw.RegistryWriter.WriteUserString(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.SERVER_NAME,
					value);
			}
		}

		/// <summary>
		/// Get/set update interval.
		/// </summary>
		public static int UpdateInterval
		{
			get
			{
				return Cfw.RegistryReader.GetUserInt(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.UPDATE_INTERVAL,
					RegistrySchema.Console.UPDATE_INTERVAL_GP,
					RegistrySchema.Console.UPDATE_INTERVAL_DEFAULT);
			}
			set
			{
				// The setter does no range check, so zero or negative intervals are stored as
				// given.
				Cfw.RegistryWriter.WriteUserInt(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.UPDATE_INTERVAL,
					value);
			}
		}
		
		/// <summary>
		/// Get/set frame buffer size.
		/// </summary>
		public static int FrameBufferSize
		{
			get
			{
				// Like the other integer setters, this one stores whatever integer it is given.
				return Cfw.RegistryReader.GetUserInt(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.FRAME_BUFFER_SIZE,
					RegistrySchema.Console.FRAME_BUFFER_SIZE_GP,
					RegistrySchema.Console.FRAME_BUFFER_SIZE_DEFAULT);
			}
			set
			{
				Cfw.RegistryWriter.WriteUserInt(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.FRAME_BUFFER_SIZE,
					value);
			}
		}

		/// <summary>
		/// Get/set frame buffer size for Windows sessions.
		/// </summary>
		public static int FrameBufferSizeWin
		{
			get
			{
				// The getter passes FRAME_BUFFER_SIZE_GP, the same _GP name as FrameBufferSize,
				// but its own value name and default, so the two sizes are stored under different
				// names.
				return Cfw.RegistryReader.GetUserInt(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.FRAME_BUFFER_SIZE_WIN,
					RegistrySchema.Console.FRAME_BUFFER_SIZE_GP,
					RegistrySchema.Console.FRAME_BUFFER_SIZE_WIN_DEFAULT);
			}
			set
			{
				Cfw.RegistryWriter.WriteUserInt(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.FRAME_BUFFER_SIZE_WIN,
					value);
			}
		}
		
		/// <summary>
		/// Get/set whether mark exceptions as handled.
		/// </summary>
		public static bool MarkExceptionsHandled
		{
			get
			{
				// Boolean settings use GetUserBool and WriteUserBool with the same key, name, _GP
				// name and default pattern.
				return Cfw.RegistryReader.GetUserBool(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.MARK_EXCEPTIONS_HANDLED,
					RegistrySchema.Console.MARK_EXCEPTIONS_HANDLED_GP,
					RegistrySchema.Console.MARK_EXCEPTIONS_HANDLED_DEFAULT);
			}
			set
			{
				Cfw.RegistryWriter.WriteUserBool(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.MARK_EXCEPTIONS_HANDLED,
					value);
			}
		}
		
		/// <summary>
		/// Get/set default FindSessions installation root
		/// </summary>
		public static string FindSessionsInstallation
		{
			get
			{
				// The value name is the general INSTALLATION_NAME, while the default is the
				// FindSessions-specific constant.
				return Cfw.RegistryReader.GetUserString(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.INSTALLATION_NAME,
					RegistrySchema.Console.INSTALLATION_NAME_GP,
					RegistrySchema.Console.FINDSESSIONS_INSTALLATION_NAME_DEFAULT);
			}
			set
			{
				Cfw.RegistryWriter.WriteUserString(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.INSTALLATION_NAME,
					value);
			}
		}

		/// <summary>
		/// Get/set VNCViewer full path.
		/// </summary>
		public static string VNCViewerFullPath
		{
			get
			{
				// The path is stored as a plain string, and no check that the file exists is made
				// here.
				return Cfw.RegistryReader.GetUserString(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.VNCVIEWER_PATH,
					RegistrySchema.Console.VNCVIEWER_PATH_GP,
					RegistrySchema.Console.VNCVIEWER_PATH_DEFAULT);
			}
			set
			{
				Cfw.RegistryWriter.WriteUserString(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.VNCVIEWER_PATH,
					value);
			}
		}

		/// <summary>
		/// Get query result thread switch interval.
		/// </summary>
		public static int QueryResultThreadSwitchInterval
		{
			get
			{
				// The value is read from the machine scope under RegistrySchema.Common.AUDIT_KEY
				// rather than the console key; with no setter, this class offers no way to change
				// it.
				return Cfw.RegistryReader.GetMachineInt(
					RegistrySchema.Common.AUDIT_KEY,
					RegistrySchema.Console.QUERY_RESULT_THREAD_SWITCH_INTERVAL,
					RegistrySchema.Console.QUERY_RESULT_THREAD_SWITCH_INTERVAL_GP,
					RegistrySchema.Console.QUERY_RESULT_THREAD_SWITCH_INTERVAL_DEFAULT);
			}
		}

		/// <summary>
		/// Get/set whether the query results show the total logon time.
		/// </summary>
		public static bool DisplayTotalLogonTime
		{
			get
			{
				// Per-user flag read with the same pattern as MarkExceptionsHandled.
				return Cfw.RegistryReader.GetUserBool(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.DISPLAY_TOTAL_LOGON_TIME,
					RegistrySchema.Console.DISPLAY_TOTAL_LOGON_TIME_GP,
					RegistrySchema.Console.DISPLAY_TOTAL_LOGON_TIME_DEFAULT);
			}
			set
			{
				Cfw.RegistryWriter.WriteUserBool(
					RegistrySchema.Console.CONSOLE_KEY,
					RegistrySchema.Console.DISPLAY_TOTAL_LOGON_TIME,
					value);
			}
		}
	}
}

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Permissions;
using System.Text;
using Zalmevik.DirectAudit.Common.Logic.Properties;

namespace Zalmevik.DirectAudit.Common.Logic
{
	/// <summary>
	/// Starts the management console and reads its connection from the command line.
	/// </summary>
	public sealed class ConsoleProcess
	{
		private ConsoleProcess()
		{
		}

		#region Argument define

		private const string DEFAULT_FOLDER = @"Zalmevik\DirectAudit";
		private const string CONSOLE_FILE = "Zalmevik DirectManage Audit Manager.msc";
		private const string ARGUMENT_SERVER = "server";
		private const string ARGUMENT_DATABASE = "database";

		#endregion

		//
		// parameters: /server:server  /database:database
		//
		/// <summary>
		/// Get the server and database from the command line.
		/// </summary>
		/// <param name="server">Server</param>
		/// <param name="database">Database</param>
		[SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
		public static void GetConnection(out string server, out string database)
		{
			// Both outputs stay empty when the matching switch is absent, so callers must treat an
			// empty string as "not given".
			server = String.Empty;
			database = String.Empty;

			// The first argument is the executable path; it is scanned too but never starts with
			// '/', so it is skipped.
			foreach (string arg in Environment.GetCommandLineArgs())
			{
				string str = arg.Trim();
				if (str.StartsWith(@"/", StringComparison.OrdinalIgnoreCase))
				{
					// Splitting on every ':' means a value that itself holds a colon gives more
					// than two parts and the argument is ignored; a repeated switch keeps the last
					// value.
					string[] ss = str.Substring(1).Split(new char[] { ':' });
					if (ss.Length == 2)
					{
						if (ss[0].Equals(ARGUMENT_SERVER, StringComparison.OrdinalIgnoreCase))
						{
							server = ss[1];
						}
						else if (ss[0].Equals(ARGUMENT_DATABASE, StringComparison.OrdinalIgnoreCase))
						{
							database = ss[1];
						}
					}
				}
			}
			Zalmevik.Garratia.Log.Verbose("Get server and database from command line: {0} {1}", server, database);
		}

		/// <summary>
		/// Write the console file to the application data folder when missing and compose the arguments.
		/// </summary>
		/// <param name="server">Server name</param>
		/// <param name="database">Database name</param>
		/// <returns>Composed arguments</returns>
		private static string ComposeArguments(string server, string database)
		{
			// The console file lives under the roaming application data folder of the current
			// user, so each user gets a private copy.
			var console = new FileInfo(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DEFAULT_FOLDER), CONSOLE_FILE));

			// Write file
			if (!console.Exists)
			{
				if (!console.Directory.Exists)
				{
					console.Directory.Create();
				}
				using (var fs = console.Create())
				{
					foreach (byte b in Resources.FILE_CONSOLE)
					{
						fs.WriteByte(b);
					}
				}
				// A fresh FileInfo is needed because the cached one was read before the file
				// existed and would report stale attributes.
				console = new FileInfo(console.FullName);
				// The file is only written when missing, so a file a user already has is never
				// replaced by a newer resource.
				console.Attributes |= FileAttributes.ReadOnly;
			}

			// Arguments
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("\"{0}\"", console.FullName);
			// Values are quoted so names with spaces survive; GetConnection reads them back after
			// the shell strips the quotes.
			sb.AppendFormat(" /{0}:\"{1}\"", ARGUMENT_SERVER, server);
			sb.AppendFormat(" /{0}:\"{1}\"", ARGUMENT_DATABASE, database);
			Zalmevik.Garratia.Log.Verbose("Composed arguments: {0}", sb.ToString());
			return sb.ToString();
		}

		/// <summary>
		/// UnmanagedCode: this thread makes an unmanaged call
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public static void Connect(string server, string database)
		{
			try
			{
				// The new instance runs the same executable as this process, with the console file
				// as its first argument.
				string file = Process.GetCurrentProcess().MainModule.FileName;
				string arguments = ConsoleProcess.ComposeArguments(server, database);
				Zalmevik.Garratia.Log.Verbose("Start process: {0} {1}", file, arguments);
				Process.Start(file, arguments);
			}
			catch (Win32Exception ex)
			{
				// Only start failures reported by Windows are wrapped; file write errors from
				// ComposeArguments pass through unchanged.
				throw new DirectAuditException(ex.Message);
			}
		}
	}
}

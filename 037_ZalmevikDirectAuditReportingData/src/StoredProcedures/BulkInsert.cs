/*
 * Bulk loads rows into a table named by the caller. The serialized rows become delimited text
 * lines in a temporary data file, and the caller's bcp format text is written to a second
 * temporary file. Both files are granted read access for the account named in reportingEngine, and
 * a BULK INSERT using that format file runs through the SQL CLR pipe. The field separator is taken
 * from the format text, and both files are deleted after the insert.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
	public class BulkInsert : ReportingStoredProcedure<BulkInsert, BulkInsert.Input, BulkInsert.Output, BulkInsert.Variables>
	{
	    public struct Output { }
		public struct Input
		{
			[InputMapping(0)]
			public string Table;
			[InputMapping(1)]
			public string Format;
			[InputMapping(2)]
			public byte[] Data;
			[InputMapping(3)]
			public string ReportingEngine;

			public Input(string table, string format, byte[] data, string reportingEngine)
			{
				Table = table;
				Format = format;
				Data = data;
				ReportingEngine = reportingEngine;
			}
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			Table,
			[Variable(Direction.Input)]
			Format,
			[Variable(Direction.Input)]
			Data,
			[Variable(Direction.Input)]
			ReportingEngine,
		}

		/// <summary>
		/// Expects the buffer to hold a BinaryFormatter graph whose root is a sequence of rows,
		/// each a sequence of column values; any other root type fails at the cast.
		/// </summary>
		private static IEnumerable<IEnumerable<object>> Deserialize(byte[] buffer)
		{
			BinaryFormatter serializer = new BinaryFormatter();

			using (MemoryStream ms = new MemoryStream(buffer))
			{
				return (IEnumerable<IEnumerable<object>>)serializer.Deserialize(ms);
			}
		}

		/// <summary>
		/// Each item is appended followed by the separator, and a null item adds only its
		/// separator. When more than three characters were built, the last three are dropped: with
		/// separator "~|~" and items 1 and 2, "1~|~2~|~" becomes "1~|~2". A null row yields null.
		/// </summary>
		private static string PrepareObjectForBulkInsert(IEnumerable<object> node, string separator)
		{
			if (node != null)
			{
				StringBuilder sb = new StringBuilder();

				foreach (var item in node)
				{
					sb.Append(item);
					sb.Append(separator);
				}

				return sb.Length > 3
					? sb.ToString(0, sb.Length - 3)
					: sb.ToString();
			}
			else
				return null;
		}

		/// <summary>
		/// Scans the format text line by line and uses the first line with at least five
		/// space-separated tokens, whose fifth token is the terminator field of a non-XML bcp
		/// format row. For 1 SQLCHAR 0 100 "," 1 Name, the token "," loses its first and last
		/// characters and gives a comma. Null or empty format, or no such line, throws
		/// ArgumentException.
		/// </summary>
		private static string DetectSeparator(string format)
		{
			if (!string.IsNullOrEmpty(format))
			{
				foreach (string line in format.Split('\n'))
				{
					string[] items = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (items.Length >= 5)
					{
						string result = items[4];
						return result.Substring(1, result.Length - 2);
					}
				}
			}

			throw new ArgumentException("format");
		}

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
		public static void StoredProcedure(string clientVersion, string table, string format, byte[] data, string reportingEngine)
		{
			CheckVersion(clientVersion);

			// Deserializing buffer into collection of rows (where row is a collection of columns).
			IEnumerable<IEnumerable<object>> rows = Deserialize(data);

			// Full path to temporary file storing table data.
			string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.GetRandomFileName());

			// Full path to temporary file storing table format.
			string formatFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.GetRandomFileName());

			// The separator is detected before any file is written, so a bad format throws before
			// temporary files exist.
			string separator = DetectSeparator(format);

			// Storing table format into temporary file.
			File.WriteAllText(formatFile, format);

			// false overwrites any existing file; each row goes on its own line, and a null row
			// becomes an empty line.
			using (StreamWriter stream = new StreamWriter(fileName, false))
			{
				foreach (IEnumerable<object> row in rows)
					stream.WriteLine(PrepareObjectForBulkInsert(row, separator));
			}

			// Changing security for temporary file. 
			var security = File.GetAccessControl(fileName);
			// Read access on the data file is granted to the account named by reportingEngine; the
			// same grant is repeated for the format file below.
			security.AddAccessRule(new FileSystemAccessRule(reportingEngine, FileSystemRights.Read, AccessControlType.Allow));
			File.SetAccessControl(fileName, security);

			// Changing security for temporary file. 
			security = File.GetAccessControl(formatFile);
			security.AddAccessRule(new FileSystemAccessRule(reportingEngine, FileSystemRights.Read, AccessControlType.Allow));
			File.SetAccessControl(formatFile, security);

			// CHECK_CONSTRAINTS makes the load enforce the table's check constraints, which BULK
			// INSERT skips by default; both paths are wrapped in single quotes as string literals.
			string commandText = Build("BULK", "INSERT", table, "FROM", "'" + fileName + "'", "WITH(CHECK_CONSTRAINTS, FORMATFILE =", "'" + formatFile + "'", ")");

			using (SqlCommand command = CreateCommand(commandText))
				SqlContext.Pipe.ExecuteAndSend(command);

			// Cleaning temporary files.
			File.Delete(fileName);
			// Both temporary files are removed once the insert has run.
			File.Delete(formatFile);
		}
	}
}

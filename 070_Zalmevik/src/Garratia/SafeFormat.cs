using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Zalmevik.Garratia
{
	/// <summary>
	/// This method provides string formatting that is resilient to formatting
	/// argument exceptions.
	/// </summary>
	/// <remarks>
	/// This is a "safe" replacer for string.Format itself.  String.Format
	/// itself has one of two behaviors for arguments: 1) if the format string
	/// specifies an argument by index that is greater than the number of arguments
	/// passed to the function, the function will throw an exception, 2) if
	/// arguments are passed that the format string does not use, they are
	/// silently ignored.
	/// 
	/// This function uses String.Format to do the formatting, appends any unused
	/// arguments at the end, and if formatting fails outputs the format string and
	/// the arguments, so that the log shows reasonable information rather than an
	/// exception from string.Format.
	/// </remarks>
	public class SafeFormat
	{
		/// <summary>
		/// Regular expression used to find the maximum argument used in the 
		/// string to be formatted.
		/// </summary>
		/// <remarks>
		/// The meat of this is the "\{(\d+)" expression - match any character "{"
		/// and capture all of the following digits.  All instances of "{{" are
		/// removed before matching so that format identifiers like {{1}} do not
		/// get matched.
		/// </remarks>
		static Regex m_regex = new Regex("\\{(\\d+)");

		private SafeFormat()
		{ }

		/// <summary>
		/// Do performance-and-exception-safe formatting of a string.
		/// </summary>
		/// <param name="format">The input format string</param>
		/// <param name="args">The arguments to format</param>
		/// <returns>The input string with arguments formatted</returns>
		public static string Format(string format, params object[] args)
		{
			// With no arguments the format is returned unparsed, so escaped braces like "{{" stay
			// doubled in the output.
			if (args == null || args.Length == 0)
			{
				return format;
			}

			StringBuilder builder = new StringBuilder();

			try
			{
				//Try to do the formatting.  This is optimized for the very common case
				//that throws no exceptions, so it is in a try/catch and the fallback
				//handling is in the exception handling code where the speed impact of 
				//adding logic there doesn't really matter.
				builder.AppendFormat(format, args);

				//Try to guard against that builder.AppendFormat just ignores missing
				//arguments - like it builds the same string if you pass an empty string
				//for the format specifier as it would if you pass "{0}".  (Contrast with
				//other COM formatting tools that throw an exception when you don't pass
				//the perfect number of arguments.)
				//
				//Do a pass to determine the maximum index specified, then check the 
				//index of the last passed argument to see whether args were not used.

				//Initialize to -1 so that it will detect "{" with no matching number
				//specifier.
				int maxFormatArgumentsUsed = -1;

				//Remove all '{' + '{' combos, so that they don't count as 
				//format identifiers
				StringBuilder formatBuilder = new StringBuilder(format);
				// Dropping "{{" first stops escaped literals from counting as placeholders; for
				// example "{{0}} {1}" leaves " {1}", giving a maximum index of 1.
				formatBuilder.Replace("{{", "");

				//Do a pass over the identifiers to get the highest-used index value.
				foreach (Match match in m_regex.Matches(formatBuilder.ToString()))
				{
					int argumentsUsed;
					if (Int32.TryParse(match.Groups[1].Value, out argumentsUsed))
					{
						// A placeholder with a format or alignment, such as {2,5:N}, still yields
						// index 2 because only the leading digits are captured.
						maxFormatArgumentsUsed = Math.Max(maxFormatArgumentsUsed, argumentsUsed);
					}
				}

				//If more arguments were passed than the format string uses,
				//append the unused arguments to the end of the formatted string.
				if (args.Length > maxFormatArgumentsUsed + 1)
				{
					builder.Append(", Extra information: ");
					for (int i = maxFormatArgumentsUsed + 1; i < args.Length; i++)
					{
						if (i > maxFormatArgumentsUsed + 1)
						{
							builder.Append(", ");
						}

						builder.AppendFormat("{0}", args[i]);

					}

				}

			}
			catch (Exception e)
			{
				// Termination-class exceptions are passed on through this call, so only ordinary
				// formatting failures reach the fallback below.
				ZalmevikException.RethrowTerminationException(e);

				//Wipe out the builder in case it had started appending...
				builder = new StringBuilder();

				//For whatever reason, String.Format threw an exception using the format
				//string and passed arguments - fall back to outputting the format string
				//and passed arguments, each in quotes (to delineate white space).
				//
				//This fallback handling still calls the ToString() function on each of
				//the passed format arguments; the call is wrapped in a try/catch and
				//the exception from the ToString() call is printed if one was thrown.
				builder.AppendFormat("Formatting exception.  Format: '{0}', Args: ",
					format);

				for (int i = 0; i < args.Length; i++)
				{
					try
					{
						if (i > 0)
						{
							builder.Append(", ");
						}

						// A null argument makes ToString throw here, which the handler records as
						// a ToString() exception instead of stopping the loop.
						builder.AppendFormat(@"'{0}'", args[i].ToString());
					}
					catch (Exception e2)
					{
						try
						{
							builder.AppendFormat("<ToString() Exception: {0}>", e2);
						}
						catch (Exception)
						{
							// A plain string with no placeholders, so this last fallback cannot
							// fail on formatting.
							builder.AppendFormat("<unable to log ToString() exception>");
						}
					}
				}
			}

			return builder.ToString();
		}
	}
}

using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zalmevik.Garratia.Windows
{
	/// <summary>
	/// Holds the events that allow a Control to place restrictions on the type of text
	/// that can be positioned in it.  This is an alternative to using the MaskedTextBox because
	/// it addresses some data validation conditions that the MaskedTextBox cannot.  This includes
	/// events for unix names and ids.
	/// 
	/// This does not address the issue of ways to get text into a Control without using 
	/// keyboard input.  If non-conforming text is set to a control through clipboard input
	/// the validity of the text will not be checked.
	/// </summary>
	public sealed class ValidationEvents
	{
		/// <summary>
		/// Only backslash and space are blocked here; all other characters, including control keys,
		/// pass through.
		/// </summary>
		public static void UnixPathKeyPressHandler(object sender, KeyPressEventArgs args)
		{
			// Do not allow spaces or backslashes put in a unix-name.  This is a little more
			// restrictive than Zalmevik requires however it is also consistent with an older
			// Zalmevik standard.  To remain consistent with Zalmevik older standard we do
			// not allow spaces.
			args.Handled = ((args.KeyChar == '\\') || (args.KeyChar == ' '));
		} // UnixPathKeyPressHandler

		/// <summary>
		/// Sets Handled to block a key press that would push the text past 64 characters or that
		/// adds a character other than a letter, digit, underscore, dash or period.
		/// </summary>
		public static void UnixNameKeyPressHandler(object sender, KeyPressEventArgs args)
		{
			// Unix names should be 64 characters or less.  
			// Zalmevik documents indicate that several operating systems may not
			// accept a unix name of that length.  
			// Names are case sensitive but currently we do not enforce case.
			const Int32 maxLength_ = 64;
			// A sender that is not a Control skips the length check, and only the character rule
			// applies.
			Control thisControl = sender as Control;
			
			// Test that we are not adding more than 64 characters
			bool isTooLong = (thisControl == null) ? false : (thisControl.Text.Length >= maxLength_);

			// Test if this is an acceptable character for a unix name
			bool isAcceptable = 
				(char.IsLetter(args.KeyChar)) ||
				(char.IsDigit(args.KeyChar)) ||
				(args.KeyChar == '_') ||
				(args.KeyChar == '-') ||
				(args.KeyChar == '.');

			// Process non-control chars
			if (!char.IsControl(args.KeyChar))
			{
				// Block any characters that are not going to fit or are not acceptable.
				if (isTooLong || !isAcceptable)
				{
					// Control characters such as backspace are never blocked, so the user can
					// still edit a full field.
					args.Handled = true;
				} 
			} // if
		} // UnixNameKeyPressHandler

		/// <summary>
		/// Returns true for null or empty text without asking. Otherwise the user is warned only
		/// when at least one portability note applies, and false is returned only when the user
		/// answers No.
		/// </summary>
		public static bool ConfirmValidUnixName(string text)
		{
			const Int32 suggestMaxLength_ = 8;
			bool isOkay = true;
			
			if ((text != null) && (text != string.Empty))
			{
				// First build a comment about people who are concerned about cross platform issues.
				string comment = null;
				// The loop stops at the first uppercase character because one is enough to add the
				// warning.
				bool hasUpperCase = false;
				
				// Some operating systems do not like user names that do not start with an alpha character
				if (!char.IsLetter(text[0]))
				{
					comment += "    - Some Unix systems may require the first character of a user or group name to be alphabetic.\n";
				}
				
				// Some operating systems have a problem if they are longer than eight.
				if (text.Length > suggestMaxLength_)
				{
					comment += "    - Some Unix systems may not accept user or group names longer than " + suggestMaxLength_.ToString() + " characters.\n";
				}

				// Warn the user that user names are cAsE sEnSiTiVe and they might make assumptions that they are not.
				for(Int32 i = 0; (!hasUpperCase) && (i < text.Length); i++)
				{
					if (char.IsUpper(text[i]))
					{
						hasUpperCase = true;
					}
				} // for
				if (hasUpperCase)
				{
					comment += "    - Unix user and group names are case sensitive and by convention are usually only lower case characters.\n";
				}

				// comment stays null only when no note was added, so no dialog is shown for a
				// fully portable name.
				if ((comment != null) && (DialogResult.No == 
					MessageBox.ShowWarningQuestion("This Unix name '" + text + "' may not be compatible with some operating systems:\n" + comment + "\nDo you want to continue?")))
				{
					isOkay = false;
				}
			}

			return isOkay;
		} // ConfirmValidUnixName

		/// <summary>
		/// Allows at most 10 digits, the digit count of the largest 32-bit value. The numeric range
		/// itself is not checked here.
		/// </summary>
		public static void UnixIdKeyPressHandler(object sender, KeyPressEventArgs args)
		{
			// 32 bit uid -> minus already numbers stop at 4294967294

			const Int32 maxLength_ = 10;
			// As in UnixNameKeyPressHandler, the length limit applies only when the sender is a
			// Control.
			Control thisControl = sender as Control;

			// Test that we are not adding more than 10 digits
			bool isTooLong = (thisControl == null) ? false : (thisControl.Text.Length >= maxLength_);

			// UID == numeric
			bool isAcceptable = (char.IsDigit(args.KeyChar));

			// process control chars
			if (!char.IsControl(args.KeyChar))
			{
				// Block any characters that are not going to fit or are not acceptable.
				if ((isTooLong || (!isAcceptable)))
				{
					args.Handled = true;
				}
			} // if
		} // UnixIdKeyPressHandler

		/// <summary>
		/// Blocks every printable non-digit; control keys pass through.
		/// </summary>
		public static void NumberKeyPressHandler(object sender, KeyPressEventArgs args)
		{
			// This is used whenever we need to block anything but numeric digits.
			if ((!char.IsControl(args.KeyChar)) && (!char.IsDigit(args.KeyChar)))
			{
				args.Handled = true;
			}
		} // NumberKeyPressHandler

		/// <summary>
		/// Dash and colon are allowed as separators between numbers; the order and count of
		/// separators are not checked.
		/// </summary>
		public static void NumberListKeyPressHandler(object sender, KeyPressEventArgs args)
		{
			// This is used whenever we need to block anything but numeric digits plus dash (-) and colon (:).
			if ((!char.IsControl(args.KeyChar)) && (!char.IsDigit(args.KeyChar)))
			{
				if (!args.KeyChar.Equals('-') && !args.KeyChar.Equals(':'))
				{
					args.Handled = true;
				} 
			} // if
		} // NumberListKeyPressHandler

		/// <summary>
		/// Block slash, backslash, left and right square brackets, colon, semi-colon, pipe,
		/// equals, comma, plus, asterisk, question mark, less than, greater than and double quote.
		/// All other characters are allowed.
		/// MSOnly KeyPress event handler to validate group sAMAccountName
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="args">event args</param>
		public static void GroupSamAccountNameKeyPressHandler(object sender, KeyPressEventArgs args) 
		{		
			bool isInValidChar = false;
			// Characters not in this list are allowed. Letters and digits never appear in it, so
			// the letter-or-digit test below does not change the result.
			List<char> invalidChars = new List<char>(new char[] { '/', '\\', '[', ']', ':', ';', '|', '=', ',', '+', '*', '?', '<', '>', '"' });
			
			if (invalidChars.Contains(args.KeyChar))
			{
				isInValidChar = true;
			} // if

			if (!char.IsControl(args.KeyChar) && !char.IsLetterOrDigit(args.KeyChar) && isInValidChar)
			{
					args.Handled = true;
			} // if
		} // GroupSamAccountNameKeyPressHandler
	} // ValidationEvents
} // Windows

/*
 * Maps strings read from policy schema definitions onto the enum values used by the policy API and
 * Windows Forms controls. Each static method compares its input against its own string constants
 * in turn and returns the matching enum value. All but GetCharCasing throw ArgumentException when
 * nothing matches, and only GetDotNetLanguage compares case-sensitively. The methods share no
 * state and can be called in any order.
 */
using System;
using Zalmevik.DirectControl.GroupPolicy;
using Zalmevik.DirectControl.GroupPolicy.API;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	// type of each part

	internal class SchemaType
	{
		// this enumeration is used in any type that needs a policy class
		private const string USER = "User";
		private const string MACHINE = "Machine";
		private const string BOTH = "Both";

		/// <summary>
		/// Compares ignoring case under the current culture, so "user", "USER" and "User" all give
		/// PolicyClass.User; a null value compares below every constant and ends in the
		/// ArgumentException.
		/// </summary>
		public static PolicyClass GetPolicyClass(string value)
		{
			if (String.Compare(value, USER, true) == 0)
			{
				return PolicyClass.User;
			}
			else if (String.Compare(value, MACHINE, true) == 0)
			{
				return PolicyClass.Machine;
			}
			else if (String.Compare(value, BOTH, true) == 0)
			{
				return PolicyClass.Both;
			}
			else
				throw new ArgumentException("wrong class type");
		}

		// this enumeration is used in all types that need a registry value type
		private const string REG_SZ = "String";
		private const string REG_DWORD = "DWORD";
		private const string REG_EXPAND_SZ = "ExpandString";


		/// <summary>
		/// The accepted words are not the Win32 names: "dword" in any case maps to
		/// RegistryValueType.DWord, "String" to String, and anything else, null included, throws.
		/// </summary>
		public static RegistryValueType GetRegistryValueType(string value)
		{	
			if (String.Compare(value, REG_SZ, true) == 0)
			{
				return RegistryValueType.String;
			}
			else if (String.Compare(value, REG_DWORD, true) == 0)
			{
				return RegistryValueType.DWord;
			}
			else if (String.Compare(value, REG_EXPAND_SZ, true) == 0)
			{
				return RegistryValueType.ExpandString;
			}
			else
				throw new ArgumentException("wrong registry value type");
		}

		// this enumeration is used in textbox type
		private const string UPPER = "Upper";
		private const string LOWER = "Lower";
		private const string NORMAL = "Normal";

		/// <summary>
		/// Unlike the other lookups this never throws: null, an empty string or an unknown word all
		/// return Normal.
		/// </summary>
		public static CharacterCasing GetCharCasing(string value)
		{
			if (String.Compare(value, UPPER, true) == 0)
			{
				return CharacterCasing.Upper;
			}
			else if (String.Compare(value, LOWER, true) == 0)
			{
				return CharacterCasing.Lower;
			}
			else if (String.Compare(value, NORMAL, true) == 0)
			{
				return CharacterCasing.Normal;
			}
			// default value for backward compatibility
			return CharacterCasing.Normal;
		}

		// this enumeration is used in listbox type
		private const string SINGLE = "Single";
		private const string PREFIX = "Prefix";
		private const string EXPLICIT = "Explicit";

		public static ListBoxType GetListBoxType(string value)
		{
			if (String.Compare(value, SINGLE, true) == 0)
			{
				return ListBoxType.Single;
			}
			else if (String.Compare(value, PREFIX, true) == 0)
			{
				return ListBoxType.Prefix;
			}
			else if (String.Compare(value, EXPLICIT, true) == 0)
			{
				return ListBoxType.Explicit;
			}
			else
				throw new ArgumentException("wrong list box type");
		}

        // this enumeration is used in script type
        private const string CSHARP = "C#";
        private const string VB = "VB";

        /// <summary>
        /// Matches case-sensitively under the current culture, so "C#" and "VB" work but "vb" or
        /// "c#" throw ArgumentException; the script engine relies on this to pick its compiler.
        /// </summary>
        public static DotNetLanguage GetDotNetLanguage(string value)
        {
            if (String.Compare(value, CSHARP, StringComparison.CurrentCulture) == 0)
            {
                return DotNetLanguage.CSharp;
            }
            else if (String.Compare(value, VB, StringComparison.CurrentCulture) == 0)
            {
                return DotNetLanguage.VB;
            }
            else
                throw new ArgumentException("wrong list box type");
        }

		// this enumeration is used in groupbox type
		private const string LEFTTORIGHT = "LeftToRight";
		private const string TOPDOWN = "TopDown";

		/// <summary>
		/// Only LeftToRight and TopDown have a string here; the other FlowDirection values cannot
		/// be produced and any other input throws.
		/// </summary>
		public static FlowDirection GetFlowDirection(string value)
		{
			if (String.Compare(value, LEFTTORIGHT, true) == 0)
			{
				return FlowDirection.LeftToRight;
			}
			else if (String.Compare(value, TOPDOWN, true) == 0)
			{
				return FlowDirection.TopDown;
			}
			else
				throw new ArgumentException("wrong radio group type");
		}
	}// class SchemaType
}

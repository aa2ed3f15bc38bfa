/*
 * Stores a name and value, keeping at most 255 characters of the name, and gives a display form of
 * the value that shortens long values.
 */
namespace Zalmevik.DirectAuthorize.Auth.Center
{
	internal class CustomAttributeDisplayInfo
	{
		internal const int MAX_DISPLAY_VALUE_SIZE = 255;
		internal const int MAX_NAME_SIZE = 255;

		public CustomAttributeDisplayInfo (string name, string val)
		{
			Name = (string.IsNullOrEmpty (name) || name.Length <= MAX_NAME_SIZE)
					? name
					: name.Substring (0, MAX_NAME_SIZE);
			Value = val;
		}

		public string DisplayName {
			get { return Name; }
		}

		public string DisplayValue {
			// Null or empty gives "", and a 300-character value gives its first 252 characters
			// plus "...", 255 in all.
			get { return string.IsNullOrEmpty (Value)
						 ? ""
						 : Value.Length <= MAX_DISPLAY_VALUE_SIZE
							? Value
							: string.Format ("{0}...", Value.Substring (0, MAX_DISPLAY_VALUE_SIZE - 3))
						 ;
			}
		}

		public string Name { get; private set; }
		public string Value { get; private set; }
	}
}

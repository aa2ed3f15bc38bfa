using System.Text;
using System.Windows.Forms;

namespace Zalmevik.Garratia.Windows
{
	/// <summary>
	/// Builds clipboard data in the CF_HTML layout, whose header gives UTF-8 byte offsets to the
	/// HTML body and to the fragment inside it.
	/// </summary>
	public static class ClipboardUtility
	{
		/// <summary>
		/// Puts HTML on the clipboard passing both the HTML and Unicode text to the clipboard 
		/// in a DataObject
		/// </summary>
		/// <param name="text">plain text for html</param>
		/// <param name="htmlFragment">html to put on clipboard</param>
		public static void SetHtml(string text, string htmlFragment)
		{
			// Each placeholder is exactly eight characters, the same width as the "{0:00000000}"
			// numbers that replace it, so the offsets measured below stay correct after the swap.
			// The header is 97 characters long, so StartHTML becomes 00000097.
			StringBuilder sb = new StringBuilder(
					"Version:0.9\r\n" +
					"StartHTML:XXXXXXX1\r\n" +
					"EndHTML:XXXXXXX2\r\n" +
					"StartFragment:XXXXXXX3\r\n" +
					"EndFragment:XXXXXXX4\r\n"
				);

			// needed for measuring
			int headerLength = sb.Length; 
			
			// opening tags
			sb.Append("<html><body><!--StartFragment-->");

			// Start HTML Fragment
			int startFragment =  sb.Length;
			// The fragment starts after the 32-character opening tags, so StartFragment is 97 + 32
			// = 129.
			sb.Append(htmlFragment);

			// end HTML Fragment
			int endFragment = Encoding.UTF8.GetByteCount(sb.ToString());

			// closing tags
			sb.Append("<!--EndFragment--></body></html>");

			// End HTML
			int endHtml = Encoding.UTF8.GetByteCount(sb.ToString());
			
			// put in the measurements into the header
			sb.Replace("XXXXXXX1", string.Format("{0:00000000}", headerLength), 0, headerLength);
			// The replacements are limited to the header range, so placeholder text that happens
			// to appear inside htmlFragment is left as it is.
			sb.Replace("XXXXXXX2", string.Format("{0:00000000}", endHtml), 0, headerLength);
			sb.Replace("XXXXXXX3", string.Format("{0:00000000}", startFragment), 0, headerLength);
			sb.Replace("XXXXXXX4", string.Format("{0:00000000}", endFragment), 0, headerLength);

			// create the html
			string html = sb.ToString();

            // Set the HTML and plain text fields in a DataObject
			DataObject doClipboard = new DataObject();
			// Stored without conversion; the plain text below is stored with conversion allowed,
			// so other text formats can also be produced from it.
			doClipboard.SetData(DataFormats.Html, false, html);
			doClipboard.SetData(DataFormats.Text, true, text);

            // then setup the HTML for clipboard		
            Clipboard.SetDataObject(doClipboard, true);
		} // SetHtml
	} // ClipboardUtility
} // Windows

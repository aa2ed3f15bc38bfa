/*
 * Holder classes that group Win32 and MMC numeric constants, so callers can write names such as
 * PSN.APPLY or MMC_VERB.OPEN instead of raw numbers. Each class only holds const fields and has no
 * behaviour. The values are meant to be passed to or compared with native notification codes,
 * verbs, image types and activation-context flags.
 */
using System.Drawing;




namespace Zalmevik.Garratia.Windows.MMCLib
{
	/// <summary>
	/// SETFOCUS through UPDATE step by 256 each, so each one differs from the next only in its high
	/// byte.
	/// </summary>
	public class EN
	{
		public const uint SETFOCUS  = 256;
		public const uint KILLFOCUS = 512;
		public const uint CHANGE    = 768;
		public const uint UPDATE    = 1024;
		public const uint ERRSPACE  = 1280;
		public const uint MAXTEXT   = 1281;
		public const uint HSCROLL   = 1537;
		public const uint VSCROLL   = 1538;
	}
	/// <summary>
	/// These codes are stored as unsigned values near the top of the 32-bit range, and they count
	/// downward. SETACTIVE equals FIRST, and each code after it is one less, so FIRST is the larger
	/// bound and LAST the smaller.
	/// </summary>
	public class PSN 
	{
		public const uint FIRST       = 0xFFFFFF38;
		public const uint LAST        = 0xFFFFFED5;
		public const uint SETACTIVE   = 0xFFFFFF38;
		public const uint KILLACTIVE  = 0xFFFFFF37;
		public const uint APPLY       = 0xFFFFFF36;
		public const uint RESET       = 0xFFFFFF35;
		public const uint HELP        = 0xFFFFFF33; // not for wizard pages
		public const uint WIZBACK     = 0xFFFFFF32;
		public const uint WIZNEXT     = 0xFFFFFF31;
		public const uint WIZFINISH   = 0xFFFFFF30;
		public const uint QUERYCANCEL = 0xFFFFFF2F;
		public const uint GETOBJECT   = 0xFFFFFF2E;  // available for Windows 98/NT 5 or later only
	}
	/// <summary>
	/// The values do not follow declaration order: BITMAP is 0, ICON is 1 and CURSOR is 2.
	/// </summary>
	public class IMAGE 
	{
		public const int BITMAP = 0;  // Image type bitmap
		public const int CURSOR = 2;  // Image type cursor
		public const int ICON   = 1;  // Image type icon
	}
	public class MMC_VERB 
	{
		public const int NONE       = 0;
		public const int OPEN       = 0x00008000;
		public const int COPY       = 0x00008001;
		public const int PASTE      = 0x00008002;
		public const int DELETE     = 0x00008003;
		public const int PROPERTIES = 0x00008004;
		public const int RENAME     = 0x00008005;
		public const int REFRESH    = 0x00008006;
		public const int PRINT      = 0x00008007;
		public const int CUT        = 0x00008008;
	// MMC1.2 Additions. No toolbar or menu support.
		public const int MAX        = 0x00008009;
	    /// <summary>
	    /// FIRST and LAST bracket the consecutive verbs OPEN through CUT, so a loop from FIRST to
	    /// LAST covers all nine and leaves out MAX, which is one past LAST.
	    /// </summary>
	    public const int FIRST      = OPEN;
	    public const int LAST       = CUT;
	}

	/// <summary>
	/// Each value is a single bit, meant to be combined with bitwise OR; for example
	/// ASSEMBLY_DIRECTORY_VALID | RESOURCE_NAME_VALID gives 12.
	/// </summary>
	public class ACTCTX_FLAG
	{
		public const uint PROCESSOR_ARCHITECTURE_VALID    = 1;
		public const uint LANGID_VALID                    = 2;
		public const uint ASSEMBLY_DIRECTORY_VALID        = 4;
		public const uint RESOURCE_NAME_VALID             = 8;
		public const uint SET_PROCESS_DEFAULT             = 0x10;
		public const uint APPLICATION_NAME_VALID          = 0x20;
		public const uint HMODULE_VALID                   = 0x80;
	}




}

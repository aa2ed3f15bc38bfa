using System;
using System.Runtime.InteropServices;

namespace Zalmevik.DirectAuthorize.Wrapper.Install.Common
{
    /// <summary>
    /// Windows Installer and shell interop, with constant values matching the platform headers.
    /// </summary>
    internal class Native
    {
        #region Constants

        public const int ERROR_SUCCESS = 0;
        public const int ERROR_INSTALL_USEREXIT = 1602;
        public const int ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        /// <summary>
        /// Success codes, including the two reboot variants, are all accepted by uninstall and
        /// repair.
        /// </summary>
        public const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;

        public const int INSTALLLEVEL_DEFAULT = 0;
        public const int INSTALLLEVEL_MINIMUM = 1; // minimum install level to ensure install
        public const int INSTALLLEVEL_MAXIMUM = 0xFFFF; // maximum install level of engine

        public const int INSTALLSTATE_NOTUSED = -7;
        public const int INSTALLSTATE_BADCONFIG = -6;
        public const int INSTALLSTATE_INCOMPLETE = -5;
        public const int INSTALLSTATE_SOURCEABSENT = -4;
        public const int INSTALLSTATE_MOREDATA = -3;
        public const int INSTALLSTATE_INVALIDARG = -2;
        public const int INSTALLSTATE_UNKNOWN = -1;
        public const int INSTALLSTATE_BROKEN = 0;
        public const int INSTALLSTATE_ADVERTISED = 1;
        public const int INSTALLSTATE_ABSENT = 2;
        public const int INSTALLSTATE_LOCAL = 3;
        public const int INSTALLSTATE_SOURCE = 4;
        public const int INSTALLSTATE_DEFAULT = 5;

        public const int REINSTALLMODE_REPAIR = 1;
        public const int REINSTALLMODE_FILEMISSING = 2;
        public const int REINSTALLMODE_FILEOLDERVERSION = 4;
        public const int REINSTALLMODE_FILEEQUALVERSION = 8;
        public const int REINSTALLMODE_FILEEXACT = 0x10;
        public const int REINSTALLMODE_FILEVERIFY = 0x20;
        public const int REINSTALLMODE_FILEREPLACE = 0x40;
        public const int REINSTALLMODE_MACHINEDATA = 0x80;
        public const int REINSTALLMODE_USERDATA = 0x100;
        public const int REINSTALLMODE_SHORTCUT = 0x200;
        public const int REINSTALLMODE_PACKAGE = 0x400;

        public const int INSTALLUILEVEL_NOCHANGE = 0; // UI level is unchanged
        public const int INSTALLUILEVEL_DEFAULT  = 1; // default UI is used
        public const int INSTALLUILEVEL_NONE     = 2; // completely silent installation
        public const int INSTALLUILEVEL_BASIC    = 3; // simple progress and error handling
        public const int INSTALLUILEVEL_REDUCED  = 4; // authored UI, wizard dialogs suppressed
        public const int INSTALLUILEVEL_FULL     = 5; // authored UI with wizards, progress, errors
        public const int INSTALLUILEVEL_ENDDIALOG= 0x80; // display success/failure dialog at end of install
        public const int INSTALLUILEVEL_PROGRESSONLY= 0x40; // display only progress dialog
        public const int INSTALLUILEVEL_HIDECANCEL= 0x20; // do not display the cancel button in basic UI
        public const int INSTALLUILEVEL_SOURCERESONLY = 0x100; // display only cancel button if source resolution

        public const int INSTALLMESSAGE_FATALEXIT       = 0x00000000; // premature termination, possibly fatal OOM
        public const int INSTALLMESSAGE_ERROR           = 0x01000000; // formatted error message
        public const int INSTALLMESSAGE_WARNING         = 0x02000000; // formatted warning message
        public const int INSTALLMESSAGE_USER            = 0x03000000; // user request message
        public const int INSTALLMESSAGE_INFO            = 0x04000000; // informative message for log
        public const int INSTALLMESSAGE_FILESINUSE      = 0x05000000; // list of files in use that need to be replaced
        public const int INSTALLMESSAGE_RESOLVESOURCE   = 0x06000000; // request to determine a valid source location
        public const int INSTALLMESSAGE_OUTOFDISKSPACE  = 0x07000000; // insufficient disk space message
        public const int INSTALLMESSAGE_ACTIONSTART     = 0x08000000; // start of action: action name & description
        public const int INSTALLMESSAGE_ACTIONDATA      = 0x09000000; // formatted data associated with individual action item
        public const int INSTALLMESSAGE_PROGRESS        = 0x0A000000; // progress gauge info: units so far, total
        public const int INSTALLMESSAGE_COMMONDATA      = 0x0B000000; // product info for dialog: language ID, dialog caption
        public const int INSTALLMESSAGE_INITIALIZE      = 0x0C000000; // sent prior to UI initialization, no string data
        public const int INSTALLMESSAGE_TERMINATE       = 0x0D000000; // sent after UI termination, no string data
        public const int INSTALLMESSAGE_SHOWDIALOG      = 0x0E000000; // sent prior to display or authored dialog or wizard
        public const int INSTALLMESSAGE_RMFILESINUSE    = 0x19000000; // List of files not in use that need to be replaced
        public const int INSTALLMESSAGE_INSTALLSTART    = 0x1A000000; // Install Started Message
        public const int INSTALLMESSAGE_INSTALLEND      = 0x1B000000; // Install Ended Message

        /// <summary>
        /// Each log-mode bit is derived from the message type's top byte, e.g.
        /// INSTALLMESSAGE_INSTALLEND 0x1B000000 gives 1 &lt;&lt; 27.
        /// </summary>
        public const int INSTALLLOGMODE_FATALEXIT        = (1 << ((INSTALLMESSAGE_FATALEXIT >> 24) & 0x3f));
        public const int INSTALLLOGMODE_ERROR            = (1 << ((INSTALLMESSAGE_ERROR >> 24) & 0x3F));
        public const int INSTALLLOGMODE_WARNING          = (1 << ((INSTALLMESSAGE_WARNING >> 24) & 0x3F));
        public const int INSTALLLOGMODE_USER             = (1 << ((INSTALLMESSAGE_USER >> 24) & 0x3F));
        public const int INSTALLLOGMODE_INFO             = (1 << ((INSTALLMESSAGE_INFO >> 24) & 0x3F));
        public const int INSTALLLOGMODE_RESOLVESOURCE    = (1 << ((INSTALLMESSAGE_RESOLVESOURCE >> 24) & 0x3F));
        public const int INSTALLLOGMODE_OUTOFDISKSPACE   = (1 << ((INSTALLMESSAGE_OUTOFDISKSPACE  >> 24) & 0x3F));
        public const int INSTALLLOGMODE_ACTIONSTART      = (1 << ((INSTALLMESSAGE_ACTIONSTART >> 24) & 0x3F));
        public const int INSTALLLOGMODE_ACTIONDATA       = (1 << ((INSTALLMESSAGE_ACTIONDATA >> 24) & 0x3F));
        public const int INSTALLLOGMODE_COMMONDATA       = (1 << ((INSTALLMESSAGE_COMMONDATA >> 24) & 0x3F));
        //  String data will be the XML property dump wrapped by <MsiProperties> tags
        public const int INSTALLLOGMODE_PROPERTYDUMP     = (0x00000400);  // Log the property dump
        public const int INSTALLLOGMODE_VERBOSE          = (1 << 12);
        public const int INSTALLLOGMODE_EXTRADEBUG       = (1 << 13);
        public const int INSTALLLOGMODE_LOGONLYONERROR   = (1 << 14);  // Log to cache and only write on error

        /// <summary>
        /// These modes reuse bits already taken by other flags, so the pairs cannot be told apart
        /// in a filter.
        /// </summary>
        public const int INSTALLLOGMODE_PROGRESS         = INSTALLLOGMODE_PROPERTYDUMP;   // mask doubling, left bit for future
        public const int INSTALLLOGMODE_INITIALIZE       = INSTALLLOGMODE_VERBOSE;        // mask doubling, left bit for future
        public const int INSTALLLOGMODE_TERMINATE        = INSTALLLOGMODE_EXTRADEBUG;     // mask doubling, left bit for future
        public const int INSTALLLOGMODE_SHOWDIALOG       = INSTALLLOGMODE_LOGONLYONERROR; // mask doubling, left for future
        public const int INSTALLLOGMODE_FILESINUSE       = (1 << ((INSTALLMESSAGE_FILESINUSE >> 24) & 0x3F));		// The first record in this message contains information on what app and process is causing the files in use conflict
        public const int INSTALLLOGMODE_RMFILESINUSE     = (1 << ((INSTALLMESSAGE_RMFILESINUSE >> 24) & 0x3F));		// The first record in this message contains information on what app and process is causing the files in use conflict
        public const int INSTALLLOGMODE_INSTALLSTART     = (1 << ((INSTALLMESSAGE_INSTALLSTART >> 24) & 0x3F));
        /// <summary>
        /// The only filter used here, so the external UI handler receives only install-end
        /// messages.
        /// </summary>
        public const int INSTALLLOGMODE_INSTALLEND       = (1 << ((INSTALLMESSAGE_INSTALLEND >> 24) & 0x3F));

        #endregion

        #region Methods

        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint MsiConfigureProduct(string product, int installLevel, int state);

        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint MsiReinstallProduct(string product, int reinstallMode);

        /// <summary>
        /// Returns the previous UI level; the window handle is passed by reference and may be
        /// replaced with the previous owner.
        /// </summary>
        [DllImport("msi.dll", SetLastError = true)]
        public static extern Int32 MsiSetInternalUI(Int32 dwUILevel, ref IntPtr phWnd);

        public delegate int InstallUIHandler(IntPtr context, uint messageType, string message);

        //  Returns previous External UI handler
        [DllImport("msi.dll")]
        public static extern InstallUIHandler MsiSetExternalUI(InstallUIHandler handler, int messageFilter, IntPtr context);

        /// <summary>
        /// Returns one LocalAlloc block holding the pointer array and the strings; the caller frees
        /// it.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern IntPtr CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)] String lpCmdLine,
            out int pNumArgs);

        #endregion
    }
}

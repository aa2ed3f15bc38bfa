/*
 * Hosts a WinForms UserControl as a property sheet page, either inside the WinForms PropertySheet
 * (when PropertySheet is set) or as a native Win32 page created through PropSheetPage. In the
 * native case the page handle is built from an in-memory dialog template. Its dialog procedure
 * then reparents this control into the page dialog on WM_INITDIALOG, loads data there, and runs
 * validate-then-apply on PSN_APPLY. In the WinForms case data is loaded from the Load event
 * instead. Subclasses override LoadData, ValidateData and ApplyData, and the Internal wrappers
 * turn their exceptions into error dialogs and a false result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.Util.UI
{
    public class PropertyPage : UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container components = null;

        /// <summary>
        /// Non-null only when a WinForms PropertySheet hosts this page; it decides whether data
        /// loads in the Load event or in WM_INITDIALOG, and whether ActivateApply goes through the
        /// sheet or through a native message.
        /// </summary>
        private PropertySheet m_propSheet;      // By design propertysheet should be confiured before page is actually shown
        private string m_title = String.Empty;
        private Icon m_icon;
        private bool m_pageLoaded;      // page loaded accompanies control created (WM_INITDIALOG/OnLoad), all controls are created and initialized
        /// <summary>
        /// A subclass that sets it false before the page shows must load data itself, since both
        /// load paths then skip InternalLoadData.
        /// </summary>
        private bool m_dataLoaded = true;      // if true, data is loaded in this pape when this page is loaded; else user need to call InternalLoadData()
        private bool m_readOnly;        // read only flag
        /// <summary>
        /// Checked by ContentChanged, so control updates made by LoadData neither raise
        /// PageContentChanged nor enable Apply; both load paths clear it in a finally block.
        /// </summary>
        private bool m_stopUIEvents;    // in the procedure of loading content, UI events need to be stopped UNTIL LOAD IS COMPLETE

        #region Internal structures and enums
        /// <summary>
        /// Offset passed to SetWindowLong to store a dialog procedure's answer to the message being
        /// handled; the notification handlers write their result here and then return true.
        /// </summary>
        const int DWL_MSGRESULT = 0;

        /// <summary>
        /// Managed image of the Win32 PROPSHEETPAGE passed to CreatePropertySheetPage; field order
        /// must match the native layout.
        /// </summary>
        internal struct PROPSHEETPAGE
        {
	        public uint     dwSize;
	        public uint     dwFlags;
	        public IntPtr   hInstance;
	        public IntPtr   pResource;
	        public IntPtr   hIcon;
	        public string   pszTitle;
	        public DialogProc   pfnDlgProc;
	        public IntPtr   lParam;
	        public PropSheetPageProc pfnCallback;
	        public IntPtr   pcRefParent;
	        public string   pszHeaderTitle;
	        public string   pszHeaderSubTitle;
        };
        /// <summary>
        /// Signature of the native dialog procedure; PropPageDialogProc is wrapped in one and
        /// handed to the page as pfnDlgProc.
        /// </summary>
        internal delegate bool DialogProc(IntPtr hwndDlg, uint uMsg, IntPtr wParam, IntPtr lParam);
        internal delegate uint PropSheetPageProc(IntPtr hwnd, uint uMsg, IntPtr lParam);
        /// <summary>
        /// Written to unmanaged memory by GetDialogTemplate and referenced through pResource with
        /// PSP.DLGINDIRECT; only size, style and font are filled in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct DLGTEMPLATE
        {
            public uint style;
            public uint dwExtendedStyle;
            public ushort cdit;
            public short x;
            public short y;
            public short cx;
            public short cy;
            public short wMenuResource;
            public short wWindowClass;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string wTitle;
            public short wFontPointSize;
	        public short wFontWeight;
	        public byte  wFontItalic;
	        public byte  wFontCharset;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string szFontTypeface;
        };
        internal enum DS : int { SETFONT = 0x40, FIXEDSYS = 0x08, };
        /// <summary>
        /// Results a page stores in DWL_MSGRESULT for PSN_APPLY: NOERROR accepts the changes, while
        /// the two invalid values keep the sheet from closing.
        /// </summary>
        internal enum PSNRET : int { NOERROR = 0, INVALID = 1, INVALID_NOCHANGEPAGE = 2, };
        /// <summary>
        /// Flags combined into PROPSHEETPAGE.dwFlags; PropSheetPage always sets DLGINDIRECT, and
        /// sets USEHICON and USETITLE only when an icon or title is present.
        /// </summary>
        internal enum PSP : int
        {
            DEFAULT = 0x0000,
            DLGINDIRECT = 0x0001,
            USEHICON = 0x0002,
            USEICONID = 0x0004,
            USETITLE = 0x0008,
            RTLREADING = 0x0010,
            HASHELP = 0x0020,
            USEREFPARENT = 0x0040,
            USECALLBACK = 0x0080,
            PREMATURE = 0x0400,
            HIDEHEADER = 0x0800,
            USEHEADERTITLE = 0x1000,
            USEHEADERSUBTITLE = 0x2000,
        }
        /// <summary>
        /// Messages sent to the sheet window; ActivateApply uses CHANGED and UNCHANGED to enable or
        /// disable the Apply button.
        /// </summary>
        public enum PSM : int
        {
            SETCURSEL           = (0x0400 + 101),
            REMOVEPAGE          = (0x0400 + 102),
            ADDPAGE             = (0x0400 + 103),
            CHANGED             = (0x0400 + 104),
            UNCHANGED           = (0x0400 + 109),
        }
        /// <summary>
        /// Notification codes read from NMHDR.code in WM_NOTIFY; only KILLACTIVE and APPLY are
        /// acted on.
        /// </summary>
        internal class PSN // : UInt32
        {
            public const UInt32 FIRST            = unchecked(0xffffff38);
            public const UInt32 LAST             = unchecked(0xfffffed5);
            public const UInt32 SETACTIVE        = unchecked(0xffffff38);
            public const UInt32 KILLACTIVE       = unchecked(0xffffff37);
            public const UInt32 APPLY            = unchecked(0xffffff36);
            public const UInt32 RESET            = unchecked(0xffffff35);
            public const UInt32 HELP             = unchecked(0xffffff33);
            public const UInt32 WIZBACK          = unchecked(0xffffff32);
            public const UInt32 WIZNEXT          = unchecked(0xffffff31);
            public const UInt32 WIZFINISH        = unchecked(0xffffff30);
            public const UInt32 QUERYCANCEL      = unchecked(0xffffff2f);
            public const UInt32 GETOBJECT        = unchecked(0xffffff2e);
        }
        /// <summary>
        /// Header found at lParam of every WM_NOTIFY; its code field identifies the notification.
        /// </summary>
        internal struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public uint code;
        }
        #endregion

        /// <summary>
        /// Used by ActivateApply to reach the sheet window from the page dialog handle.
        /// </summary>
        [DllImport("user32.dll")]
        protected static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>
        /// Moves this control's window into the native page dialog during WM_INITDIALOG.
        /// </summary>
        [DllImport("user32.dll")]
        protected static extern int SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        protected static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

        [DllImport("user32.dll")]
        protected static extern int SendMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam);

        [DllImport("comctl32.dll", SetLastError=true)]
        internal static extern IntPtr CreatePropertySheetPage(ref PROPSHEETPAGE psp);

        /// <summary>
        /// Native page dialog handle, set on WM_INITDIALOG and used by ActivateApply in the native
        /// path.
        /// </summary>
        IntPtr m_parent = IntPtr.Zero;
        /// <summary>
        /// Unmanaged dialog template, built once by GetDialogTemplate and returned again on later
        /// calls.
        /// </summary>
        IntPtr m_dlgTemplate = IntPtr.Zero;
        /// <summary>
        /// Cached page handle from CreatePropertySheetPage; PropSheetPage builds a new one only
        /// while this is zero.
        /// </summary>
        IntPtr m_hPsp = IntPtr.Zero;

        protected PropertyPage()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Goes through the Title setter so a null title is stored as empty.
        /// </summary>
        public PropertyPage(string title) : this()
		{
            Title = title;
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected internal PropertySheet PropertySheet
        {
            get {return m_propSheet;}
            set {m_propSheet = value;}
        }
        public string Title
        {
            get {return m_title;}
            // Null is stored as empty, so PropSheetPage can detect a missing title with one
            // comparison.
            set {m_title = (value == null) ? String.Empty : value;}
        }
        public virtual Icon Icon
        {
            get {return m_icon;}
            set {m_icon = value;}
        }

        public bool PageLoaded
        {
            get {return m_pageLoaded;}
        }
        protected bool DataLoaded
        {
            get {return m_dataLoaded;}
            set {m_dataLoaded = value;}
        }
        protected bool ReadOnly
        {
            get {return m_readOnly;}
            set {m_readOnly = value;}
        }
        public delegate void ApplyCallback(PropertyPage page, object[] args);
        /// <summary>
        /// Builds the native page lazily on first read and returns the same handle afterwards;
        /// NormalPropertyPages writes it into the sheet's page array.
        /// </summary>
        public IntPtr PropSheetPage
        {
            get
            {
                if (m_hPsp == IntPtr.Zero)
                {

                    // Paired with the Interop.Release call made when the page window gets
                    // WM_NCDESTROY.
                    Interop.AddRef(this);

                    //The page will have been constructed as a UserControl;
                    //We need to generate a native Win32 PROPSHEETPAGE object
                    //to represent it.

                    if (m_dlgProc == null)
                    {
                        // Held in a field so the delegate is not garbage-collected while native
                        // code still calls through the function pointer made from it.
                        m_dlgProc = new DialogProc(PropPageDialogProc);
                    }

                    // Create the PROPSHEETPAGE
                    PROPSHEETPAGE psp = new PROPSHEETPAGE();
                    psp.dwSize = (uint)Marshal.SizeOf(typeof(PROPSHEETPAGE));
                    // DLGINDIRECT makes pResource an in-memory template rather than a resource ID,
                    // so no module handle is needed.
                    psp.dwFlags = (uint)PSP.DLGINDIRECT;
                    psp.hInstance = IntPtr.Zero;
                    psp.pResource = GetDialogTemplate();
                    if (Icon != null)
                    {
                        psp.hIcon = Icon.Handle;
                        psp.dwFlags |= (uint)PSP.USEHICON;
                    }
                    if (Title != string.Empty)
                    {
                        psp.pszTitle = Title;
                        psp.dwFlags |= (uint)PSP.USETITLE;
                    }
                    psp.pfnDlgProc = m_dlgProc;
                    psp.lParam = IntPtr.Zero;
                    psp.pfnCallback = null;
                    psp.pcRefParent = IntPtr.Zero;
                    psp.pszHeaderTitle = null;
                    psp.pszHeaderSubTitle = null;

                    // create the propsheet
                    m_hPsp = CreatePropertySheetPage(ref psp);
                }
                return m_hPsp;
            }
        }

        /// <summary>
        /// Converts the control's pixel size to dialog units with fixed base units of 6 by 13
        /// pixels: a 300 by 260 control gives cx = 300*4/6 = 200 and cy = 260*8/13 = 160.
        /// </summary>
        private IntPtr GetDialogTemplate()
        {
            if (m_dlgTemplate != IntPtr.Zero)
            {
                return m_dlgTemplate;
            }

            int baseUnitX = 6;
            int baseUnitY = 13;

			DLGTEMPLATE template = new DLGTEMPLATE();
			template.cx = (short)(this.Width * 4 / baseUnitX);
			template.cy = (short)(this.Height * 8 / baseUnitY);
			// SETFONT makes the dialog manager read the point size and typeface fields, which come
			// from this control's Font; the size is truncated, so 8.25 becomes 8.
			template.style = (uint)DS.SETFONT;
			template.wFontPointSize = (short)this.Font.Size;
			template.szFontTypeface = this.Font.Name;

			m_dlgTemplate = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DLGTEMPLATE)));
			Marshal.StructureToPtr(template, m_dlgTemplate, false);

            return m_dlgTemplate;
        }

        #region Dialog procedure and handling proc
        internal enum WM : int
        {
            WINDOWPOSCHANGING   = 0x0046,
            CHILDACTIVATE       = 0x0022,
            WINDOWPOSCHANGED    = 0x0047,
            NOTIFY              = 0x004E,
            SHOWWINDOW          = 0x0018,
            NCPAINT             = 0x0085,
            PAINT               = 0x000F,
            ERASEBKGND          = 0x0014,
            CTLCOLORDLG         = 0x0136,
            INITDIALOG          = 0x0110,
            COMMAND             = 0x0111,
            DESTROY             = 0x0002,
            CREATE              = 0x0001,
            MOVE                = 0x0003,
            SIZE                = 0x0005,
            ACTIVATEAPP         = 0x001C,
            ACTIVATE            = 0x0006,
            NCDESTROY           = 0x0082,
        }
        private DialogProc m_dlgProc;
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyPage));
            this.SuspendLayout();
            // 
            // PropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PropertyPage";
            this.Load += new System.EventHandler(this.PropertyPage_Load);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Runs when WinForms loads the control; PageLoaded becomes true on either hosting path.
        /// </summary>
        private void PropertyPage_Load(object sender, System.EventArgs e)
        {
            m_pageLoaded = true;

            // If the page is shown by PropertySheet, load data now; otherwise data is loaded in WM_INITDIALOG.
            if (m_propSheet != null)
            {
                Trace.Verbose("{0}: On property page loaded, loading data...", this.GetType().FullName);
                try
                {
                    // Blocks ContentChanged while LoadData fills the controls; the finally block
                    // clears the flag even if loading throws.
                    this.m_stopUIEvents = true;
                    if (m_dataLoaded)
                    {
                        InternalLoadData();
                    }
                }
                finally
                {
                    this.m_stopUIEvents = false;
                }
                Trace.Verbose("{0}: On property page loaded, loading data...done", this.GetType().FullName);
            }
            else
            {
                Trace.Verbose("{0}: On property page loaded, data already loaded in WM_INITDIALOG", this.GetType().FullName);
            }
        }
        /// <summary>
        /// Dialog procedure for the native page. Returning true tells the dialog manager the
        /// message was handled. Cases that reach break (other notifications, NCDESTROY, SIZE,
        /// PAINT) return false, so default handling still runs.
        /// </summary>
        private bool PropPageDialogProc(IntPtr hwndDlg, uint msg, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                WM uMsg = (WM)msg;
                Trace.Information("[{0}] PP_MSG: {1} wParam: {2} lParam: {3}",
                                  hwndDlg.ToString(), uMsg.ToString(),
                                  wParam.ToString(), lParam.ToString());

                switch (uMsg)
                {
                    case WM.INITDIALOG:
                        // Keeps the page dialog handle for ActivateApply and reparents this
                        // control into it, so the WinForms UI appears inside the native page.
                        m_parent = hwndDlg;

                        SetParent(this.Handle, m_parent);
                        //WM_INITDIALOG must return TRUE to set the default control focus for the page.
                        //The return value does only if WS_TABSTOP style is set to all controls
                        Trace.Verbose("{0}: WM_INITDIALOG, loading data...", this.GetType().FullName);
                        try
                        {
                            this.m_stopUIEvents = true;
                            if (m_dataLoaded)
                            {
                                InternalLoadData();
                            }
                        }
                        finally
                        {
                            this.m_stopUIEvents = false;
                        }
                        Trace.Verbose("{0}: WM_INITDIALOG, loading data...done", this.GetType().FullName);
                        return true;
                    case WM.NOTIFY:

                        NMHDR nmhdr = new NMHDR();
                        nmhdr = (NMHDR)Marshal.PtrToStructure(lParam, nmhdr.GetType());
                        // Storing 0 lets the page lose activation without checks; validation runs
                        // only on apply, not on page switches.
                        if (nmhdr.code == PSN.KILLACTIVE)
                        {
                            SetWindowLong(hwndDlg, DWL_MSGRESULT, 0);
                            return true;
                        }
                        if (nmhdr.code == PSN.APPLY)
                        {
                            Trace.Verbose("{0}: WM_NOTIFY + PSN_APPLY, validating data...", this.GetType().FullName);

                            // Validation failure returns INVALID_NOCHANGEPAGE and skips ApplyData,
                            // and apply failure returns INVALID; only when both succeed does the
                            // sheet get NOERROR.
                            PSNRET retVal;
                            if (InternalValidateData())
                            {
                                Trace.Verbose("{0}: WM_NOTIFY + PSN_APPLY, validation succeeded", this.GetType().FullName);
                                // successfully validated, apply data
                                if (InternalApplyData())
                                {
                                    Trace.Verbose("{0}: WM_NOTIFY + PSN_APPLY, apply succeeded", this.GetType().FullName);
                                    retVal = PSNRET.NOERROR;
                                }
                                else
                                {
                                    Trace.Verbose("{0}: WM_NOTIFY + PSN_APPLY, apply failed", this.GetType().FullName);
                                    retVal = PSNRET.INVALID;
                                }
                            }
                            else
                            {
                                Trace.Verbose("{0}: WM_NOTIFY + PSN_APPLY, validation failed", this.GetType().FullName);
                                // invalid value specified by user
                                retVal = PSNRET.INVALID_NOCHANGEPAGE;
                            }
                            // The result must travel through DWL_MSGRESULT; the true return value
                            // only marks the notification as handled.
                            SetWindowLong(hwndDlg, DWL_MSGRESULT, (int)retVal);
                            return true;
                        }
                        break;

                    case WM.NCDESTROY:
                        // Balances the Interop.AddRef made when the page handle was created;
                        // NCDESTROY is the last message the page window receives.
                        Interop.Release(this);
                        break;

                    case WM.SIZE:
                        // I have to parse LOWORD and HIWORD of the lParam manually
                        int width = lParam.ToInt32() & 0xffff;
                        // WM_SIZE packs the width in the low word and the height in the high word:
                        // lParam 0x00C80190 gives width 0x190 = 400 and height 0xC8 = 200.
                        int height = (lParam.ToInt32() >> 16) & 0xffff;
                        Trace.Information("Resized: ({0}, {1})", width, height);
                        // Keeps this control the same size as the native page.
                        this.Size = new System.Drawing.Size(width, height);
                        break;
                    case WM.PAINT:
                        // Repaints the hosted control whenever the native page paints.
                        Refresh();
                        break;
                    default:
                        // message not handled
                        return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return false;
        }
        #endregion

        #region Methods to invoke overrided methods
        /// <summary>
        /// Invoke LoadData() method and handle exception throwed out
        /// </summary>
        internal bool InternalLoadData()
        {
            // Runs LoadData under a wait cursor. Any exception goes to the global exception dialog
            // and makes the method return false.
            try
            {
                using (new CursorSwitch(this, Cursors.WaitCursor))
                {
                    return LoadData();
                }
            }
            catch (Exception e)
            {
                try
                {
                    MessageBox.ShowGlobalExceptionDialog(e);
                }
                catch (Exception e2)
                {
                    // Fallback used when the exception dialog itself fails: it shows the inner
                    // exception's message if there is one, and both exceptions are traced.
                    System.Windows.Forms.MessageBox.Show(
                        string.Format(Zalmevik.DirectControl.Util.Properties.Resources.STRING_AS_ERROR_OCCURRED,
                        e.InnerException == null ? e.Message : e.InnerException.Message),
                        Zalmevik.Garratia.Windows.Branding.Resources.DirectControl,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                    Trace.Error("Unable to display error message box for exception\n{0}", e);
                    Trace.UnexpectedError(e2);
                }
                return false;
            }
        }
        /// <summary>
        /// Invoke ValidateData() method and handle exception throwed out
        /// </summary>
        internal bool InternalValidateData()
        {
            try
            {
                // Same error handling as InternalLoadData, but without the wait cursor.
                return ValidateData();
            }
            catch (Exception e)
            {
                try
                {
                    MessageBox.ShowGlobalExceptionDialog(e);
                }
                catch (Exception e2)
                {
                    System.Windows.Forms.MessageBox.Show(
                        string.Format(Zalmevik.DirectControl.Util.Properties.Resources.STRING_AS_ERROR_OCCURRED, 
                        e.InnerException == null ? e.Message : e.InnerException.Message),
                        Zalmevik.Garratia.Windows.Branding.Resources.DirectControl,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                    Trace.Error("Unable to display error message box for exception\n{0}", e);
                    Trace.UnexpectedError(e2);
                }
                return false;
            }
        }
        /// <summary>
        /// Lets code outside the control raise this page's HelpRequested; the override below marks
        /// it handled.
        /// </summary>
        public void RequestHelp(HelpEventArgs hevent)
        {
            OnHelpRequested(hevent);
        }
        /// <summary>
        /// Invoke ApplyData() method and handle exception throwed out
        /// </summary>
        internal bool InternalApplyData()
        {
            // Returns ApplyData's own result. Apply callbacks still run when it returns false,
            // while an exception from ApplyData skips them. Only an exception from ApplyData or a
            // callback forces false.
            bool retVal = true;
            try
            {
                retVal = ApplyData();
                // call the callback function
                InvokeApplyCallbacks();
            }
            catch (Exception e)
            {
                try
                {
                    MessageBox.ShowGlobalExceptionDialog(e);
                }
                catch (Exception e2)
                {
                    System.Windows.Forms.MessageBox.Show(
                        string.Format(Zalmevik.DirectControl.Util.Properties.Resources.STRING_AS_ERROR_OCCURRED,
                        e.InnerException == null ? e.Message : e.InnerException.Message),
                        Zalmevik.Garratia.Windows.Branding.Resources.DirectControl,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                    Trace.Error("Unable to display error message box for exception\n{0}", e);
                    Trace.UnexpectedError(e2);
                }
                retVal = false;
            }
            return retVal;
        }
        #endregion

        #region new methods that can be overrided by child class

        /// <summary>
        /// Hooks called through the Internal wrappers; the defaults succeed, so a page that
        /// overrides none accepts every load, validation and apply.
        /// </summary>
        protected virtual bool LoadData()
        {
            return true;
        }
        protected virtual bool ValidateData()
        {
            return true;
        }
        protected virtual bool ApplyData()
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Enable/disable Apply button via PropertySheet or native method
        /// </summary>
        /// <param name="active"></param>
        protected void ActivateApply(bool active)
        {
            // WinForms-hosted pages go through the sheet. Native pages send PSM_CHANGED or
            // PSM_UNCHANGED to the sheet window, the parent of the page dialog, with the page
            // dialog handle as wParam.
            if (null != m_propSheet)
            {
                m_propSheet.ActivateApplyButton(active);
            }
            else
            {
                SendMessage(GetParent(m_parent), active?(uint)PSM.CHANGED:(uint)PSM.UNCHANGED, (uint)m_parent, 0);
            }
        }
        #region ApplyCallbacks
        /// <summary>
        /// One registered apply callback: the control whose thread runs it, the delegate, and the
        /// arguments passed as its second parameter.
        /// </summary>
        struct CallbackInfo
        {
            public Control ctrl;
            public ApplyCallback cb;
            public object[] args;
            public CallbackInfo(Control ctrlIn, ApplyCallback cbIn, object[] argsIn)
            {
                this.ctrl = ctrlIn;
                this.cb = cbIn;
                this.args = argsIn;
            }
        }
        /// <summary>
        /// The handling to call callbacks does not use event mechanism
        /// </summary>
        List<CallbackInfo> m_callbacks;

        /// <summary>
        /// Adds a callback unless the same control and delegate pair is already registered; args
        /// play no part in that check, so a repeat call with different args keeps the first ones.
        /// </summary>
        public void AddApplyCallback(Control control, ApplyCallback callback, params object[] args)
        {
            if (m_callbacks == null)
            {
                m_callbacks = new List<CallbackInfo>();
            }
            // ensure no duplicate entry
            if (!m_callbacks.Exists(delegate(CallbackInfo info)
                {
                    bool retVal = false;
                    if (info.ctrl.Equals(control) && info.cb.Equals(callback))
                    {
                        retVal = true;
                    }
                    return retVal;
                }))
            {
                m_callbacks.Add(new CallbackInfo(control, callback, args));
            }
        }
        /// <summary>
        /// Removes every entry with this control and delegate pair, and does nothing if no callback
        /// was ever added.
        /// </summary>
        public void RemoveApplyCallback(Control control, ApplyCallback callback)
        {
            if (m_callbacks != null)
            {
                m_callbacks.RemoveAll(delegate(CallbackInfo info)
                {
                    bool retVal = false;
                    if (info.ctrl.Equals(control) && info.cb.Equals(callback))
                    {
                        retVal = true;
                    }
                    return retVal;
                });
            }
        }
        /// <summary>
        /// Invoke the callbacks on apply, this is invoked by handling
        /// Apply event of the page
        /// </summary>
        private void InvokeApplyCallbacks()
        {
            // Runs on PSN_APPLY after ApplyData. Control.Invoke runs each delegate synchronously
            // on the control's thread, passing this page and the stored args. Callbacks run in the
            // order they were added, and an exception stops the rest and makes InternalApplyData
            // return false.
            if (m_callbacks != null && m_callbacks.Count > 0)
            {
                // must be sure of call order (added sequence)
                foreach (CallbackInfo info in m_callbacks)
                {
                    info.ctrl.Invoke(info.cb, new object[] { this, info.args });
                }
            }
        }
        #endregion

        #region Event/Delegates
        /// <summary>
        /// Raised by ContentChanged when the page content changes while no data is loading and the
        /// page is not read-only.
        /// </summary>
        public event EventHandler PageContentChanged;

        /// <summary>
        /// ContentChanged handler that can be called explicitly by using
        /// UI event handler that needs callback 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ContentChanged(object sender, EventArgs e)
        {
            // only call ContentChanged and enable apply button when not loading data and UI events are not stopped
            if (!this.m_stopUIEvents && !m_readOnly)
            {
                // With the EventHandler signature, ContentChanged can be attached straight to
                // control change events; the event is raised before Apply is enabled.
                if (PageContentChanged != null)
                {
                    PageContentChanged(this, EventArgs.Empty);
                }
                // enable apply button
                ActivateApply(true);
            }
        }
        #endregion

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Marking the request handled before the base call stops Control from passing it to
            // the parent control, unless a handler resets Handled.
            hevent.Handled = true;
            base.OnHelpRequested(hevent);
        }
    }
}

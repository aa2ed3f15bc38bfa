using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.Garratia.Windows.PropertyPage
{
    /// <summary>
    /// This class is used to manage a single propetry page, including
    /// create fake Dialogbox from this Win Form, and create the PropPageSheet
    /// </summary>
    public class PropertyPage : UserControl
    {
        /// <summary>
        /// The delegate for PropertyPage's callback
        /// </summary>
        /// <param name="page">the PropertyPage on which the call back is performed</param>
        /// <param name="args">the results from PropertyPage's CallbackResults</param>
        public delegate void ApplyCallback(PropertyPage page, object[] args);

        /// <summary>
        /// The limited set of messages which we deal with directly
        /// </summary>
        internal enum WM : int
        {
            WINDOWPOSCHANGING = 0x46,
            CHILDACTIVATE = 0x22,
            WINDOWPOSCHANGED = 0x47,
            NOTIFY = 0x4E,
            SHOWWINDOW = 0x18,
            NCPAINT = 0x85,
            PAINT = 0x0F,
            ERASEBKGND = 0x14,
            CTLCOLORDLG = 0x136,
            INITDIALOG = 0x0110,
            COMMAND = 0x111,
            DESTROY = 0x2,
            CREATE = 0x01,
            MOVE = 0x03,
            SIZE = 0x05,
            ACTIVATEAPP = 0x1C,
            ACTIVATE = 0x06,
            NCCREATE = 0x81,
            NCDESTROY = 0x82,
        }

        /// <summary>
        /// Possible notifications from the property sheet to its pages
        /// </summary>
        internal class PSN
        {
            /// <summary>
            /// Notification codes are negative in Win32; subtracting from 0U gives the same bit
            /// pattern as an unsigned value, for example 0U - 200U = 0xFFFFFF38, which is what
            /// NMHDR.code holds. Because of the wrap, LAST is numerically below FIRST.
            /// </summary>
            public const uint FIRST = unchecked(0U - 200U);
            public const uint LAST = unchecked(0U - 299U);

            public const uint SETACTIVE = unchecked(0U - 200U);
            public const uint KILLACTIVE = unchecked(0U - 201U);
            public const uint APPLY = unchecked(0U - 202U);
            public const uint RESET = unchecked(0U - 203U);
            public const uint HELP = unchecked(0U - 205U);
            public const uint WIZBACK = unchecked(0U - 206U);
            public const uint WIZNEXT = unchecked(0U - 207U);
            public const uint WIZFINISH = unchecked(0U - 208U);
            public const uint QUERYCANCEL = unchecked(0U - 209U);
            public const uint GETOBJECT = unchecked(0U - 210U);
        }

        /// <summary>
        /// Values CallbackFunction should return when PSN_APPLY has 
        /// been sent when clicking OK
        /// </summary>
        internal enum PSNRET
        {
            /// <summary>
            /// These are written through DWL_MSGRESULT as 0, 1 and 2 in declaration order, so
            /// members must not be reordered. Both INVALID results keep the sheet from closing.
            /// </summary>
            NOERROR,
            INVALID,
            INVALID_NOCHANGEPAGE
        }

        /// <summary>
        /// used by property sheet to move/size this dialog
        /// </summary>
        internal enum DS : int
        {
            /// <summary>
            /// Obsolete. Win32 sets this bit.
            /// </summary>
            SETFONT = 0x40,
            /// <summary>
            /// Use the fixed-pitch system font instead of the proportional system font, even if a font is selected in the template.
            /// </summary>
            FIXEDSYS = 8
        }


        /// <summary>
        /// Flags define which fields are avaiable and valid in the PROPSHEETPAGE structure
        /// we only define the necesary fields 
        /// </summary>
        internal enum PSP : int
        {
            DEFAULT = 0x00000000,
            DLGINDIRECT = 0x00000001,
            USEHICON = 0x00000002,
            USEICONID = 0x00000004,
            USETITLE = 0x00000008,
            RTLREADING = 0x00000010,
            HASHELP = 0x00000020,
            USEREFPARENT = 0x00000040,
            USECALLBACK = 0x00000080,
            PREMATURE = 0x00000400,
            HIDEHEADER = 0x00000800,
            USEHEADERTITLE = 0x00001000,
            USEHEADERSUBTITLE = 0x00002000
        }

        /// <summary>
        /// Messages for PSM_XXXXX
        /// </summary>
        public enum PSM : int
        {
            /// <summary>
            /// Sheet messages are WM_USER (0x400) plus an offset, for example CHANGED = 0x400 + 104
            /// = 0x468. CHANGED and UNCHANGED tell the sheet to enable or disable Apply for the
            /// page whose handle is passed as wParam.
            /// </summary>
            SETCURSEL = (0x400 + 101),
            REMOVEPAGE = (0x400 + 102),
            ADDPAGE = (0x400 + 103),
            CHANGED = (0x400 + 104),
            UNCHANGED = (0x400 + 109),
        }

        /// <summary>
        /// A delegate used as a prototype for the DialogProc() method of the PropertyPage.
        /// </summary>
        public delegate bool DialogProc(IntPtr hwndDlg, uint uMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The delegate prototype for Property Sheet Page Procedure
        /// </summary>
        internal delegate uint PropSheetPageProc(IntPtr hwnd, uint uMsg, IntPtr lParam);

        /// <summary>
        /// This is property page dialog box template header
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal struct DLGTEMPLATE
        {
            /// <summary>
            /// StructureToPtr writes these fields in this sequential order into the template
            /// memory, so the order must be kept. GetDialogTemplate fills only size, style and
            /// font; the rest stay zero or null.
            /// </summary>
            public uint style;
            public uint dwExtendedStyle;
            public UInt16 cdit;
            public Int16 x;
            public Int16 y;
            public Int16 cx;
            public Int16 cy;
            public Int16 wMenuResource;
            public Int16 wWindowClass;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String wTitle;
            public Int16 wFontPointSize;
            public Int16 wFontWeight;
            public byte wFontItalic;
            public byte wFontCharset;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String szFontTypeface;
        }

        /// <summary>
        /// Must match the header at the start of every WM_NOTIFY lParam. idFrom is pointer-sized so
        /// that code lands at the right offset in both 32- and 64-bit processes.
        /// </summary>
        internal struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public uint code;
        }

        /// <summary>
        /// The layout of a program property page.
        /// </summary>
        internal struct PROPSHEETPAGE
        {
            /// <summary>
            /// dwSize is taken from Marshal.SizeOf of this struct, so adding or removing fields
            /// changes the size comctl32 is told about. The delegate fields are marshalled as
            /// function pointers.
            /// </summary>
            public uint dwSize;
            public uint dwFlags;
            public IntPtr hInstance;
            public IntPtr pResource;
            public IntPtr hIcon;
            public string pszTitle;
            public DialogProc pfnDlgProc;
            public IntPtr lParam;
            public PropSheetPageProc pfnCallback;
            public IntPtr pcRefParent;
            public string pszHeaderTitle;
            public string pszHeaderSubTitle;
        }

        /// <summary>
        /// Index into the dialog's window data where a dialog procedure leaves a notification
        /// result; the sheet reads it when the procedure returns true.
        /// </summary>
        protected const int DWL_MSGRESULT = 0;

        /// <summary>
        /// the propertysheet object
        /// the page is created after the propertysheet, so we must hold this information to load data from PropertySheet
        /// </summary>
        private PropertySheet m_propSheet;

        /// <summary>
        /// page title , an alternative solution to the PropertyPage::Text
        /// </summary>
        private string m_title = string.Empty;

        /// <summary>
        /// page icon
        /// </summary>
        private Icon m_icon;

        /// <summary>
        /// the page is loaded
        /// </summary>
        private bool m_pageLoaded;

        /// <summary>
        /// Starts true; nothing in this class changes it, only derived pages through DataLoaded.
        /// </summary>
        private bool m_dataLoaded = true;

        private bool m_readOnly;

        /// <summary>
        /// True while InternalLoadData runs, so changes made by loading code do not reach
        /// ContentChanged and enable Apply.
        /// </summary>
        private bool m_stopUIEvents;

        /// <summary>
        /// The native page dialog received with WM_INITDIALOG. It is zero until then and is the
        /// target of PSM_CHANGED when there is no PropertySheet.
        /// </summary>
        private IntPtr m_parent = System.IntPtr.Zero;

        /// <summary>
        /// Built once by GetDialogTemplate and handed back on every later call.
        /// </summary>
        private IntPtr m_dlgTemplate = System.IntPtr.Zero;

        /// <summary>
        /// Created on the first PropSheetPage read and returned unchanged afterwards.
        /// </summary>
        private IntPtr m_hPsp = System.IntPtr.Zero;

        /// <summary>
        /// Kept in a field so the delegate stays reachable while native code holds the function
        /// pointer made from it. A collected delegate would leave the sheet calling freed code.
        /// </summary>
        private PropertyPage.DialogProc m_dlgProc = null;

        /// <summary>
        /// Null until the first AddApplyCallback call.
        /// </summary>
        private List<CallbackInfo> m_callbacks = null;

        private System.ComponentModel.Container components = null;

        [DllImport("user32.dll")]
        protected static extern IntPtr GetParent(IntPtr hWnd);
    
        [DllImport("user32.dll")]
        protected static extern int SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        protected static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

        [DllImport("user32.dll")]
        protected static extern int SendMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam);

        [DllImport("comctl32.dll", SetLastError = true)]
        internal static extern IntPtr CreatePropertySheetPage(ref PropertyPage.PROPSHEETPAGE psp);
                
        /// <summary>
        /// too keep page's flow layout
        /// </summary>
        protected PropertyPage()
        {
            InitializeComponent();
        }

        public PropertyPage(string title)
            : this()
        {
            Title = title;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected internal PropertySheet PropertySheet
        {
            get
            {
                return this.m_propSheet;
            }
            set
            {
                this.m_propSheet = value;
            }
        }

        public string Title
        {
            get
            {
                return this.m_title;
            }
            set
            {
                // Null is stored as empty, so PropSheetPage can compare against String.Empty and
                // the tab caption never gets null.
                this.m_title = (value == null) ? string.Empty : value;
            }
        }

        public virtual Icon Icon
        {
            get { 
                return this.m_icon; 
            }
            set { 
                this.m_icon = value; 
            }
        }

        /// <summary>
        /// Set only by the Load event. The sheet skips apply and dispose for pages where it is
        /// still false, and ContentChanged ignores changes before it.
        /// </summary>
        public bool PageLoaded
        {
            get
            {
                return this.m_pageLoaded;
            }
        }

        protected bool DataLoaded
        {
            get
            {
                return this.m_dataLoaded;
            }
            set
            {
                this.m_dataLoaded = value;
            }
        }

        /// <summary>
        /// Setting m_readOnly to true means controls in the PropertyPage will not
        /// respond to value changes made by the user, so the Apply buttone will not be activated
        /// </summary>
        protected bool ReadOnly
        {
            get
            {
                return this.m_readOnly;
            }
            set
            {
                this.m_readOnly = value;
            }
        }

        protected internal IntPtr ParentHandle
        {
            get
            {
                return this.m_parent;
            }
            set
            {
                this.m_parent = value;
            }
        }

        /// <summary>
        /// the allocated PSP strcuture by property itself
        /// the same PSP handle will be used by property sheet when adding the page
        /// </summary>
        public IntPtr PropSheetPage
        {
            // Built lazily on first read. If CreatePropertySheetPage returns zero, m_hPsp stays
            // zero and the next read repeats AddRef and creation.
            get
            {
                if (this.m_hPsp == System.IntPtr.Zero)
                {
                    //make sure this class will not go away until the 
                    //page gets destroyed
                    Interop.AddRef(this);

                    // The AddRef above is matched by Interop.Release on WM_NCDESTROY. The dialog
                    // procedure delegate is created once and reused.
                    if (this.m_dlgProc == null)
                    {
                        this.m_dlgProc = new PropertyPage.DialogProc(this.PropPageDialogProc);
                    }

                    PROPSHEETPAGE psp = new PROPSHEETPAGE();
                    psp.dwSize = (uint)Marshal.SizeOf(typeof(PROPSHEETPAGE));
                    // DLGINDIRECT makes pResource an in-memory template pointer instead of a
                    // resource id, which is why hInstance can stay zero.
                    psp.dwFlags = (uint)PSP.DLGINDIRECT;
                    psp.hInstance = IntPtr.Zero;
                    psp.pResource = GetDialogTemplate();

                    if (this.Icon != null)
                    {
                        // The handle belongs to the Icon object, so that Icon has to stay
                        // undisposed while the sheet shows it.
                        psp.hIcon = this.Icon.Handle;
                        psp.dwFlags |= (uint)PSP.USEHICON;
                    }

                    // USETITLE is set only for a non-empty title; with the flag clear, pszTitle is
                    // ignored.
                    if (this.Title != String.Empty)
                    {
                        psp.pszTitle = this.Title;
                        psp.dwFlags |= (uint)PSP.USETITLE;
                    }

                    psp.pfnDlgProc = this.m_dlgProc;
                    psp.lParam = IntPtr.Zero;
                    // No USECALLBACK flag is set, so pfnCallback is not used.
                    psp.pfnCallback = null;
                    psp.pcRefParent = IntPtr.Zero;
                    psp.pszHeaderTitle = null;
                    psp.pszHeaderSubTitle = null;

                    this.m_hPsp = CreatePropertySheetPage(ref psp);
                }
                return this.m_hPsp;
            }
        }

        /// <summary>
        /// Converts the control size from pixels to dialog units with fixed base units of 6 by 13,
        /// the same as the AutoScaleDimensions in InitializeComponent. Integer division truncates:
        /// the default 378 x 354 page gives cx = 378*4/6 = 252 and cy = 354*8/13 = 217.
        /// </summary>
        private IntPtr GetDialogTemplate()
        {
            if (m_dlgTemplate != System.IntPtr.Zero)
                return m_dlgTemplate;

            DLGTEMPLATE template = new DLGTEMPLATE();

            int baseUnitX = 6;  // default base unit measurements
            int baseUnitY = 13;

            template.cx = (short)(this.Width * 4 / baseUnitX);
            template.cy = (short)(this.Height * 8 / baseUnitY);
            // The font fields are read only when DS_SETFONT is in the style. The point size is
            // truncated, so 8.25 becomes 8.
            template.style = (uint)DS.SETFONT;
            template.wFontPointSize = (short)this.Font.Size;
            template.szFontTypeface = this.Font.Name;

            // convert to unmanaged memory
            m_dlgTemplate = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DLGTEMPLATE)));
            // fDeleteOld is false because the block is freshly allocated and holds no old
            // structure to free.
            Marshal.StructureToPtr(template, m_dlgTemplate, false);

            return m_dlgTemplate;
        }

        /// <summary>
        /// Provides a callback used by the Win32 system to invoke the
        /// control's dialog event logic.
        /// </summary>
        /// <param name="hwndDlg">Contains the handle to the dialog box.</param>
        /// <param name="msg">Contains the message being sent.</param>
        /// <param name="wParam">Contains additional message-dependent information.</param>
        /// <param name="lParam">Contains additional message-dependent information.</param>
        /// <returns>false if the system should process the message, true if the message was handled.</returns>
        /// <remarks>
        /// The definition of this method matches the DialogProc function callback
        /// mechanism used by Win32 UI to route events into a dialog.  By taking this
        /// signature, we can ensure that the correct call semantics are preserved while
        /// also routing the event back to a member function of the page.
        /// 
        /// By declaring this callback as virtual, derived property pages can specify
        /// an extended event model if they so desire.  If they choose such a model, then
        /// it becomes the responsibility of those derived classes to call their parent's
        /// DialogProc method in cases where they don't want to handle a specific message.
        /// 
        /// The WM_INITDIALOG message loads the data into the page, so the data is
        /// loaded only when the page is displayed.
        /// </remarks>
        protected virtual bool PropPageDialogProc(IntPtr hwndDlg, uint msg, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                // Messages outside the WM enum still cast; they reach the default branch and are
                // reported unhandled.
                WM message = (WM)msg;

                Log.Trace("[{0}] PP_MSG: {1} wParam: {2} lParam: {3}",
                    hwndDlg.ToString(), message.ToString(), wParam.ToString(), lParam.ToString());

                switch (message)
                {
                    // WM_INITDIALOG:  This message gets sent immediately prior to the dialog becoming visible
                    case WM.INITDIALOG:
                        {
                            // record the parent
                            this.m_parent = hwndDlg;
                            // this will affect the Form.ScreenToClient()
                            SetParent(this.Handle, this.m_parent);
                            // The parent is recorded and attached before loading, so LoadData runs
                            // with the control already inside the native page dialog.
                            Log.Trace("Loading data...");
                            // On the native path data is loaded only here, when the page is first
                            // initialized. PropertyPage_Load skips loading because there is no
                            // PropertySheet.
                            InternalLoadData();
                            Log.Trace("Data loaded.");
                        }
                        // Returning true from WM_INITDIALOG lets the system set the default
                        // keyboard focus.
                        return true;

                    // WM_DESTROY
                    case WM.DESTROY:
                        // The page's DisposeResources result becomes the handled flag; any
                        // exception was already reported inside InternalDisposeResources.
                        if (InternalDisposeResources())
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }


                    // WM_NOTIFY => we handle the PSN_KILLACTIVE and PSN_APPLY notifications directly.  
                    case WM.NOTIFY:
                        // Every WM_NOTIFY lParam starts with an NMHDR, so only the header is read
                        // to get the code.
                        NMHDR nlParam = new NMHDR();
                        nlParam = (NMHDR)Marshal.PtrToStructure(lParam, nlParam.GetType());

                        // This message is sent when the user selects another dialog box 
                        // or when the property sheet is closed
                        if (nlParam.code == PSN.KILLACTIVE)
                        {
                            // NOERROR lets the page lose activation; validation waits until
                            // PSN_APPLY. The result goes through DWL_MSGRESULT because the
                            // procedure's own return value only says the message was handled.
                            SetWindowLong(hwndDlg, DWL_MSGRESULT, (int)PSNRET.NOERROR);
                        }
                        // This message is sent when the User - Clicked OK or Clicked Apply.
                        // We will use this to save our data.
                        else if (nlParam.code == PSN.APPLY)
                        {
                            PSNRET ret;
                            // ApplyData runs only after validation passed. A validation failure
                            // keeps the current page, and an apply failure returns focus to this
                            // page.
                            if (this.InternalValidateData())
                            {
                                if (this.InternalApplyData())
                                {
                                    ret = PSNRET.NOERROR;
                                }
                                else
                                {
                                    ret = PSNRET.INVALID;
                                }
                            }
                            else
                            {
                                ret = PSNRET.INVALID_NOCHANGEPAGE;
                            }

                            SetWindowLong(hwndDlg, DWL_MSGRESULT, (int)ret);
                        }
                        else
                        {
                            // Other notifications are left to default processing.
                            return false;
                        }
                        return true;

                    // DestroyWindow was called on our dialog, release the reference held on this page.
                    case WM.NCDESTROY:
                        // This is the last message the window gets. It releases the reference
                        // taken when the page handle was built, and break returns false so default
                        // handling still runs.
                        Interop.Release(this);
                        break;

                    // WM_SIZE => By directly resizing the pages, we allow them to resize in their
                    // own manner and utilize the anchor and dock features of the .NET UI Framework to 
                    // manage their dialog content.
                    case WM.SIZE:
                        {
                            // lParam holds the new client size, with width in the low word and
                            // height in the high word: 0x01620178 gives 376 by 354.
                            int lp = lParam.ToInt32();
                            int newWidth = lp & 0xffff;
                            int newHeight = (lp >> 16) & 0xffff;
                            Log.Trace("Resized: ({0}, {1})", newWidth, newHeight);
                            this.Size = (new Size(newWidth, newHeight));
                            break;
                        }

                    // WM_PAINT
                    case WM.PAINT:
                        {
                            // Refresh repaints the hosted control; break returns false so the
                            // dialog still does its own painting.
                            this.Refresh();
                        }
                        break;

                    default:
                        return false;
                }
            }
            catch (Exception exception)
            {
                // The exception is logged and then rethrown, so it leaves through the native
                // caller.
                Log.Verbose("Error handing property page message: {0}, {1}, {2}", msg, wParam.ToInt64(), lParam.ToInt64(), exception);
                throw;
            }

            // Reached by the cases that break; false leaves the message to default dialog
            // processing.
            return false;
        }

        /// <summary>
        /// Calls DisposeResources and turns any exception into a false result after reporting it.
        /// The report tries HandleException, then the global exception dialog, then a plain message
        /// box. The inner catch covers a failure of the report itself, and the box shows the inner
        /// exception's message when one exists.
        /// </summary>
        internal bool InternalDisposeResources()
        {
            bool bRet = true;
            try
            {
                bRet = this.DisposeResources();
            }
            catch (Exception exception)
            {
                try
                {
                    if (!this.HandleException(exception))
                        MessageBox.ShowGlobalExceptionDialog(exception);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(String.Format("An error occurred : {0}",
                        (null == exception.InnerException) ? exception.Message : exception.InnerException.Message),
                        Branding.Resources.DirectControl,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                    Log.Critical("Unable to display error message box for exception\n{0}", exception, e);
                }
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Overriden the DisposeResources to resource for this specific page
        /// </summary>
        /// <returns>true if the resource is successfully disposed by the property page, otherwisze false</returns>        
        protected virtual bool DisposeResources()
        {
            //nothing defined in the base page
            return true;
        }

        /// <summary>
        /// Uses the same reporting as InternalDisposeResources and returns false if loading threw.
        /// </summary>
        internal bool InternalLoadData()
        {
            bool bRet = true;
            try
            {
                // Set before the load event and cleared in finally, so a throwing loader does not
                // leave change tracking switched off.
                this.m_stopUIEvents = true;

                // The using block disposes the CursorSwitch even when loading throws.
                using (CursorSwitch cwait = new CursorSwitch(this, Cursors.WaitCursor))
                {
                    // Subscribers run before the page's own LoadData.
                    this.RaiseLoadDataEvent(this, System.EventArgs.Empty);
                    bRet = this.LoadData();
                }
            }
            catch (Exception exception)
            {
                try
                {
                    if (!this.HandleException(exception))
                        MessageBox.ShowGlobalExceptionDialog(exception);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(String.Format("An error occurred : {0}",
                        (null == exception.InnerException) ? exception.Message : exception.InnerException.Message),
                        Branding.Resources.DirectControl,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                    Log.Critical("Unable to display error message box for exception\n{0}", exception, e);
                }
                bRet = false;
            }
            finally
            {
                this.m_stopUIEvents = false;
            }
            return bRet;
        }

        /// <summary>
        /// ValidateDataEvent is raised before and after validation. A subscriber that sets Cancel
        /// on ValidatingDataEvent makes the result false without ValidateData being called. An
        /// exception skips the second raise and returns false.
        /// </summary>
        internal bool InternalValidateData()
        {
            try
            {
                RaiseValidateDataEvent(this, System.EventArgs.Empty);

                System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
                this.RaiseValidatingDataEvent(this, e);

                bool ret = !e.Cancel && this.ValidateData();

                RaiseValidateDataEvent(this, System.EventArgs.Empty);

                return ret;
            }
            catch (Exception exception)
            {
                try
                {
                    if (!this.HandleException(exception))
                        MessageBox.ShowGlobalExceptionDialog(exception);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(String.Format("An error occurred : {0}",
                        (null == exception.InnerException) ? exception.Message : exception.InnerException.Message),
                        Branding.Resources.DirectControl,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                    Log.Critical("Unable to display error message box for exception\n{0}", exception, e);
                }
                return false;
            }
        }

        /// <summary>
        /// to trigger the help event
        /// </summary>
        /// <param name="hevent"></param>
        public void RequestHelp(HelpEventArgs hevent)
        {
            this.OnHelpRequested(hevent);
        }

        /// <summary>
        /// The order is event, then ApplyData, then registered callbacks. Callbacks run whatever
        /// ApplyData returned, and only ApplyData's result is returned; an exception from any step
        /// gives false.
        /// </summary>
        internal bool InternalApplyData()
        {
            bool bRet = true;
            try
            {
                this.RaiseApplyDataEvent(this, System.EventArgs.Empty);
                bRet = this.ApplyData();
                InvokeApplyCallbacks();
            }
            catch (Exception exception)
            {
                try
                {
                    if (!this.HandleException(exception))
                        MessageBox.ShowGlobalExceptionDialog(exception);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(String.Format("An error occurred : {0}",
                        (null == exception.InnerException) ? exception.Message : exception.InnerException.Message),
                        Branding.Resources.DirectControl,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                    Log.Critical("Unable to display error message box for exception\n{0}", exception, e);
                }
                bRet = false;
            }
            return bRet;
        }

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

        /// <summary>
        /// Inside a WinForms PropertySheet the Apply button is toggled directly. Otherwise the page
        /// is a native sheet page: the sheet is the parent of the page dialog, and wParam carries
        /// the page dialog handle so the sheet knows which page changed.
        /// </summary>
        protected virtual void ActivateApply(bool active)
        {
            if (this.m_propSheet != null)
            {
                this.m_propSheet.ActivateApplyButton(active);
            }
            else
            {
                SendMessage(GetParent(m_parent),
                            (uint)(active ? PSM.CHANGED : PSM.UNCHANGED),
                            (uint)m_parent.ToInt32(), 0);
            }
            
        }

        /// <summary>
        /// Overrides return true to suppress the default error dialogs.
        /// </summary>
        protected virtual bool HandleException(Exception exception)
        {
            // Return false if HandleException cannot handle the exception
            return false;
        }

        /// <summary>
        /// Adds a contoller for a control. This controller will be called when OK or APPLY button is pressed.
        /// </summary>
        /// <param name="control">The UI control which has this controller.</param>
        /// <param name="callback">The controller.</param>
        /// <param name="args">The extra arguments you want to pass to the controller.</param>
        public void AddApplyCallback(Control control, ApplyCallback callback, params object[] args)
        {
            if (m_callbacks == null)
                m_callbacks = new List<CallbackInfo>();
            // A pair with an equal control and an equal delegate (same target and method) is added
            // only once. A repeat registration keeps the first pair's args.
            if (!m_callbacks.Exists(delegate(CallbackInfo info)
            {
                bool bRet = false;
                if (info.ctrl.Equals(control) && info.cb.Equals(callback))
                    bRet = true;
                return bRet;
            }))
                this.m_callbacks.Add(new CallbackInfo(control, callback, args));
        }

        /// <summary>
        /// Remove an controller for a control.
        /// </summary>
        /// <param name="control">The UI control to remove the controller from.</param>
        /// <param name="callback">The controller to remove.</param>
        public void RemoveApplyCallback(Control control, ApplyCallback callback)
        {
            if (m_callbacks != null)
            {
                // Removes every entry for the pair regardless of the args it was registered with;
                // nothing happens before any callback was added.
                m_callbacks.RemoveAll(delegate(CallbackInfo info)
                   {
                       bool bRet = false;
                       if (info.ctrl.Equals(control) && info.cb.Equals(callback))
                           bRet = true;
                       return bRet;
                   });
            }
        }

        /// <summary>
        /// When OK or Apply button is pressed, invoke all controller function for controls on this page
        /// </summary>
        private void InvokeApplyCallbacks()
        {
            if (this.m_callbacks != null && this.m_callbacks.Count > 0)
            {
                foreach (CallbackInfo info in m_callbacks)
                {
                    // Each callback gets its registered args followed by CallbackResults, so args
                    // ("a", 1) with results { x } arrive as { "a", 1, x }. CallbackResults is read
                    // again for every callback.
                    List<object> paras = new List<object>(info.args);
                    object[] objs = this.CallbackResults;
                    if (objs != null)
                    {
                        paras.AddRange(objs);
                    }
                    // Control.Invoke runs the callback on the control's UI thread and waits, and
                    // an exception from it propagates to InternalApplyData. A callback must not
                    // add or remove callbacks, since that changes the list inside this foreach,
                    // which then throws.
                    info.ctrl.Invoke(info.cb, new object[] { this, paras.ToArray() });
                }
            }
        }

        /// <summary>
        /// One registration: the control whose thread runs the callback, the callback, and its
        /// fixed leading args.
        /// </summary>
        private struct CallbackInfo
        {
            public Control ctrl;
            public ApplyCallback cb;
            public object[] args;

            public CallbackInfo(Control ctrlIn, ApplyCallback cbIn, object[] argsIn)
            {
                ctrl = ctrlIn;
                cb = cbIn;
                args = argsIn;
            }
        }

        /// <summary>
        /// Support courier output from call back functions.
        /// </summary>
        protected internal virtual object[] CallbackResults
        {
            // Null adds nothing. Overrides return values appended after every callback's
            // registered args.
            get
            {
                return null;
            }
        }

        #region Component Designer generated code
        /// <summary>
        /// The AutoScaleDimensions of 6 by 13 match the base units GetDialogTemplate uses to
        /// convert the default 378 x 354 size into dialog units.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PropertyPage";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.Size = new System.Drawing.Size(378, 354);
            this.Load += new System.EventHandler(this.PropertyPage_Load);

            this.ResumeLayout(false);
        }
        #endregion

        #region Event implementation

        #region Private event handlers

        /// <summary>
        /// Data is loaded here only when the page is hosted by a PropertySheet; native pages load
        /// on WM_INITDIALOG instead, so neither path loads twice.
        /// </summary>
        private void PropertyPage_Load(object sender, System.EventArgs e)
        {
            this.m_pageLoaded = true;

            if (this.m_propSheet != null)
            {
                this.InternalLoadData();
            }
        }

        /// <summary>
        /// Meant to be wired to controls' change events. It enables Apply only after Load, outside
        /// InternalLoadData and when the page is not read-only; it never disables Apply.
        /// </summary>
        protected void ContentChanged(object sender, System.EventArgs e)
        {
            if (this.PageLoaded &&
                !this.m_stopUIEvents &&
                !this.m_readOnly
               )
            {
                this.ActivateApply(true);
            }
        }

        /// <summary>
        /// Shows the help of this page when the dialog hosting it as a tab forwards a help request.
        /// </summary>
        public virtual void ShowHelp(HelpEventArgs hevent)
        {
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Marking the event handled before base raises it stops it from bubbling to parent
            // controls. The sheet forwards help to this page, so bubbling would carry it back to
            // the sheet.
            hevent.Handled = true;
            base.OnHelpRequested(hevent);
        }

        #endregion

        #region PropertyPage event

        /// <summary>
        /// Before the page is prepared for loading data
        /// </summary>
        public event System.EventHandler LoadDataEvent;

        protected void RaiseLoadDataEvent(object sender, System.EventArgs args)
        {
            if (LoadDataEvent != null)
            {
                LoadDataEvent(sender, args);
            }
        }

        /// <summary>
        /// Before the page tries to validate the data
        /// </summary>
        public event System.ComponentModel.CancelEventHandler ValidatingDataEvent;

        protected void RaiseValidatingDataEvent(object sender, System.ComponentModel.CancelEventArgs args)
        {
            if (ValidatingDataEvent != null)
            {
                ValidatingDataEvent(sender, args);
            }
        }

        /// <summary>
        /// Raised around the validation of the data
        /// </summary>
        public event System.EventHandler ValidateDataEvent;

        protected void RaiseValidateDataEvent(object sender, System.EventArgs args)
        {
            if (ValidateDataEvent != null)
            {
                ValidateDataEvent(sender, args);
            }
        }

        /// <summary>
        /// Before the page attempts to apply changes
        /// </summary>
        public event System.EventHandler ApplyDataEvent;

        protected void RaiseApplyDataEvent(object sender, System.EventArgs args)
        {
            if (ApplyDataEvent != null)
            {
                ApplyDataEvent(sender, args);
            }
        }

        #endregion

        #endregion
    }
    
}

/*
 * Hosts a page of type T inside a Win32 property-sheet page. On WM_INITDIALOG it builds the T
 * instance from the stored constructor arguments, reparents its window into the dialog and loads
 * its data. Later sheet notifications become validate and apply calls, and the load, validate,
 * apply and callback-result overrides delegate to the inner page, giving false or null while it
 * does not exist or when it throws. Events raised by the inner page are re-raised through this
 * wrapper, and WM_NCDESTROY calls Interop.Release on the wrapper.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.Garratia.Windows.PropertyPage {
    public class ModelessPropertyPage<T> : PropertyPage where T : PropertyPage {

        protected ModelessPropertyPage() : base() { }

        public ModelessPropertyPage(string title, params object[] parameters)
            : base() {
            Title = title;
            // Kept for T's constructor: at INITDIALOG Activator picks the T constructor whose
            // signature matches these values, and it throws there if none does.
            m_parameters = parameters;
        }

        T m_propPage;
        object[] m_parameters;

        #region property
    
        /// <summary>
        /// False until INITDIALOG has created the inner page; after that, whatever that page
        /// reports.
        /// </summary>
        public bool PageLoaded {
            get {
                if (m_propPage == null) {
                    return false;
                }

                return m_propPage.PageLoaded;
            }
        }

        public object[] Parameters {
            get { return m_parameters; }
        }

        #endregion


        #region overrides

        protected override bool PropPageDialogProc(IntPtr hwndDlg, uint msg, IntPtr wParam, IntPtr lParam) {
            try {
                WM messageType = (WM)msg;
                Log.Trace("[{0}] PP_MSG: {1} wParam: {2} lParam: {3}", hwndDlg.ToString(), messageType.ToString(), wParam.ToString(), lParam.ToString());

                switch (messageType) {
                    case WM.INITDIALOG:
                        {
                            // The inner page exists from here on, and the sizing and data handlers
                            // rely on it, so it must be created before loading.
                            m_propPage = GetPropertyPage();
                            m_propPage.ParentHandle = hwndDlg;
                            // Makes the inner page's window a child of the sheet's dialog so it
                            // draws inside the page area.
                            SetParent(m_propPage.Handle, hwndDlg);

                            Log.Trace("Loading data...");
                            InternalLoadData();
                            Log.Trace("Data loaded.");

                            return true;
                        }
                    case WM.NOTIFY:
                        {
                            NMHDR nm = new NMHDR();
                            nm = (NMHDR)Marshal.PtrToStructure(lParam, nm.GetType());

                            Log.Trace("NMHDR.code: {0}", nm.code.ToString("D"));
                            if (nm.code == PSN.KILLACTIVE) {
                                // Validate data
                                // FALSE Indicates Success
                                // TRUE indicates failure
                                // 1 means disable page change
                                SetWindowLong(hwndDlg, DWL_MSGRESULT, 0);

                                return true;
                            } else if (nm.code == PSN.APPLY) {
                                PSNRET ApplyResult;

                                // There are three outcomes: both steps passing gives NOERROR, a
                                // failed apply gives INVALID, and a failed validation gives
                                // INVALID_NOCHANGEPAGE. Apply is never attempted after a failed
                                // validation.
                                if (InternalValidateData()) {
                                    if (InternalApplyData()) {
                                        ApplyResult = PSNRET.NOERROR;
                                    } else {
                                        ApplyResult = PSNRET.INVALID;
                                    }
                                } else {
                                    ApplyResult = PSNRET.INVALID_NOCHANGEPAGE;
                                }

                                // The result goes through DWL_MSGRESULT because the procedure's
                                // own return value only says whether the message was handled.
                                SetWindowLong(hwndDlg, DWL_MSGRESULT, (int)ApplyResult);

                                return true;
                            }

                            break;
                        }
                    case WM.NCDESTROY:
                        Interop.Release(this);
                        
                        break;
                    case WM.SIZE:
                        {
                            // lParam packs the new client size: 0x012C0190 gives width 0x190 = 400
                            // and height 0x12C = 300.
                            int width = lParam.ToInt32() & 0xFFFF;
                            int height = (lParam.ToInt32() >> 16) & 0xFFFF;

                            Log.Trace("Resized: ({0}, {1})", width, height);
                            m_propPage.Size = new Size(width, height);
                            break;
                        }
                    case WM.PAINT:
                        Refresh();
                        break;
                    default:
                        // Unlisted messages report unhandled; handled messages that break out of
                        // the switch also fall through to the final false.
                        return false;
                }
            } catch (Exception oops) {
                Log.Critical("Unexpected error: {0}", oops);
                // Logged, then rethrown to whoever called the dialog procedure.
                throw;
            }

            return false;
        }


        #endregion

        #region T

        T GetPropertyPage() {
            T page = Activator.CreateInstance(typeof(T), Parameters) as T;

            if (page != null) {
                // The inner page gets the wrapper's title, and its three data events are forwarded
                // so that handlers attached to the wrapper also see them, with the inner page as
                // sender.
                page.Title = Title;
                page.ApplyDataEvent += delegate(object sender, EventArgs e) {
                    RaiseApplyDataEvent(sender, e);
                };
                page.LoadDataEvent += delegate(object sender, EventArgs e) {
                    RaiseLoadDataEvent(sender, e);
                };
                page.ValidateDataEvent += delegate(object sender, EventArgs e) {
                    RaiseValidateDataEvent(sender, e);
                };
            }

            return page;
        }

        #endregion

        #region override

        public override void Refresh() {
            try {
                if (m_propPage != null) {
                    m_propPage.Refresh();
                }
            } catch (Exception oops) {
                if (!HandleException(oops)) {
                    MessageBox.ShowGlobalExceptionDialog(oops);
                }
            }
        }

        protected override bool LoadData() {
            bool result = true;
    
            try {
                // Without an inner page this reports failure. Exceptions also give false, after
                // HandleException or the global exception dialog has dealt with them.
                result = m_propPage != null ? m_propPage.InternalLoadData() : false;
            } catch (Exception oops) {
                result = false;
                if (!HandleException(oops)) {
                    MessageBox.ShowGlobalExceptionDialog(oops);
                }
            }


            return result;
        }

        protected override bool ValidateData() {
            bool result = true;

            try {
                result = m_propPage != null ? m_propPage.InternalValidateData() : false;
            } catch (Exception oops) {
                result = false;
                if (!HandleException(oops)) {
                    MessageBox.ShowGlobalExceptionDialog(oops);
                }
            }

            return result;
        }

        protected override bool ApplyData() {
            bool result = true;

            try {
                result = m_propPage != null ? m_propPage.InternalApplyData() : false;
            } catch (Exception oops) {
                result = false;
                if (!HandleException(oops)) {
                    MessageBox.ShowGlobalExceptionDialog(oops);
                }
            }

            return result;
        }

        protected internal override object[] CallbackResults {
            get {
                object[] result = null;
                
                try {
                    // Null when no inner page exists or when reading its results throws.
                    result = m_propPage != null ? m_propPage.CallbackResults : null;
                } catch (Exception oops) {
                    result = null;
                    if (!HandleException(oops)) {
                        MessageBox.ShowGlobalExceptionDialog(oops);
                    }
                }

                return result;
            }
        }

 

        #endregion
    }
}

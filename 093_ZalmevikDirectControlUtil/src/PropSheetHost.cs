using System;
using Zalmevik.Garratia.Windows.MMCLib;
using FORMATETC = System.Runtime.InteropServices.ComTypes.FORMATETC;
using STGMEDIUM = System.Runtime.InteropServices.ComTypes.STGMEDIUM;
using System.Collections;

namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// Item used to add PropertyPages to AD objects.
    /// Implements the MMC interface IDataObject.
    /// </summary>
    public partial class PropSheetHost : IDataObject, IDisposable
    {
        #region Implementation members
        IntPtr m_hInstance;
        IntPtr m_hwndParent;
        IntPtr m_domainName;
        #endregion

        #region Interface methods
        /// <summary>
        /// Function to Run PropSheet
        /// </summary>
        /// <param name="ADsPath">ADPath of object for which the Property Sheet will be launched</param>
        /// <param name="hPropSheetPage">List of IntPtr indicating the handle of the property sheet page(s)(up to 10) to add to the sheet</param>
        public void Show(string ADsPath, IList hPropSheetPage)
        {
            // The two remaining arguments are passed as null.
            Show(ADsPath, hPropSheetPage, null, null);
        }               
        #endregion

        #region Ctor
        /// <summary>
        /// PropSheetHost Item constructor
        /// </summary>
        /// <param name="hInstance">The instance of the current process</param>
        /// <param name="hwndParent">The window handle of the parent window owning the property sheet</param>
        public PropSheetHost(IntPtr hInstance, IntPtr hwndParent, IntPtr domainName)
        {
            // The handles are stored as given, with no check, so IntPtr.Zero is accepted.
            m_hInstance = hInstance;
            m_hwndParent = hwndParent;
            m_domainName = domainName;
        }
        #endregion

        private void ReleaseManagedResources()
        {
        }

        #region IDataObject members
        /// <summary>
        /// Every data member returns 0, the COM success code, without reading or writing its
        /// arguments, so a caller's FORMATETC and STGMEDIUM come back exactly as passed.
        /// </summary>
        public virtual int GetData(ref FORMATETC pFormatEtc, ref STGMEDIUM stgMedium)
        {
            return 0;
        }
        public virtual int GetDataHere(ref FORMATETC pFormatEtc, ref STGMEDIUM stgMedium)
        {
            return 0;
        }
        public virtual int QueryGetData(IntPtr pFormatEtc)
        {
            return 0;
        }
        public virtual int GetCanonicalFormatEtc(IntPtr pFormatEtcIn, IntPtr pFormatEtcOut)
        {
            return 0;
        }
        public virtual int SetData(IntPtr pFormatEtc, IntPtr pStgMedium, int fRelease)
        {
            return 0;
        }
        public virtual int EnumFormatEtc(uint dwDirection, IntPtr ppEnumFormatEtc)
        {
            return 0;
        }
        public virtual int DAdvise(IntPtr pFormatEtc, uint advf, IntPtr pAdvSink, ref uint pdwConnection)
        {
            return 0;
        }
        public virtual int DUnadvise(uint dwConnection)
        {
            return 0;
        }
        public virtual int EnumDAdvise(IntPtr ppEnumAdvise)
        {
            return 0;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Managed resources are released only when disposing is true, because during finalization
        /// other managed objects may already be collected.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseManagedResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Called after cleanup so that a finalizer, if a derived type adds one, does not
            // repeat it.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}

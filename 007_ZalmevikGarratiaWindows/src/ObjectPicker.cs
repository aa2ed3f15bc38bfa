/*
 * Wraps the COM directory object picker dialog. Callers first fill Scopes and AdditionalAttributes
 * and set Options and TargetComputer. ShowDialog copies that configuration into unmanaged init
 * structures, passes them to Initialize and shows the dialog. It then reads the returned selection
 * list out of an HGLOBAL and turns each native entry into an ObjectPickerSelectedItem. After that
 * it raises OkButtonClicked or CancelButtonClicked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Permissions;
using System.Windows.Forms;

using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.Garratia.Windows
{
    /// <summary>
    /// Object picker.
    /// </summary>
    public partial class ObjectPicker
    {
        /// <summary>
        /// ShowDialog adds one default Scope when this list is empty, so calling it changes the
        /// list the caller configured.
        /// </summary>
        private List<Scope> m_scopes = new List<Scope>();

        /// <summary>
        /// Only the AttributeName of each entry is sent to the picker, in list order. Each selected
        /// item then receives its own copy of this list.
        /// </summary>
        private List<AttributeType> m_additionalAttributes = new List<AttributeType>();

        /// <summary>
        /// Cast straight to uint and passed as flOptions, so the enum values must match the native
        /// flag bits.
        /// </summary>
        private ObjectPickerOptions m_options;
        private string m_targetComputer;

        /// <summary>
        /// Replaced with a fresh list only when the picker returns at least one item.
        /// </summary>
        private List<ObjectPickerSelectedItem> m_selections = new List<ObjectPickerSelectedItem>();

        /// <summary>
        /// Configuration of scopes to show in the picker.
        /// </summary>
        public IList<Scope> Scopes
        {
            // Returns the live list, not a copy, so adding to it directly is how scopes are
            // configured before ShowDialog.
            get { return m_scopes; }
        }

        /// <summary>
        /// Configuration of attributes to retrieve for each selected item, if any.
        /// </summary>
        public IList<AttributeType> AdditionalAttributes
        {
            get { return m_additionalAttributes; }
        }

        /// <summary>
        /// Gets or sets options for the object picker.
        /// </summary>
        public ObjectPickerOptions Options
        {
            get { return m_options; }
            set { m_options = value; }
        }

        /// <summary>
        /// Gets or sets the name of the computer to show scopes for, defaults
        /// to local.
        /// </summary>
        public string TargetComputer
        {
            get { return m_targetComputer; }
            set { m_targetComputer = value; }
        }

        /// <summary>
        /// Gets list of the selected items.
        /// </summary>
        public ReadOnlyCollection<ObjectPickerSelectedItem> SelectedItems
        {
            // The read-only wrapper is built over whichever list m_selections holds now, so a
            // collection read before a later ShowDialog keeps showing the older list.
            get { return m_selections.AsReadOnly ();}
        }

        /// <summary>
        /// Event raised when the OK button is clicked after selections are made.
        /// </summary>
        public event EventHandler OkButtonClicked;

        /// <summary>
        /// Event raised when the Cancel button is clicked.
        /// </summary>
        public event EventHandler CancelButtonClicked;

        /// <summary>
        /// Computes pointer arithmetic in the width of the running process. For example, with a
        /// 40-byte struct the third element (index 2) lies 80 bytes past the base pointer.
        /// </summary>
        private static IntPtr IntPtrWithOffset(IntPtr pointer, int offset)
        {
            if (IntPtr.Size == 4) // 32-bit system
                return new IntPtr(pointer.ToInt32() + offset);
            else     // 64-bit system
                return new IntPtr(pointer.ToInt64() + offset);
        }
                
        /// <summary>
        /// Show the object picker dialog.
        /// </summary>
        /// <param name="parent">The parent window.</param>
        /// <returns>The user action, either OK or Cancel.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public DialogResult ShowDialog(IWin32Window parent)
        {
            // Stays null when the user cancels, and that null is the only cancel signal checked
            // below.
            IDataObject dataObject = null;

            // Make sure there's at least one scope configured
            if (m_scopes.Count == 0)
                m_scopes.Add(new Scope());

            IDsObjectPicker objectPicker = (IDsObjectPicker)new DSObjectPicker();

            // One contiguous block holding every scope struct back to back. For 3 scopes it is 3
            // times the marshalled size of DSOP_SCOPE_INIT_INFO.
            IntPtr scopeInitInfoArray = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO)) * m_scopes.Count);
            try
            {
                for (int i = 0; i < m_scopes.Count; i++)
                {
                    // fDeleteOld is false because the block is freshly allocated and holds no
                    // prior marshalled strings to free.
                    Marshal.StructureToPtr(m_scopes[i].Value, IntPtrWithOffset(scopeInitInfoArray,
                        i * Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO))), false);
                }

                // Initialize object picker dialog
                DSOP_INIT_INFO initInfo = new DSOP_INIT_INFO();
                // Set to the marshalled size of the struct rather than the managed size.
                initInfo.cbSize = (uint) Marshal.SizeOf(initInfo);
                initInfo.pwzTargetComputer = m_targetComputer;
                // The count and the pointer must describe the same array written above, or the
                // picker would read past the block.
                initInfo.cDsScopeInfos = (uint)m_scopes.Count;
                initInfo.aDsScopeInfos = scopeInitInfoArray;
                initInfo.flOptions = (uint)m_options;

                // Converts the attribute types into the plain name strings the native init struct
                // expects.
                List<string> additionalAttribs = new List<string>();
                foreach (var attribute in m_additionalAttributes)
                {
                    additionalAttribs.Add(attribute.AttributeName);
                }
                initInfo.cAttributesToFetch = (uint) additionalAttribs.Count;
                // The native string array exists only inside this using block, so Initialize must
                // be called here, before StringArray is disposed.
                using (StringArray sa = new StringArray(additionalAttribs.ToArray()))
                {
                    initInfo.attributenames = sa.ToIntPtr();

                    objectPicker.Initialize(ref initInfo);
                }
            }
            finally
            {
                // free unmanaged memory
                Marshal.FreeHGlobal(scopeInitInfoArray);
            }

            // Blocks until the dialog closes. It runs after the scope block has been freed, so it
            // relies on Initialize having consumed that data.
            objectPicker.InvokeDialog(parent.Handle, out dataObject);

            // Process the returned selections
            if (dataObject == null)
            {
                // User cancelled
                if (CancelButtonClicked != null)
                {
                    // The event is raised with null EventArgs, so handlers must not dereference e.
                    CancelButtonClicked(this, null);
                }
                return DialogResult.Cancel;
            }

            // Filled by the out parameter of GetData. These initial values only give it a defined
            // state.
            STGMEDIUM stgMedium = new STGMEDIUM();
            stgMedium.tymed = TYMED.TYMED_HGLOBAL;
            stgMedium.hGlobal = IntPtr.Zero;
            stgMedium.pUnkForRelease = IntPtr.Zero;

            FORMATETC formatEtc = new FORMATETC();
            // Looks up, or registers, the clipboard format by name. Its numeric id is narrowed to
            // short as FORMATETC requires.
            formatEtc.cfFormat = (short) DataFormats.GetFormat("CFSTR_DSOP_DS_SELECTION_LIST").Id;
            formatEtc.ptd = IntPtr.Zero;
            formatEtc.dwAspect = DVASPECT.DVASPECT_CONTENT;
            // The value -1 requests all of the data rather than a single page or index.
            formatEtc.lindex = -1;
            formatEtc.tymed = TYMED.TYMED_HGLOBAL;

            // A zero result is S_OK. On any other result no selections are read, yet
            // OkButtonClicked is still raised and OK is returned.
            if (dataObject.GetData(ref formatEtc, out stgMedium) == 0)
            {
                // Locks the HGLOBAL to get a readable pointer. It stays locked until the matching
                // unlock in the finally block.
                IntPtr globalDataPointer = NativeMethods.GlobalLock(stgMedium.hGlobal);
                try
                {
                    IntPtr dataPointer = globalDataPointer;

                    // Get number of selected items from the list header
                    int itemCount = Marshal.ReadInt32(dataPointer);

                    // With zero items nothing is read, and m_selections keeps its previous
                    // contents.
                    if (itemCount > 0)
                    {
                        // Skips the two uint header fields, cItems and cFetchedAttributes (8
                        // bytes), to reach the first DS_SELECTION stored inline after the header.
                        dataPointer = IntPtrWithOffset(dataPointer, Marshal.SizeOf(typeof(uint)) * 2);

                        m_selections = new List<ObjectPickerSelectedItem>();

                        //  get value of each object
                        for (int i = 0; i < itemCount; i++)
                        {
                            // Copies one native entry into a managed struct. Its string fields are
                            // marshalled into managed strings in the process.
                            DS_SELECTION two = (DS_SELECTION)
                                Marshal.PtrToStructure(dataPointer, typeof(DS_SELECTION));

                            // A new list is passed so later edits to AdditionalAttributes do not
                            // change items that were already returned.
                            m_selections.Add(new ObjectPickerSelectedItem(two, new List<AttributeType>(m_additionalAttributes)));

                            // Steps exactly one marshalled DS_SELECTION forward, so the managed
                            // layout must match the native one.
                            dataPointer = IntPtrWithOffset(dataPointer, Marshal.SizeOf(typeof(DS_SELECTION)));
                        }
                    }
                }
                finally
                {
                    // The medium must be unlocked before it is released, because ReleaseStgMedium
                    // frees the HGLOBAL.
                    NativeMethods.GlobalUnlock(globalDataPointer);
                    ReleaseStgMedium(ref stgMedium);
                }
            }

            if (OkButtonClicked != null)
            {
                OkButtonClicked(this, null);
            }
            return DialogResult.OK;
        }


        /// <summary>
        /// Frees the storage that GetData handed out through the STGMEDIUM.
        /// </summary>
        [DllImport("ole32.dll", SetLastError = true)]
        private static extern void ReleaseStgMedium(ref STGMEDIUM pMedium);

        #region List structures

        enum HRESULT
        {
            S_OK = 0,
            S_FALSE = 1
        }

        /// <summary>
        /// DSOP_FILTER_FLAGS
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DSOP_FILTER_FLAGS
        {
            internal DSOP_UPLEVEL_FILTER_FLAGS Uplevel;
            internal uint flDownlevel;
        }

        /// <summary>
        /// DSOP_INIT_INFO
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DSOP_INIT_INFO
        {
            /// <summary>
            /// Field order and types mirror the native init struct, and the strings marshal as
            /// Unicode because of CharSet.
            /// </summary>
            internal uint cbSize;
            internal string pwzTargetComputer;
            internal uint cDsScopeInfos;
            internal IntPtr aDsScopeInfos;
            internal uint flOptions;
            internal uint cAttributesToFetch;
            internal IntPtr attributenames;
        }


        /// <summary>
        /// DSOP_SCOPE_INIT_INFO
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DSOP_SCOPE_INIT_INFO
        {
            internal uint cbSize;
            internal uint flType;
            internal uint flScope;
            /// <summary>
            /// Embedded by value, so its three uplevel uints and the downlevel uint are laid out
            /// inline inside each scope struct.
            /// </summary>
            internal DSOP_FILTER_FLAGS FilterFlags;
            internal string pwzDcName;
            internal string pwzADsPath;
            internal uint hr;
        }


        /// <summary>
        /// DSOP_UPLEVEL_FILTER_FLAGS
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DSOP_UPLEVEL_FILTER_FLAGS
        {
            internal uint flBothModes;
            internal uint flMixedModeOnly;
            internal uint flNativeModeOnly;
        }

        /// <summary>
        /// DS_SELECTION
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DS_SELECTION
        {
            internal string pwzName;
            internal string pwzADsPath;
            internal string pwzClass;
            internal string pwzUPN;
            /// <summary>
            /// A raw pointer to the fetched attribute values, left unmarshalled here and handed on
            /// inside the struct to ObjectPickerSelectedItem.
            /// </summary>
            internal IntPtr pvarFetchedAttributes;
            internal uint flScopeType;
        }

        // dataobject format

        /// <summary>
        /// DS_SELECTION_LIST
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct _DS_SELECTION_LIST
        {
            /// <summary>
            /// Only the leading two uints of this layout are read directly; ShowDialog then walks
            /// the entries by offset.
            /// </summary>
            internal uint cItems;
            internal uint cFetchedAttributes;
            internal IntPtr selections;
        }

        #endregion

        /// <summary>
        /// A local STGMEDIUM definition used by the IDataObject declaration below and by
        /// ReleaseStgMedium.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct STGMEDIUM
        {
            public TYMED tymed;
            public IntPtr hGlobal;
            public IntPtr pUnkForRelease;
        }

        #region COM interfaces

        /// <summary>
        /// A COM interop declaration. The method order must follow the native vtable, because calls
        /// bind by slot position.
        /// </summary>
        [ComImport]
        [Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDsObjectPicker
        {
            void Initialize(ref DSOP_INIT_INFO pInitInfo);

            void InvokeDialog(IntPtr HWND, out IDataObject lpDataObject);
        }

        /// <summary>
        /// Redeclared with PreserveSig so GetData returns the HRESULT as an int instead of
        /// throwing. The methods keep the native vtable order even where their parameters are typed
        /// loosely as IntPtr.
        /// </summary>
        [ComImport, Guid("0000010E-0000-0000-C000-000000000046"),
         InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDataObject
        {
            [PreserveSig]
            int GetData(
                ref FORMATETC pFormatEtc,
                out STGMEDIUM b);

            [PreserveSig]
            int GetDataHere(
                ref FORMATETC pFormatEtc,
                ref STGMEDIUM b);

            [PreserveSig]
            int QueryGetData(IntPtr a);

            [PreserveSig]
            int GetCanonicalFormatEtc(
                IntPtr a,
                IntPtr b);

            [PreserveSig]
            int SetData(
                IntPtr a,
                IntPtr b,
                int c);

            [PreserveSig]
            int EnumFormatEtc(
                uint a,
                IntPtr b);

            [PreserveSig]
            int DAdvise(
                IntPtr a,
                uint b,
                IntPtr c,
                ref uint d);

            [PreserveSig]
            int DUnadvise(
                uint a);

            [PreserveSig]
            int EnumDAdvise(
                IntPtr a);
        }

        #endregion


    }
}

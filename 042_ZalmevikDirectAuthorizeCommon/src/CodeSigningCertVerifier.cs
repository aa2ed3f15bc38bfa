/*
 * Verifies the Authenticode signatures of a file on disk through the Windows WinVerifyTrust API,
 * and throws CodeSigningCertVerifierException when any verification returns non-zero. Each
 * verification builds a WINTRUST_DATA with InitWinTrustData, which places the file info, and on
 * Windows 8 or later the signature settings, in unmanaged memory. The caller makes one
 * WinVerifyTrust call with the verify state action and then hands the same data to
 * FreeWinTrustData in a finally block, which sends the close action and releases that memory.
 * VerifyPrimary checks signature index 0, while VerifyAll first verifies index 0 to learn the
 * secondary signature count and then verifies each secondary index with freshly built data.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Verify the signed file.
    /// </summary>
    public class CodeSigningCertVerifier
    {
        #region Private members
        /// <summary>
        /// Returns 0 when the subject is trusted and an error code otherwise. The data is passed by
        /// reference so the verify call can write back the state handle that the later close call
        /// needs.
        /// </summary>
        [DllImport("wintrust.dll")]
        private static extern uint WinVerifyTrust(IntPtr hwnd, ref Guid action, [In, Out] ref WINTRUST_DATA winVerifyTrustData);
        #endregion

        #region Private fields
        /// <summary>
        /// Action identifier passed to every WinVerifyTrust call here, both the verify call and the
        /// matching close call.
        /// </summary>
        private static readonly Guid ActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        /// <summary>
        /// Passed as the window handle of every call; InitWinTrustData also sets WTD_UI_NONE, so
        /// verification shows no dialog.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// These enums mirror native WinTrust constants and are marshaled as plain uint fields, so
        /// their numeric values must stay exactly as declared.
        /// </summary>
        private enum UIChoice : uint
        {
            WTD_UI_ALL = 1,
            WTD_UI_NONE = 2,
            WTD_UI_NOBAD = 3,
            WTD_UI_NOGOOD = 4
        }
        private enum UIContext : uint
        {
            WTD_UICONTEXT_EXECUTE = 0,
            WTD_UICONTEXT_INSTALL = 1
        }
        /// <summary>
        /// Bit flags that are OR-ed together: InitWinTrustData sets WTD_REVOCATION_CHECK_CHAIN |
        /// WTD_CACHE_ONLY_URL_RETRIEVAL, which is 0x1040, so revocation is checked for the whole
        /// chain but only from locally cached data.
        /// </summary>
        [Flags]
        private enum ProviderFlags : uint
        {
            WTD_USE_IE4_TRUST_FLAG = 0x00000001,
            WTD_NO_IE4_CHAIN_FLAG = 0x00000002,
            WTD_NO_POLICY_USAGE_FLAG = 0x00000004,
            WTD_REVOCATION_CHECK_NONE = 0x00000010,
            WTD_REVOCATION_CHECK_END_CERT = 0x00000020,
            WTD_REVOCATION_CHECK_CHAIN = 0x00000040,
            WTD_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT = 0x00000080,
            WTD_SAFER_FLAG = 0x00000100,
            WTD_HASH_ONLY_FLAG = 0x00000200,
            WTD_USE_DEFAULT_OSVER_CHECK = 0x00000400,
            WTD_LIFETIME_SIGNING_FLAG = 0x00000800,
            WTD_CACHE_ONLY_URL_RETRIEVAL = 0x00001000,
            WTD_PROV_FLAGS_MASK = 0x0000FFFF
        }
        private enum RevocationChecks : uint
        {
            WTD_REVOKE_NONE = 0x00000000,
            WTD_REVOKE_WHOLECHAIN = 0x00000001
        }
        private enum UnionChoice : uint
        {
            WTD_CHOICE_FILE = 1,
            WTD_CHOICE_CATALOG = 2,
            WTD_CHOICE_BLOB = 3,
            WTD_CHOICE_SIGNER = 4,
            WTD_CHOICE_CERT = 5
        }
        /// <summary>
        /// VERIFY leaves a state handle in hWVTStateData and CLOSE releases it, which is why
        /// FreeWinTrustData makes a second call.
        /// </summary>
        private enum StateAction : uint
        {
            WTD_STATEACTION_IGNORE = 0x00000000,
            WTD_STATEACTION_VERIFY = 0x00000001,
            WTD_STATEACTION_CLOSE = 0x00000002,
            WTD_STATEACTION_AUTO_CACHE = 0x00000003,
            WTD_STATEACTION_AUTO_CACHE_FLUSH = 0x00000004
        }
        /// <summary>
        /// WSS_VERIFY_SPECIFIC makes dwIndex select which signature is checked;
        /// WSS_GET_SECONDARY_SIG_COUNT makes the call fill cSecondarySigs, which VerifyAll reads
        /// back.
        /// </summary>
        [Flags]
        private enum SignatureSettingsFlags : uint
        {
            WSS_VERIFY_SPECIFIC = 0x00000001,
            WSS_GET_SECONDARY_SIG_COUNT = 0x00000002,
        }
        private enum InfoChoice : uint
        {
            CERT_STRONG_SIGN_SERIALIZED_INFO_CHOICE = 1,
            CERT_STRONG_SIGN_OID_INFO_CHOICE = 2
        }

        /// <summary>
        /// The field order must match the native struct, because the API writes cSecondarySigs and
        /// dwVerifiedSigIndex back into the unmanaged copy of it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_SIGNATURE_SETTINGS
        {
            public uint cbStruct;
            public uint dwIndex;
            public SignatureSettingsFlags dwFlags;
            public uint cSecondarySigs;
            public uint dwVerifiedSigIndex;
            public IntPtr pCryptoPolicy;
        }

        /// <summary>
        /// StructureToPtr also allocates a native copy of pcwszFilePath; DestroyStructure in
        /// FreeWinTrustData releases that copy before the block itself is freed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public UInt32 cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Fields follow the native WINTRUST_DATA order. pFile holds the union member selected by
        /// UnionChoice, and cbStruct comes from Marshal.SizeOf, so adding or reordering fields
        /// changes what the API receives.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public UInt32 cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public UIChoice UIChoice;
            public RevocationChecks RevocationChecks;
            public UnionChoice UnionChoice;
            public IntPtr pFile;
            public StateAction StateAction;
            public IntPtr hWVTStateData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwszURLReference;
            public ProviderFlags dwProvFlags;
            public UIContext UIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// Appears only in FreeWinTrustData, which frees one of these if pCryptoPolicy points to
        /// it; InitWinTrustData leaves that pointer zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct CERT_STRONG_SIGN_PARA
        {
            public uint cbStruct;
            public InfoChoice dwInfoChoice;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszOID;
        }
        #endregion

        #region Public members
        /// <summary>
        /// Verify only the primary signature of the file.
        /// </summary>
        /// <param name="filepath">Full path of the verified file.</param>
        /// <exception cref="CodeSigningCertVerifierException">Thrown if failed to verify, with
        /// error message and error code.</exception>
        public static void VerifyPrimary(string filepath)
        {
            var action = ActionGenericVerifyV2;
            // Index 0 selects the primary signature when the settings block exists; on older
            // systems no index is sent at all.
            var data = InitWinTrustData(filepath, 0);
            try
            {
                var hr = WinVerifyTrust(INVALID_HANDLE_VALUE, ref action, ref data);
                // Any non-zero code fails. For example, an unsigned file gives 0x800B0100, which
                // is reported with signature index 0.
                if (hr != 0)
                {
                    throw new CodeSigningCertVerifierException(hr, filepath, 0);
                }
            }
            finally
            {
                // Runs whether the call succeeded or threw, so the verify state is closed and the
                // unmanaged blocks are freed before any exception propagates.
                FreeWinTrustData(data);
            }
        }

        /// <summary>
        /// Verify all signatures if the file has multiple signatures, and only verify the primary
        /// signature if it only has one signature.
        /// </summary>
        /// <param name="filepath">Full path of the verified file.</param>
        /// <exception cref="CodeSigningCertVerifierException">Thrown if failed to verify any signature, 
        /// with error message and error code.</exception>
        public static void VerifyAll(string filepath)
        {
            var action = ActionGenericVerifyV2;
            var data = InitWinTrustData(filepath, 0);
            // Stays 1 when no settings block was built, as on systems older than Windows 8, so
            // only the primary signature is checked.
            uint verifyCount = 1;

            // Verify the primary at first to know how many signatures it has.
            try
            {
                var hr = WinVerifyTrust(INVALID_HANDLE_VALUE, ref action, ref data);
                if (hr != 0)
                {
                    throw new CodeSigningCertVerifierException(hr, filepath, 0);
                }
                // Must be read here, before FreeWinTrustData frees this block. Example: a primary
                // plus two secondary signatures gives cSecondarySigs 2 and verifyCount 3, so the
                // loop below checks indexes 1 and 2.
                if (data.pSignatureSettings != IntPtr.Zero)
                {
                    var settings = (WINTRUST_SIGNATURE_SETTINGS)Marshal.PtrToStructure(data.pSignatureSettings, typeof(WINTRUST_SIGNATURE_SETTINGS));
                    verifyCount = settings.cSecondarySigs + 1;
                }

            }
            finally
            {
                FreeWinTrustData(data);
            }

            // Each secondary signature needs its own WINTRUST_DATA and its own verify/close pair,
            // because the index is fixed when the data is built. The first failing index ends the
            // loop and is carried in the exception.
            for (uint i = 1; i < verifyCount; i++)
            {
                // There are secondary signatures for this file. Verify them as well.
                var data2 = InitWinTrustData(filepath, i);
                try
                {
                    var hr = WinVerifyTrust(INVALID_HANDLE_VALUE, ref action, ref data2);
                    if (hr != 0)
                    {
                        throw new CodeSigningCertVerifierException(hr, filepath, (int)i);
                    }
                }
                finally
                {
                    FreeWinTrustData(data2);
                }
            }
        }
        #endregion

        #region Platform-related helpers
        /// <summary>
        /// The caller owns the unmanaged blocks behind pFile and pSignatureSettings and must pass
        /// the returned struct to FreeWinTrustData once it is finished with it. signatureIndex is
        /// used only when the settings block is created.
        /// </summary>
        private static WINTRUST_DATA InitWinTrustData(string filePath, UInt32 signatureIndex)
        {
            var winTrustData = new WINTRUST_DATA();
            winTrustData.cbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_DATA));

            // WINTRUST_DATA.dwUnionChoice must be set to WINTRUST_FILE_INFO
            // in order to use WINTRUST_DATA.pFile.
            var fileInfo = new WINTRUST_FILE_INFO();
            fileInfo.cbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            fileInfo.pcwszFilePath = filePath;
            // The file info is copied to unmanaged memory because pFile is a raw pointer; false
            // means the freshly allocated block holds nothing to destroy first.
            winTrustData.pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, winTrustData.pFile, false);

            winTrustData.pPolicyCallbackData = IntPtr.Zero;
            winTrustData.pSIPClientData = IntPtr.Zero;
            winTrustData.UIChoice = UIChoice.WTD_UI_NONE;
            winTrustData.UIContext = UIContext.WTD_UICONTEXT_EXECUTE;
            winTrustData.UnionChoice = UnionChoice.WTD_CHOICE_FILE;
            // Whole-chain revocation combined with the cache-only provider flag means revocation
            // data is taken from the local cache rather than fetched.
            winTrustData.RevocationChecks = RevocationChecks.WTD_REVOKE_WHOLECHAIN;
            winTrustData.dwProvFlags = ProviderFlags.WTD_REVOCATION_CHECK_CHAIN | ProviderFlags.WTD_CACHE_ONLY_URL_RETRIEVAL;
            winTrustData.pwszURLReference = null;
            // VERIFY opens state that must later be closed with CLOSE in FreeWinTrustData.
            winTrustData.StateAction = StateAction.WTD_STATEACTION_VERIFY;
            winTrustData.hWVTStateData = IntPtr.Zero;

            if (Environment.OSVersion.Version >= new Version(6, 2, 0, 0))
            {
                // As Windows 8, in order to verify the secondary signatures, we have to specify the index.
                // https://blogs.msdn.microsoft.com/windowsmobile/2012/11/29/code-signing-enhancements-in-wintrust-in-windows-8/
                var flags = SignatureSettingsFlags.WSS_VERIFY_SPECIFIC | SignatureSettingsFlags.WSS_GET_SECONDARY_SIG_COUNT;
                var settings = new WINTRUST_SIGNATURE_SETTINGS();
                settings.cbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_SIGNATURE_SETTINGS));
                // 0 is the primary signature; 1 up to cSecondarySigs are the secondary signatures.
                settings.dwIndex = signatureIndex;
                settings.dwFlags = flags;
                // These are outputs the API fills in, so they start at zero.
                settings.cSecondarySigs = 0;
                settings.dwVerifiedSigIndex = 0;
                settings.pCryptoPolicy = IntPtr.Zero;
                winTrustData.pSignatureSettings = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_SIGNATURE_SETTINGS)));
                Marshal.StructureToPtr(settings, winTrustData.pSignatureSettings, false);
            }
            else
            {
                // A zero pointer sends no signature settings; VerifyAll treats that case as a
                // single signature.
                winTrustData.pSignatureSettings = IntPtr.Zero;
            }

            return winTrustData;
        }

        /// <summary>
        /// Receives a copy of the struct, so setting StateAction here leaves the caller's value
        /// alone. The copy still carries the hWVTStateData written by the verify call, and the
        /// return code of the close call is ignored so cleanup always continues.
        /// </summary>
        private static void FreeWinTrustData(WINTRUST_DATA winTrustData)
        {
            var action = ActionGenericVerifyV2;
            winTrustData.StateAction = StateAction.WTD_STATEACTION_CLOSE;
            WinVerifyTrust(INVALID_HANDLE_VALUE, ref action, ref winTrustData);

            if (winTrustData.pFile != IntPtr.Zero)
            {
                // DestroyStructure releases the native file-path string that StructureToPtr
                // allocated, and only then is the block freed.
                Marshal.DestroyStructure(winTrustData.pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(winTrustData.pFile);
            }
            if (winTrustData.pSignatureSettings != IntPtr.Zero)
            {
                // The settings are read back so that any policy block attached through
                // pCryptoPolicy can be freed before the settings block itself.
                var settings = (WINTRUST_SIGNATURE_SETTINGS)Marshal.PtrToStructure(winTrustData.pSignatureSettings, typeof(WINTRUST_SIGNATURE_SETTINGS));
                if (settings.pCryptoPolicy != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(settings.pCryptoPolicy, typeof(CERT_STRONG_SIGN_PARA));
                    Marshal.FreeHGlobal(settings.pCryptoPolicy);
                }
                Marshal.DestroyStructure(winTrustData.pSignatureSettings, typeof(WINTRUST_SIGNATURE_SETTINGS));
                Marshal.FreeHGlobal(winTrustData.pSignatureSettings);
            }
        }
        #endregion
    }
}

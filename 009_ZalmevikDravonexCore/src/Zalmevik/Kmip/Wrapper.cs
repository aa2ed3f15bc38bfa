/*
 * Declares the managed view of a native key-management client library: P/Invoke entry points into
 * one DLL, plus enums and structs whose layout must match what that library reads and writes. The
 * I_C_ lifecycle calls report an I_T_ErrorCode, while the I_KC_ operations return an I_KS_Result
 * status and reason. Callers keep the handles: a session from I_C_OpenSession and lists from
 * I_KC_CreateAttributeList flow into each operation, and pointers the library returns go back to a
 * matching free call. Tagged structs put a type field at offset 0 and overlay payloads from offset
 * 8, so the tag picks the meaningful field.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Zalmevik.Kmip
{
    /// <summary>
    /// Holds no state of its own: besides two private constants it has only extern declarations and
    /// nested types, so every call goes straight to the native library and the caller owns each
    /// handle, list and returned pointer, pairing every open or create with its close, delete or
    /// free.
    /// </summary>
    public static class Wrapper
    {
        private const int I_KT_RESET_OUTPUT_LIST = 1;
        private const int I_KT_RESET_ALL_OPERATIONS = 2;

        /// <summary>
        /// All imports name the same DLL with ANSI strings and the stdcall convention; the
        /// convention matters only in 32-bit processes, since 64-bit Windows has a single
        /// convention and the runtime ignores the setting there. mode is passed as a plain int and
        /// path as a temporary ANSI copy that exists only for the duration of the call.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_T_ErrorCode I_C_Initialize(int mode, string path);

        /// <summary>
        /// session is passed by reference, so the native side writes the new handle into the
        /// caller's own IntPtr variable; that value is what the later operations and
        /// I_C_CloseSession take. user and password are converted to ANSI text for this call only.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_T_ErrorCode I_C_OpenSession(ref IntPtr session, int mode, string user, string password);

        /// <summary>
        /// Declared to return IntPtr rather than string so the marshaller neither converts nor
        /// frees the buffer; with a string return type the runtime would release the native memory
        /// with CoTaskMemFree after copying it. Read the message with Marshal.PtrToStringAnsi,
        /// which returns null for IntPtr.Zero.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr I_C_GetErrorString(I_T_ErrorCode rc);

        /// <summary>
        /// The handle goes in by value, so the caller's variable still holds the old pointer after
        /// closing; resetting it to IntPtr.Zero keeps a closed handle from being passed to a later
        /// operation.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_T_ErrorCode I_C_CloseSession(IntPtr session);

        /// <summary>
        /// Takes no arguments, so whatever it tears down is library-wide rather than tied to one
        /// session; like I_C_Initialize it reports an I_T_ErrorCode, where I_E_OK (0) means
        /// success.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_T_ErrorCode I_C_Fini();

        /// <summary>
        /// The new list handle comes back through the ref parameter, in the same way as the session
        /// handle; keep it for the add, retrieve, clear and delete calls and for the operations
        /// that take an attributeList. templateName_p is sent as ANSI text.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_CreateAttributeList(ref IntPtr attributeList_p, string templateName_p);

        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_ClearAttributeList(IntPtr attributeList);

        /// <summary>
        /// List handles are taken by value, so neither clearing nor deleting can reset the caller's
        /// copy; after deletion the variable should be set to IntPtr.Zero so the deleted list is
        /// not passed again.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_DeleteAttributeList(IntPtr attributeList);

        /// <summary>
        /// attribute_p passes the address of the caller's I_KS_Attribute. attributeName and any
        /// pointer inside attributeValue point to memory the caller allocated, for example with
        /// Marshal.StringToHGlobalAnsi, and nothing in this declaration frees it; release it with
        /// Marshal.FreeHGlobal once the library no longer needs it. Set attributeValue.valueType_t
        /// to match the payload field written at offset 8, since that tag is the only field telling
        /// which overlaid payload is filled.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_AddToAttributeList(IntPtr attributeList, ref I_KS_Attribute attribute_p);

        /// <summary>
        /// Unlike the list-building calls it takes a session handle first; attributes carries one
        /// attribute name as ANSI text and index, an int like the index field of
        /// I_KS_AttributeValue, chooses an instance of it.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_DeleteAttribute(IntPtr session_handle, IntPtr attributeList, string attributes, int index);

        /// <summary>
        /// Both results are written by the native side: attribute_ppp receives a native address
        /// that the marshaller copies as a bare value and never frees, and count gives how many
        /// entries it covers. Check count before reading through the pointer; with a count of 0
        /// there is nothing behind it to read.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_RetrieveFromAttributeList(IntPtr attributeList, string attributeName_p, out IntPtr attribute_ppp, out uint count);

        /// <summary>
        /// Returns a bare uint rather than I_T_ErrorCode or I_KS_Result, so its result is not read
        /// through either status type; the pointer goes in by value and the caller's copy is left
        /// unchanged.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint I_C_Free(IntPtr p);

        /// <summary>
        /// object_p passes the address of an I_KS_Object. Its objectType_t tag decides which
        /// overlay the native side should read: one of the key blocks at offset 8, secretDataType
        /// at 8 with SDkeyBlock_s at 16, or certFormat at 8 with keyBytes_s at 16. Byte buffers
        /// referenced through an I_KS_ByteString stay owned by the caller, and the attributes for
        /// the new object travel in attributeList.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_Register(IntPtr session, IntPtr attributeList, ref I_KS_Object object_p);

        /// <summary>
        /// AddAttribute, ModifyAttribute and Destroy share one shape, a handle followed by an
        /// attribute list, so every request detail has to be placed in the list beforehand and the
        /// same list-building code serves all three.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_AddAttribute(IntPtr handle, IntPtr attributeList);

        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_ModifyAttribute(IntPtr handle, IntPtr attributeList);

        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_Destroy(IntPtr handle, IntPtr attributeList);

        /// <summary>
        /// getRequest_p is a one-field struct naming the wanted key format, for example
        /// I_KT_KeyFormat_Raw (1). object_pp receives a native address that the marshaller copies
        /// as a bare value and never frees; I_KC_FreeManagedObject is the release call declared for
        /// that kind of pointer, and the pointer must not be read after it.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_Get(IntPtr handle, IntPtr attributeList, ref I_KS_GetRequest getRequest_p, out IntPtr object_pp);

        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_FreeManagedObject(IntPtr object_p);

        /// <summary>
        /// attributes marshals as a temporary array of ANSI string pointers built for this call,
        /// while attributeCount is sent on its own; it must not exceed attributes.Length, or the
        /// native side would read past the array. For a two-name array pass 2.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_GetAttributes(IntPtr handle, IntPtr attributeList, string[] attributes, uint attributeCount);

        /// <summary>
        /// attrNameList_pp receives a native pointer that the marshaller never frees;
        /// I_KC_FreeAttributeNameList is the call declared to release it.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_GetAttributesList(IntPtr handle, IntPtr attributeList, out IntPtr attrNameList_pp);

        /// <summary>
        /// storageMask takes I_KT_StorageStatusMask, whose values 1 and 2 are distinct bits, so
        /// Online | Archival gives 3. maxItems is a uint passed by value, and uniqueIdentifiers_pp
        /// receives a native pointer that I_KC_FreeUniqueIdentifiers is declared to release.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_Locate(IntPtr handle, I_KT_StorageStatusMask storageMask, IntPtr attributeList, out IntPtr uniqueIdentifiers_pp, uint maxItems);

        /// <summary>
        /// The free calls take their pointer by value and cannot clear the caller's variable;
        /// setting it to IntPtr.Zero afterwards stops a second free or a later read of released
        /// memory.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_FreeUniqueIdentifiers(IntPtr uniqueIdentifiers_p);

        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_FreeAttributeNameList(IntPtr attrNameList_p);

        /// <summary>
        /// queryFunctions marshals as an array of 4-byte ints, the enum's underlying type, and
        /// functionsCount is sent separately, so it must match the array length: {
        /// I_KT_QueryFunction_Operations, I_KT_QueryFunction_Objects } needs 2. queryResponse_pp
        /// receives native memory released through I_KC_FreeQueryResponse.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_Query(IntPtr handle, I_KT_QueryFunction[] queryFunctions, uint functionsCount, out IntPtr queryResponse_pp);

        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_FreeQueryResponse(IntPtr queryResponse_p);

        /// <summary>
        /// I_KS_Element is passed by value, so the native side receives a copy of its tag and
        /// value; any pointer inside that copy still refers to the original native memory.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern I_KS_Result I_KC_FreeElement(I_KS_Element element);

        /// <summary>
        /// Both lookups take the whole I_KS_Result by value and return a pointer to native ANSI
        /// text that the marshaller leaves alone; convert it with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr I_KC_GetResultReasonString(I_KS_Result result);

        [DllImport("ingicapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr I_KC_GetResultStatusString(I_KS_Result result);

        /// <summary>
        /// Numbered 1 through 10 with no zero member, so default(ArgumentType) is 0 and matches no
        /// name.
        /// </summary>
        public enum ArgumentType
        {
            I_KT_Agr_AttributeList = 1,
            I_KT_Agr_Object = 2,
            I_KT_Agr_ObjectType = 3,
            I_KT_Agr_GetRequest = 4,
            I_KT_Agr_StorageStatusMask = 5,
            I_KT_Agr_QueryFunction = 6,
            I_KT_Agr_QueryResponse = 7,
            I_KT_Agr_UnsignedInt = 8,
            I_KT_Agr_AsciiString = 9,
            I_KT_Agr_AsciiStringList = 10
        }

        /// <summary>
        /// Values run 1 to 15. I_KS_Attribute.attributeName is declared as an IntPtr, not this
        /// enum, so these numbers are not written into that struct directly.
        /// </summary>
        public enum I_KT_AttributeName
        {
            I_KT_AttributeName_UniqueIdentifier = 1,
            I_KT_AttributeName_Name = 2,
            I_KT_AttributeName_CryptographicAlgorithm = 3,
            I_KT_AttributeName_CryptographicLength = 4,
            I_KT_AttributeName_ObjectType = 5,
            I_KT_AttributeName_CustomAttribute = 6,
            I_KT_AttributeName_ContactInformation = 7,
            I_KT_AttributeName_Digest = 8,
            I_KT_AttributeName_ObjectGroup = 9,
            I_KT_AttributeName_InitialDate = 10,
            I_KT_AttributeName_ApplicationSpecificInfo = 11,
            I_KT_AttributeName_Link = 12,
            I_KT_AttributeName_CertificateIdentifier = 13,
            I_KT_AttributeName_CertificateIssuer = 14,
            I_KT_AttributeName_CertificateSubject = 15,
        };

        /// <summary>
        /// Tag stored in I_KS_AttributeValue.valueType_t. The names pair with the overlaid fields
        /// at offset 8: TextString (0) with textStringVal_p, Integer (1) with integerVal, Enum (2)
        /// with enumVal, DateTime (5) with dateTimeVal and each _S member with the like-named
        /// field, such as Digest_S (4) with digest_s. A zero-filled value therefore reads as
        /// TextString with a null pointer.
        /// </summary>
        public enum I_KT_AttributeValueType
        {
            I_KT_AttributeValueType_TextString = 0,
            I_KT_AttributeValueType_Integer = 1,
            I_KT_AttributeValueType_Enum = 2,
            I_KT_AttributeValueType_Name_S = 3,
            I_KT_AttributeValueType_Digest_S = 4,
            I_KT_AttributeValueType_DateTime = 5,
            I_KT_AttributeValueType_Custom_S = 6,
            I_KT_AttributeValueType_ApplicationSpecificInfo_S = 7,
            I_KT_AttributeValueType_Link_S = 8,
            I_KT_AttributeValueType_CertificateIdentifier_S = 9,
            I_KT_AttributeValueType_CertificateIssuer_S = 10,
            I_KT_AttributeValueType_CertificateSubject_S = 11
        }

        /// <summary>
        /// Three values starting at 1, so the zero default of this type names no option.
        /// </summary>
        public enum BatchErrorOption
        {
            I_KT_Batch_Continue = 1,
            I_KT_Batch_Stop = 2,
            I_KT_Batch_Undo = 3
        }

        /// <summary>
        /// The ordinary states are positive while I_KT_FATALERROR is -1, so a sign test separates
        /// the fatal case from every other status; 0 is not a member.
        /// </summary>
        public enum BatchStatus
        {
            I_KT_BatchEmpty = 1,
            I_KT_BatchReady = 2,
            I_KT_BatchExecuteSuccess = 3,
            I_KT_BatchExecuteFailed = 4,
            I_KT_BatchError = 5,
            I_KT_FATALERROR = -1
        }

        /// <summary>
        /// Contiguous from 0 to 17 with I_KT_Mode_None at 0, so a zeroed field of this type reads
        /// as None.
        /// </summary>
        public enum I_KT_BlockCipherMode
        {
            I_KT_Mode_None = 0,
            I_KT_Mode_CBC = 1,
            I_KT_Mode_ECB = 2,
            I_KT_Mode_PCBC = 3,
            I_KT_Mode_CFB = 4,
            I_KT_Mode_OFB = 5,
            I_KT_Mode_CTR = 6,
            I_KT_Mode_CMAC = 7,
            I_KT_Mode_CCM = 8,
            I_KT_Mode_GCM = 9,
            I_KT_Mode_CBCMAC = 10,
            I_KT_Mode_XTS = 11,
            I_KT_Mode_AESKeyWrapPadding = 12,
            I_KT_Mode_NISTKeyWrap = 13,
            I_KT_Mode_X9102_AESKW = 14,
            I_KT_Mode_X9102_TDKW = 15,
            I_KT_Mode_X9102_AKW1 = 16,
            I_KT_Mode_X9102_AKW2 = 17,
        }

        /// <summary>
        /// Starts at 1; the value is placed in I_KS_Object.certFormat at offset 8, where a zeroed
        /// object would hold 0, which is not a member.
        /// </summary>
        public enum I_KT_CertificateFormat
        {
            I_KT_CertificateFormat_X509 = 1,
            I_KT_CertificateFormat_PGP = 2,
        };

        /// <summary>
        /// Two native pointers, 16 bytes on 64-bit, overlaid at offset 8 of I_KS_AttributeValue as
        /// asi_s.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_ApplicationSpecificInformation
        {
            public IntPtr namespace_p;
            public IntPtr data_p;
        };

        /// <summary>
        /// On 64-bit, attributeName fills the first 8 bytes and attributeValue starts at offset 8
        /// because it contains pointers, giving 40 bytes in all (8 + 32). attributeName points to
        /// the name in native memory supplied by whoever built the struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_Attribute
        {
            public IntPtr attributeName;
            public I_KS_AttributeValue attributeValue;
        };

        /// <summary>
        /// Layout on 64-bit: byteString_s takes 16 bytes (an 8-byte pointer, a 4-byte length and 4
        /// bytes of padding), algo_t follows at 16, and the total rounds up to 24, the largest
        /// payload overlaid in I_KS_AttributeValue.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_AttributeDigest
        {
            public I_KS_ByteString byteString_s;
            public I_KT_HashingAlgorithm algo_t;
        };

        /// <summary>
        /// name_p points to the name text in native memory and nameType_t tags it as text or URI;
        /// 16 bytes on 64-bit with padding after the 4-byte enum.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_AttributeName
        {
            public IntPtr name_p;
            public I_KT_NameType nameType_t;
        };

        /// <summary>
        /// A native pointer plus a count of entries behind it; marshalling the struct copies only
        /// the address, so the entries stay in native memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_AttributeNameList
        {
            public IntPtr attrlistname_pp;
            public uint count;
        };

        /// <summary>
        /// Explicit layout fixes the offsets on every platform: the tag at 0, index at 4, and all
        /// payload fields at 8. On 64-bit the largest payload, digest_s, is 24 bytes, so the struct
        /// is 32 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct I_KS_AttributeValue
        {
            /// <summary>
            /// Must agree with whichever field at offset 8 was written; reading a different
            /// overlaid field reinterprets the same bytes.
            /// </summary>
            [FieldOffset(0)] public I_KT_AttributeValueType valueType_t;
            /// <summary>
            /// Fills the 4 bytes between the tag and the 8-aligned payload, so it adds nothing to
            /// the size.
            /// </summary>
            [FieldOffset(4)] public Int32 index;
            /// <summary>
            /// Every field from here shares offset 8, so writing one overwrites the others: setting
            /// integerVal to 5 replaces the low 4 bytes of textStringVal_p, and a pointer set
            /// earlier no longer holds its address. Only the field matching valueType_t is
            /// meaningful.
            /// </summary>
            [FieldOffset(8)] public IntPtr textStringVal_p;
            [FieldOffset(8)] public UInt32 enumVal;
            [FieldOffset(8)] public Int32 integerVal;
            [FieldOffset(8)] public I_KS_AttributeName name_s;
            [FieldOffset(8)] public I_KS_AttributeDigest digest_s;
            /// <summary>
            /// Only 4 bytes wide, like integerVal and enumVal, so on 64-bit it uses the first half
            /// of the 8-byte slot.
            /// </summary>
            [FieldOffset(8)] public UInt32 dateTimeVal;
            [FieldOffset(8)] public IntPtr custom_s;
            [FieldOffset(8)] public I_KS_ApplicationSpecificInformation asi_s;
            [FieldOffset(8)] public I_KS_Link link_s;
            [FieldOffset(8)] public I_KS_CertificateIdentifier cert_id_s;
            [FieldOffset(8)] public I_KS_CertificateIssuer cert_iss_s;
            [FieldOffset(8)] public I_KS_CertificateSubject cert_subj_s;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        private struct _I_KS_AsciiString
        {
            private IntPtr pbStr;
            private UInt32 size;
        }

        /// <summary>
        /// A pointer plus its length; the struct carries only the address, so the bytes it points
        /// at stay wherever the caller or library put them and must remain allocated while in use.
        /// On 64-bit, 4 bytes of padding follow byteStringLen, making it 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_ByteString
        {
            public IntPtr byteString_p;
            public uint byteStringLen;
        }

        /// <summary>
        /// Same two-pointer shape as I_KS_CertificateIssuer and I_KS_CertificateSubject, each 16
        /// bytes on 64-bit and overlaid at offset 8 of I_KS_AttributeValue.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_CertificateIdentifier
        {
            public IntPtr issuer_p;
            public IntPtr sernum_p;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_CertificateIssuer
        {
            public IntPtr dist_name_p;
            public IntPtr alt_name_p;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_CertificateSubject
        {
            public IntPtr dist_name_p;
            public IntPtr alt_name_p;
        };

        /// <summary>
        /// tag and value_s are private and have no constructor or setter, so managed code cannot
        /// fill an element; instances hold either zeros or bytes copied from native memory, for
        /// example through Marshal.PtrToStructure. On 64-bit value_s starts at 8 because its
        /// pointer fields need 8-byte alignment.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_Element
        {
            UInt32 tag;
            I_KS_ValueStruct value_s;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_GetRequest
        {
            public I_KT_KeyFormat keyFormat_t;
        };

        /// <summary>
        /// On 64-bit the four 4-byte fields sit at offsets 0, 4, 8 and 12, and keyBytes_s starts at
        /// 16, for 32 bytes in all. keyBytes_s only carries the address and length of key material
        /// held elsewhere.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_KeyBlock
        {
            public I_KT_KeyFormat keyFormat_t;
            /// <summary>
            /// The zero default is not a member of I_KT_KeyCompressionType, whose None is -1, so a
            /// block built from default(I_KS_KeyBlock) needs this set explicitly to mean no
            /// compression.
            /// </summary>
            public I_KT_KeyCompressionType keyCompress_t;
            public I_KT_CryptographicAlgorithm keyAlgo_t;
            public uint keyLength;
            public I_KS_ByteString keyBytes_s;
        };

        /// <summary>
        /// linktype_t is 4 bytes and is padded to 8 so the pointer is aligned, making the struct 16
        /// bytes on 64-bit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_Link
        {
            public I_KT_LinkType linktype_t;
            public IntPtr uniqueIdentifiers_p;
        };

        /// <summary>
        /// A tagged overlay like I_KS_AttributeValue: objectType_t at 0 selects which of the
        /// overlapping fields is meaningful. On 64-bit the furthest-reaching overlay, SDkeyBlock_s
        /// at 16 with 32 bytes, sets the size at 48.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct I_KS_Object
        {
            [FieldOffset(0)] public I_KT_ObjectType objectType_t;
            /// <summary>
            /// keyBlock1_s, keyBlock3_s and keyBlock4_s all start at 8 and are the same 32 bytes,
            /// so writing any of them rewrites the others.
            /// </summary>
            [FieldOffset(8)] public I_KS_KeyBlock keyBlock1_s;
            /// <summary>
            /// Also at 8, overlapping the keyFormat_t of the key blocks above; it pairs with
            /// SDkeyBlock_s at 16, which overlaps those key blocks from offset 16 onward.
            /// </summary>
            [FieldOffset(8)] public I_KT_SecretData secretDataType;
            [FieldOffset(16)] public I_KS_KeyBlock SDkeyBlock_s;
            [FieldOffset(8)] public I_KS_KeyBlock keyBlock3_s;
            [FieldOffset(8)] public I_KS_KeyBlock keyBlock4_s;
            /// <summary>
            /// certFormat shares offset 8 with secretDataType, and keyBytes_s at 16 covers the same
            /// 16 bytes as the start of SDkeyBlock_s, so a certificate and secret data cannot be
            /// described in one object at the same time.
            /// </summary>
            [FieldOffset(8)] public I_KT_CertificateFormat certFormat;
            [FieldOffset(16)] public I_KS_ByteString keyBytes_s;
        };

        /// <summary>
        /// On 64-bit each 4-byte count is followed by 4 bytes of padding before the next pointer:
        /// operation_p 0, operationsCount 8, objectType_p 16, objectTypeCount 24, then the three
        /// pointers at 32, 40 and 48 and applicationNamespaceCount at 56, for 64 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_QueryResponse
        {
            public IntPtr operation_p;
            public uint operationsCount;
            public IntPtr objectType_p;
            public uint objectTypeCount;
            public IntPtr vendorIdentification_p;
            public IntPtr serverInformationElements_p;
            public IntPtr applicationNamespace_pp;
            public uint applicationNamespaceCount;
        };

        /// <summary>
        /// Returned by value as two 4-byte fields. A call succeeded when status equals
        /// I_KT_ResultStatus_Success (0); reason adds detail, and the pair can be turned into text
        /// with I_KC_GetResultStatusString and I_KC_GetResultReasonString.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_Result
        {
            public I_KT_ResultStatus status;
            public I_KT_ResultReason reason;
        };

        /// <summary>
        /// Another pointer-and-count pair; count tells how many entries lie behind
        /// uniqueIdentifiers_pp in native memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct I_KS_UniqueIdentifiers
        {
            public IntPtr uniqueIdentifiers_pp;
            public uint count;
        };

        /// <summary>
        /// Same tagged scheme: type at 0 selects which field at 8 holds the value. longIntegerVal
        /// needs 8-byte alignment, and byteString_s and bigIntegerVal_s are the widest at 16 bytes
        /// on 64-bit, so the struct is 24 bytes. boolVal marshals as a 4-byte value by default.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct I_KS_ValueStruct
        {
            [FieldOffset(0)] private I_KT_ValueType type;
            [FieldOffset(8)] private int integerVal;
            [FieldOffset(8)] private Int64 longIntegerVal;
            [FieldOffset(8)] private int enumVal;
            [FieldOffset(8)] private Boolean boolVal;
            [FieldOffset(8)] private IntPtr textStringVal_p;
            [FieldOffset(8)] private I_KS_ByteString byteString_s;
            [FieldOffset(8)] private int dateTimeVal;
            [FieldOffset(8)] private int intervalVal;
            [FieldOffset(8)] private I_KS_ByteString bigIntegerVal_s;
        }

        /// <summary>
        /// Backed by uint; the field is still 4 bytes wide, so the choice of uint over int changes
        /// no struct offsets, such as keyAlgo_t at 8 in I_KS_KeyBlock.
        /// </summary>
        public enum I_KT_CryptographicAlgorithm : uint
        {
            I_KT_CryptographicAlgorithm_None = 0,
            I_KT_CryptographicAlgorithm_DES = 1,
            I_KT_CryptographicAlgorithm_3DES = 2,
            I_KT_CryptographicAlgorithm_AES = 3,
            I_KT_CryptographicAlgorithm_RSA = 4,
            I_KT_CryptographicAlgorithm_DSA = 5,
            I_KT_CryptographicAlgorithm_ECDSA = 6,
            I_KT_CryptographicAlgorithm_HMACSHA1 = 7,
            I_KT_CryptographicAlgorithm_HMACSHA224 = 8,
            I_KT_CryptographicAlgorithm_HMACSHA256 = 9,
            I_KT_CryptographicAlgorithm_HMACSHA384 = 10,
            I_KT_CryptographicAlgorithm_HMACSHA512 = 11,
            I_KT_CryptographicAlgorithm_HMACMD5 = 12,
            I_KT_CryptographicAlgorithm_DH = 13,
            I_KT_CryptographicAlgorithm_ECDH = 14,
            I_KT_CryptographicAlgorithm_ECMQV = 15
        }

        /// <summary>
        /// Each member is a distinct power of two from 1 up to 524288 (2^19), so members combine
        /// with |: Encrypt | Decrypt gives 4 + 8 = 12, and Sign | Verify | Encrypt gives 7. With
        /// [Flags], ToString on 12 lists both names.
        /// </summary>
        [Flags]
        public enum I_KT_CryptographicUsageMask
        {
            I_KT_CryptographicUsageMask_None = 0,
            I_KT_CryptographicUsageMask_Sign = 1,
            I_KT_CryptographicUsageMask_Verify = 2,
            I_KT_CryptographicUsageMask_Encrypt = 4,
            I_KT_CryptographicUsageMask_Decrypt = 8,
            I_KT_CryptographicUsageMask_WrapKey = 16,
            I_KT_CryptographicUsageMask_UnwrapKey = 32,
            I_KT_CryptographicUsageMask_Export = 64,
            I_KT_CryptographicUsageMask_MACGenerate = 128,
            I_KT_CryptographicUsageMask_MACVerify = 256,
            I_KT_CryptographicUsageMask_DeriveKey = 512,
            I_KT_CryptographicUsageMask_ContentCommitment = 1024,
            I_KT_CryptographicUsageMask_KeyAgreement = 2048,
            I_KT_CryptographicUsageMask_CertSign = 4096,
            I_KT_CryptographicUsageMask_CRLSign = 8192,
            I_KT_CryptographicUsageMask_GenearteCryptogram = 16384,
            I_KT_CryptographicUsageMask_VerifyCryptogram = 32768,
            I_KT_CryptographicUsageMask_TranslateEncrypt = 65536,
            I_KT_CryptographicUsageMask_TranslateDecrypt = 131072,
            I_KT_CryptographicUsageMask_TranslateWrap = 262144,
            I_KT_CryptographicUsageMask_TranslateUnwrap = 524288
        }

        /// <summary>
        /// Stored in I_KS_AttributeDigest.algo_t; 0 is None, so a zeroed digest names no hash
        /// algorithm.
        /// </summary>
        public enum I_KT_HashingAlgorithm
        {
            I_KT_Hash_None = 0,
            I_KT_Hash_MD2 = 1,
            I_KT_Hash_MD4 = 2,
            I_KT_Hash_MD5 = 3,
            I_KT_Hash_SHA1 = 4,
            I_KT_Hash_SHA224 = 5,
            I_KT_Hash_SHA256 = 6,
            I_KT_Hash_SHA384 = 7,
            I_KT_Hash_SHA512 = 8
        }

        /// <summary>
        /// The named compression codes run from 1 to 4, with None placed at -1 instead of 0.
        /// </summary>
        public enum I_KT_KeyCompressionType
        {
            I_KT_KeyCompressionType_None = -1,
            I_KT_KeyCompressionType_ECPubKey_Uncompressed = 1,
            I_KT_KeyCompressionType_ECPubKey_CompressedPrime = 2,
            I_KT_KeyCompressionType_ECPubKey_CompressedChar2 = 3,
            I_KT_KeyCompressionType_ECPubKey_Hybrid = 4
        }

        /// <summary>
        /// Backed by uint and used both in I_KS_GetRequest and in I_KS_KeyBlock.keyFormat_t; values
        /// run contiguously from 0 (None) to 19.
        /// </summary>
        public enum I_KT_KeyFormat : uint
        {
            I_KT_KeyFormat_None = 0,
            I_KT_KeyFormat_Raw = 1,
            I_KT_KeyFormat_Opaque = 2,
            I_KT_KeyFormat_PKCS1 = 3,
            I_KT_KeyFormat_PKCS8 = 4,
            I_KT_KeyFormat_X509 = 5,
            I_KT_KeyFormat_ECPrivateKey = 6,
            I_KT_KeyFormat_TransparentSymmetricKey = 7,
            I_KT_KeyFormat_TransparentDSAPrivateKey = 8,
            I_KT_KeyFormat_TransparentDSAPublicKey = 9,
            I_KT_KeyFormat_TransparentRSAPrivateKey = 10,
            I_KT_KeyFormat_TransparentRSAPublicKey = 11,
            I_KT_KeyFormat_TransparentDHPrivateKey = 12,
            I_KT_KeyFormat_TransparentDHPublicKey = 13,
            I_KT_KeyFormat_TransparentECDSAPrivateKey = 14,
            I_KT_KeyFormat_TransparentECDSAPublicKey = 15,
            I_KT_KeyFormat_TransparentECDHPrivateKey = 16,
            I_KT_KeyFormat_TransparentECDHPublicKey = 17,
            I_KT_KeyFormat_TransparentECMQVPrivateKey = 18,
            I_KT_KeyFormat_TransparentECMQVPublicKey = 19
        }

        /// <summary>
        /// Values start at 0x101 (257) and run to 0x107 (263); they are stored in
        /// I_KS_Link.linktype_t, so a zeroed link holds 0, which is not a member.
        /// </summary>
        public enum I_KT_LinkType
        {
            I_KT_Certificate_Link = 0x101,
            I_KT_PublicKey_Link = 0x102,
            I_KT_PrivateKey_Link = 0x103,
            I_KT_DerivationBaseObject_Link = 0x104,
            I_KT_DerivedKey_Link = 0x105,
            I_KT_ReplacementObject_Link = 0x106,
            I_KT_ReplacedObject_Link = 0x107
        }

        /// <summary>
        /// Tag for I_KS_AttributeName.nameType_t; 1 marks text and 2 a URI.
        /// </summary>
        public enum I_KT_NameType
        {
            I_KT_NameType_None = 0,
            I_KT_NameType_Text = 1,
            I_KT_NameType_URI = 2
        }

        /// <summary>
        /// Tag for I_KS_Object.objectType_t, read before any of the overlaid fields; None (0) is
        /// what a zeroed object carries.
        /// </summary>
        public enum I_KT_ObjectType
        {
            I_KT_ObjectType_None = 0,
            I_KT_ObjectType_Certificate = 1,
            I_KT_ObjectType_SymmetricKey = 2,
            I_KT_ObjectType_PublicKey = 3,
            I_KT_ObjectType_PrivateKey = 4,
            I_KT_ObjectType_SplitKey = 5,
            I_KT_ObjectType_Template = 6,
            I_KT_ObjectType_SecretData = 7,
            I_KT_ObjectType_OpaqueObject = 8
        }

        public enum I_KT_OpaqueDataType
        {
            I_KT_OpaqueDataType_None = 0
        }

        /// <summary>
        /// Runs 0 to 28 without gaps.
        /// </summary>
        public enum I_KT_Operation
        {
            I_KT_Operation_None = 0,
            I_KT_Operation_Create = 1,
            I_KT_Operation_CreateKeyPair = 2,
            I_KT_Operation_Register = 3,
            I_KT_Operation_ReKey = 4,
            I_KT_Operation_DeriveKey = 5,
            I_KT_Operation_Certify = 6,
            I_KT_Operation_ReCertify = 7,
            I_KT_Operation_Locate = 8,
            I_KT_Operation_Check = 9,
            I_KT_Operation_Get = 10,
            I_KT_Operation_GetAttributes = 11,
            I_KT_Operation_GetAttributesList = 12,
            I_KT_Operation_AddAttribute = 13,
            I_KT_Operation_ModifyAttribute = 14,
            I_KT_Operation_DeleteAttribute = 15,
            I_KT_Operation_ObtainLease = 16,
            I_KT_Operation_GetUsageAllocation = 17,
            I_KT_Operation_Activate = 18,
            I_KT_Operation_Revoke = 19,
            I_KT_Operation_Destroy = 20,
            I_KT_Operation_Archive = 21,
            I_KT_Operation_Recover = 22,
            I_KT_Operation_Validate = 23,
            I_KT_Operation_Query = 24,
            I_KT_Operation_Cancel = 25,
            I_KT_Operation_Poll = 26,
            I_KT_Operation_Notify = 27,
            I_KT_Operation_Put = 28
        }

        /// <summary>
        /// Each of its twelve members, None included, has the same number as the like-named member
        /// of I_KT_Operation, for example Get at 10 and Query at 24, so an int cast between the two
        /// enums keeps the meaning for these values.
        /// </summary>
        public enum I_KT_OperationCode
        {
            I_KT_Operation_Code_None = 0,
            I_KT_Operation_Code_Create = 1,
            I_KT_Operation_Code_Register = 3,
            I_KT_Operation_Code_Locate = 8,
            I_KT_Operation_Code_Get = 10,
            I_KT_Operation_Code_GetAttributes = 11,
            I_KT_Operation_Code_GetAttributesList = 12,
            I_KT_Operation_Code_AddAttribute = 13,
            I_KT_Operation_Code_ModifyAttribute = 14,
            I_KT_Operation_Code_DeleteAttribute = 15,
            I_KT_Operation_Code_Destroy = 20,
            I_KT_Operation_Code_Query = 24
        }

        /// <summary>
        /// None is 1, not 0, so a zero value names no padding; set it explicitly.
        /// </summary>
        public enum I_KT_Padding
        {
            I_KT_Padding_None = 1,
            I_KT_Padding_OAEP = 2,
            I_KT_Padding_PKCS5 = 3,
            I_KT_Padding_SSL3 = 4,
            I_KT_Padding_Zeros = 5,
            I_KT_Padding_ANSI_X923 = 6,
            I_KT_Padding_ISO_10126 = 7,
            I_KT_Padding_PKCS1_v15 = 8,
            I_KT_Padding_X931 = 9,
            I_KT_Padding_PSS = 10
        }

        /// <summary>
        /// Elements of the array passed to I_KC_Query; None is 0.
        /// </summary>
        public enum I_KT_QueryFunction
        {
            I_KT_QueryFunction_None = 0,
            I_KT_QueryFunction_Operations = 1,
            I_KT_QueryFunction_Objects = 2,
            I_KT_QueryFunction_ServerInformation = 3,
            I_KT_QueryFunction_ApplicationNameSpaces = 4
        }

        /// <summary>
        /// Backed by uint because several values, from 0x80000000 (2147483648) upward, exceed
        /// int.MaxValue and would not compile as int constants. The values up to 0x11 plus 0x100
        /// form one range; those with the top bit set form another, where for example
        /// OperationNotSupprted (0x80000005) differs from OperationNotSupported (0x05) only by that
        /// bit.
        /// </summary>
        public enum I_KT_ResultReason : uint
        {
            I_KT_ResultReason_NoError = 0x00,
            I_KT_ResultReason_ItemNotFound = 0x01,
            I_KT_ResultReason_ResponseTooLarge = 0x02,
            I_KT_ResultReason_AuthenticationNotSuccessful = 0x03,
            I_KT_ResultReason_InvalidMessage = 0x04,
            I_KT_ResultReason_OperationNotSupported = 0x05,
            I_KT_ResultReason_MissingData = 0x06,
            I_KT_ResultReason_InvalidField = 0x07,
            I_KT_ResultReason_FeatureNotSupported = 0x08,
            I_KT_ResultReason_OperationCanceledByRequester = 0x09,
            I_KT_ResultReason_CryptographicFailure = 0x0A,
            I_KT_ResultReason_IllegalOperation = 0x0B,
            I_KT_ResultReason_PermissionDenied = 0x0C,
            I_KT_ResultReason_ObjectArchived = 0x0D,
            I_KT_ResultReason_IndexOutOfBounds = 0x0E,
            I_KT_ResultReason_ApplicationNamespaceNotSupported = 0x0F,
            I_KT_ResultReason_KeyFormatTypeNotSupported = 0x10,
            I_KT_ResultReason_KeyCompressionTypeNotSupported = 0x11,
            I_KT_ResultReason_GeneralFailure = 0x100,
            /// <summary>
            /// From here the top bit 0x80000000 is set on every member, so (uint)reason &amp;
            /// 0x80000000 separates these from the lower range.
            /// </summary>
            I_KT_ResultReason_InvalidSessionHandle = 0x80000000,
            I_KT_ResultReason_InvalidParameter = 0x80000001,
            I_KT_ResultReason_InvalidConfiguration = 0x80000002,
            I_KT_ResultReason_ernalError = 0x80000003,
            I_KT_ResultReason_MissingMandatoryAttribute = 0x80000004,
            I_KT_ResultReason_OperationNotSupprted = 0x80000005,
            I_KT_ResultReason_InvalidResponse = 0x80000006,
            I_KT_ResultReason_InvalidAttributeValue = 0x80000007,
            I_KT_ResultReason_OutOfMemory = 0x80000008,
            I_KT_ResultReason_MultiInstancesNotPermitted = 0x80000009,
            I_KT_ResultReason_AttributeValueAtIndexExists = 0x8000000A,
            I_KT_ResultReason_AttributeValueNotFound = 0x8000000B,
            I_KT_ResultReason_SerializationError = 0x8000000C,
            /// <summary>
            /// The last three share the 0x80101000 prefix and differ in the low bits 0 to 2.
            /// </summary>
            I_KT_ResultReason_ConnectionWriteError = 0x80101000,
            I_KT_ResultReason_ConnectionReadError = 0x80101001,
            I_KT_ResultReason_ConnectionConnectError = 0x80101002,
        }

        /// <summary>
        /// Backed by uint for the same reason: Library_Error is 0x80000000. Pending (2) and Undone
        /// (3) are nonzero, so code that treats anything other than Success as failure also treats
        /// them as failure.
        /// </summary>
        public enum I_KT_ResultStatus : uint
        {
            I_KT_ResultStatus_Success = 0x00,
            I_KT_ResultStatus_OperationFailed = 0x01,
            I_KT_ResultStatus_OperationPending = 0x02,
            I_KT_ResultStatus_OperationUndone = 0x03,
            I_KT_ResultStatus_Library_Error = 0x80000000,
        }

        /// <summary>
        /// Runs 0 to 7 without gaps.
        /// </summary>
        public enum I_KT_RevocationReasonCode
        {
            I_KT_RevocationReasonCode_None = 0,
            I_KT_RevocationReasonCode_Unspecified = 1,
            I_KT_RevocationReasonCode_KeyCompromise = 2,
            I_KT_RevocationReasonCode_CACompromise = 3,
            I_KT_RevocationReasonCode_AffiliationChanged = 4,
            I_KT_RevocationReasonCode_Superseded = 5,
            I_KT_RevocationReasonCode_CessationOperation = 6,
            I_KT_RevocationReasonCode_PrivilegeWithdrawn = 7
        }

        /// <summary>
        /// Runs 0 to 21 without gaps, one role per number.
        /// </summary>
        public enum I_KT_RoleType
        {
            I_KT_RoleType_None = 0,
            I_KT_RoleType_BDK = 1,
            I_KT_RoleType_CVK = 2,
            I_KT_RolTypee_DEK = 3,
            I_KT_RoleType_MKAC = 4,
            I_KT_RoleType_MKSMC = 5,
            I_KT_RoleType_MKSMI = 6,
            I_KT_RoleType_MKDAC = 7,
            I_KT_RoleType_MKDN = 8,
            I_KT_RoleType_MKCP = 9,
            I_KT_RoleType_MKOTH = 10,
            I_KT_RoleType_KEK = 11,
            I_KT_RoleType_MAC16609 = 12,
            I_KT_RoleType_MAC97971 = 13,
            I_KT_RoleType_MAC97972 = 14,
            I_KT_RoleType_MAC97973 = 15,
            I_KT_RoleType_MAC97974 = 16,
            I_KT_RoleType_MAC97975 = 17,
            I_KT_RoleType_ZPK = 18,
            I_KT_RoleType_PVKIBM = 19,
            I_KT_RoleType_PVKPVV = 20,
            I_KT_RoleType_PVKOTH = 21
        }

        /// <summary>
        /// Not marked [Flags] even though its values are separate bits; Online | Archival still
        /// compiles and yields 3, but ToString on that value prints "3" rather than the two names.
        /// </summary>
        public enum I_KT_StorageStatusMask
        {
            I_KT_StorageStatus_None = 0,
            I_KT_StorageStatus_Online = 1,
            I_KT_StorageStatus_Archival = 2
        }

        /// <summary>
        /// Placed in I_KS_Object.secretDataType at offset 8; None is 0.
        /// </summary>
        public enum I_KT_SecretData
        {
            I_KT_SecretData_None = 0,
            I_KT_SecretData_Password = 1,
            I_KT_SecretData_Seed = 2
        }

        /// <summary>
        /// Tag for I_KS_ValueStruct.type. For example, I_KT_LongInteger (3) means the 8-byte
        /// longIntegerVal at offset 8 holds the value, while I_KT_Integer (2) means only the first
        /// 4 bytes there, integerVal, are used.
        /// </summary>
        public enum I_KT_ValueType
        {
            I_KT_Invalid = 0,
            I_KT_Struct = 1,
            I_KT_Integer = 2,
            I_KT_LongInteger = 3,
            I_KT_Enumeration = 4,
            I_KT_Boolean = 5,
            I_KT_TextString = 6,
            I_KT_ByteString = 7,
            I_KT_DateTime = 8,
            I_KT_Interval = 9,
            I_KT_BigInteger = 10
        }

        /// <summary>
        /// Plain int enum returned by the I_C_ lifecycle calls, with I_E_OK (0) for success. A
        /// native code not listed here still lands in the variable unchanged; Enum.IsDefined tells
        /// whether it has a name, and ToString prints the bare number otherwise. From 20001 to
        /// 21903 every member carries the I_E_SERVER_ prefix.
        /// </summary>
        public enum I_T_ErrorCode
        {
            I_E_OK = 0,
            I_E_ALREADY_INITIALIZED = 1,
            I_E_INVALID_INITIALIZE_PATH = 2,
            I_E_INVALID_INITIALIZE_SOURCE = 3,
            I_E_LIBRARY_UNINITIALIZED = 4,
            I_E_PROTOCOL_VERSION_MISMATCH = 5,
            I_E_PROPERTIES_SOURCE_NOT_FOUND = 6,
            I_E_PROPERTIES_FILE_NOT_FOUND = 7,
            I_E_NO_NAE_SERVERS = 8,
            I_E_CONF_FILE_VERSION_MISMATCH = 9,
            I_E_INVALID_PROPERTY = 10,
            I_E_CANNOT_WRITE_TO_LOG_FILE = 11,
            I_E_NAE_IP_PROPERTY_FORMAT_INVALID = 12,
            I_E_NO_MEM = 33,
            I_E_INVALID_PARAM = 34,
            I_E_INVALID_SESSION = 35,
            I_E_INVALID_OBJECT = 36,
            I_E_INVALID_AUTH_TYPE = 41,
            I_E_UNSUPPORTED_AUTH_TYPE = 42,
            I_E_LOGGED_OUT = 43,
            I_E_MISSING_AUTH_INFO = 44,
            I_E_SHORT_RANDOM = 51,
            I_E_KEY_NOT_EXPORTABLE = 52,
            I_E_SERVER_DOES_NOT_SUPPORT_BULK = 53,
            I_E_TOO_FEW_OPERATIONS_FOR_BULK = 54,
            I_E_INITIALIZATION_FAILED = 55,
            I_E_CRYPTO_BUFFER_TOO_SMALL = 56,
            I_E_UNSUPPORTED_ALGORITHM = 57,
            I_E_INCORRECT_KEY_TYPE = 58,
            I_E_CONNECTION_FAILED = 70,
            I_E_SERVER_UNAVAILABLE = 71,
            I_E_SERVER_DOES_NOT_BATCH = 72,
            I_E_CONNECTION_READ_ERROR = 74,
            I_E_CONNECTION_WRITE_ERROR = 75,
            I_E_CONNECTION_ERROR = 76,
            I_E_CONNECTION_FATAL_ERROR = 77,
            I_E_CONNECTION_NONFATAL_ERROR = 78,
            I_E_CONNECTION_INVALID_RESPONSE = 79,
            I_E_CONNECTION_INVALID_DATA_SIZE = 80,
            I_E_CONNECTION_BUFFER_FULL = 81,
            I_E_CONNECTION_NO_MEM = 82,
            I_E_CONNECTION_INVALID_XML = 83,
            I_E_CONNECTION_INVALID = 84,
            I_E_UNKNOWN_SERVER_ERROR = 85,
            I_E_SERVER_AUTHENTICATION_FAILED = 86,
            I_E_SERVER_OPERATION_UNKNOWN = 87,
            I_E_INVALID_NAE_USER = 88,
            I_E_NAE_AUTHENTICATION_REQUIRED = 89,
            I_E_NAE_DATA_TOO_LONG = 90,
            I_E_DATA_SIZE_IS_NOT_BLOCK_SIZE_MULTIPLE = 91,
            I_E_INVALID_PADDING = 92,
            I_E_OPERATION_NOT_SUPPORTED = 93,
            I_E_INVALID_ALGORITHM_FOR_KEY = 94,
            I_E_INVALID_DATA_SIZE = 95,
            I_E_INVALID_KEY_NAME = 96,
            I_E_UNKNOWN_KEY = 97,
            I_E_COULD_NOT_INITIALIZE_KEY = 98,
            I_E_KEY_DELETED_OR_MODIFIED = 99,
            I_E_COULD_NOT_GENERATE_KEY = 100,
            I_E_KEY_ALREADY_EXISTS = 101,
            I_E_UNSUPPORTED_KEY_SIZE = 102,
            I_E_INVALID_KEY_SIZE = 103,
            I_E_INVALID_PERMISSIONS = 104,
            I_E_GLOBAL_KEY_CANNOT_HAVE_PERMISSIONS = 105,
            I_E_KEY_IS_NOT_DELETABLE = 106,
            I_E_INVALID_IV = 107,
            I_E_INVALID_IV_SIZE = 108,
            I_E_INVALID_ALGORITHM = 109,
            I_E_LOCAL_CRYPT_GENERIC_ERROR = 110,
            I_E_CANNOT_ENABLE_KEY_CACHE = 111,
            I_E_END = 112,
            I_E_INTERNAL_ERROR = 113,
            I_E_ALREADY_EXISTS = 114,
            I_E_TR_GROUP_REQUIRED = 115,
            I_E_SERVER_EXCEEDED_MAX_NUMBER_OF_KEYS = 116,
            I_E_INSUFFICIENT_PERMISSIONS = 117,
            I_E_GLOBAL_KEY_USAGE_NOT_ALLOWED = 118,
            I_E_KEY_CHANGE_OWNER_FAILED = 119,
            I_E_SET_KEY_META_DATA_FAILED = 120,
            I_E_MISSING_CREDENTIALS = 121,
            I_E_CANNOT_ENABLE_PERSISTENT_CACHE = 122,
            I_E_CANNOT_OBTAIN_PERSISTENT_CACHE_PASSPHRASE = 123,
            I_E_CANNOT_CONNECT_TO_PERSISTENT_CACHE = 124,
            I_E_CANNOT_READ_PERSISTENT_CACHE_ITEM = 125,
            I_E_CANNOT_WRITE_PERSISTENT_CACHE_ITEM = 126,
            I_E_USER_PASSPHRASE_CALLBACK_FAILED = 127,
            I_E_KEY_VERSION_DOES_NOT_EXIST = 128,
            I_E_NOT_VERSIONED_KEY = 129,
            I_E_USER_PASSPHRASE_OR_CALLBACK_NOT_SPECIFIED = 130,
            I_E_USER_PASSPHRASE_NOT_SET = 131,
            I_E_PERSISTENT_CACHING_DISALLOWED_BY_PROPERTIES_SETTINGS = 132,
            I_E_ERR_CONN_CAFILE = 133,
            I_E_ERR_CONN_CERTFILE = 134,
            I_E_ERR_CONN_PRIVATEKEY = 135,
            I_E_ERR_PERSISTENT_CACHE_REQUIRES_SYMMETRIC_KEY_CACHE = 136,
            I_E_ERR_PERSISTENT_CACHE_DIRECTORY_NOT_SET = 137,
            I_E_ERR_SYMMETRIC_EXPIRY_GREATER_THAN_PERSISTENT_EXPIRY = 138,
            I_E_ERR_PERSISTENT_CACHE_EXPIRY_KEYS_VALUE_INVALID = 139,
            I_E_ERR_PERSISTENT_CACHE_MAX_SIZE_VALUE_INVALID = 140,
            I_E_INVALID_OPERATION = 141,
            I_E_INVALID_KEY_VERSION = 142,
            I_E_FAILED_TO_CREATE_VERSION = 143,
            I_E_KEY_VERSION_NOT_SUPPORTED_FOR_OPERATION = 144,
            I_E_INVALID_REQUEST_XML_FORMAT = 145,
            I_E_REQUEST_HEADER_TOO_LARGE = 146,
            I_E_INVALID_OR_MISSING_DATA_SECTION = 147,
            I_E_INVALID_DATA_CHUNK = 148,
            I_E_INVALID_CHUNK_SIZE = 149,
            I_E_DATA_TOO_LARGE_FOR_BULK = 150,
            I_E_AUTH_MISSING_ES_NAME = 151,
            I_E_INVALID_ESPROFILE = 152,
            I_E_INVALID_EDGESECURE = 153,
            I_E_MISMATCHED_EDGESECURE = 154,
            I_E_CIPHERTEXT_HEADER_DECODE_FAILED = 155,
            I_E_CIPHERTEXT_HEADER_ENCODE_FAILED = 156,
            I_E_OPERATION_DOES_NOT_SUPPORT_ALGORITHM = 157,
            I_E_CANNOT_OPEN_PERSISTENT_CACHE_FILE = 158,
            I_E_INVALID_OR_MISSING_MAC_VALUE = 159,
            I_E_KEY_IS_NOT_ASYMMETRIC = 160,
            I_E_INVALID_FORMAT = 161,
            I_E_PWD_FOR_PKCS12_ONLY = 162,
            I_E_PWD_REQUIRED_FOR_PKCS12 = 163,
            I_E_NOT_A_CERT = 164,
            I_E_CERT_HAS_NO_PRIV_KEY = 165,
            I_E_CERT_VERIFY_FAILED = 166,
            I_E_UNKNOWN_CA = 167,
            I_E_CA_EXPORT_FAILED = 168,
            I_E_CERT_CLONE_NOT_ALLOWED = 169,
            I_E_INVALID_OPERATION_ALGORITHM_PAIR = 170,
            I_E_FORMAT_NOT_NEEDED_FOR_SYMM_KEY = 171,
            I_E_INVALID_CONFIGURATION = 172,
            I_E_CONFIGURATION = -172,
            I_E_INVALID_TWEAK = -173,
            I_E_KMIP_SPEC_FILE = 201,
            I_E_NODATA_READ = 10078,
            I_E_COULD_NOT_PARSE_REQUEST = 10101,
            I_E_NAE_COULD_NOT_IMPORT_KEY = 11421,
            I_E_NAE_INVALID_OR_MISSING_KEY_DATA = 11423,
            I_E_ENCRYPTED_TABLE_NOT_FOUND = 11600,
            I_E_ENCRYPTED_COLUMN_NOT_FOUND = 11601,
            I_E_SERVER_UNKNOWN_SERVER_ERROR = 20001,
            I_E_SERVER_OUT_OF_MEMORY = 20002,
            I_E_SERVER_NO_INSTALLED_LICENSES = 20040,
            I_E_SERVER_ALL_LICENSES_IN_USE = 20041,
            I_E_SERVER_PROTOCOL_MISMATCH = 20050,
            I_E_SERVER_UNRECOGNIZABLE_REQUEST = 20100,
            I_E_SERVER_UNSUPPORTED_PROTOCOL_VERSION = 20107,
            I_E_SERVER_INVALID_REQUEST_ID = 20108,
            I_E_SERVER_INVALID_VERSION_REQUEST = 20109,
            I_E_SERVER_REQUEST_NO_LONGER_SUPPORTED = 20110,
            I_E_SERVER_REQUEST_DISALLOWED = 20111,
            I_E_SERVER_KEY_EXPORT_REQUEST_DISALLOWED = 20112,
            I_E_SERVER_INVALID_KEYINFO_PARAMS = 20114,
            I_E_SERVER_INCOMPLETE_PERMISSIONS = 20115,
            I_E_SERVER_CANNOT_CLONE_VERSIONED_KEYS = 20116,
            I_E_SERVER_AUTH_MISSING_USER_NAME = 20200,
            I_E_SERVER_AUTH_MISSING_PASSWD = 20201,
            I_E_SERVER_AUTH_INVALID_USER_PASSWD = 20202,
            I_E_SERVER_INVALID_AUTH = 20203,
            I_E_SERVER_USER_CERT_MISMATCH = 20204,
            I_E_SERVER_AUTH_CANNOT_CONNECT = 20205,
            I_E_SERVER_AUTH_MISSING_CREDENTIALS = 20206,
            I_E_SERVER_AUTH_INVALID_TOKEN = 20207,
            I_E_SERVER_AUTH_TOKEN_EXPIRED = 20208,
            I_E_SERVER_UNAUTHORIZED_ACCESS = 20221,
            I_E_SERVER_PASSWORD_REQUIRED = 20230,
            I_E_SERVER_CLIENT_MUST_REAUTH = 20231,
            I_E_SERVER_CLIENT_CERTIFICATE_REQUIRED = 20240,
            I_E_SERVER_CLIENT_CERTIFICATE_INVALID = 20241,
            I_E_SERVER_CERT_IP_REQUIRED = 20242,
            I_E_SERVER_CERT_IP_INVALID = 20243,
            I_E_SERVER_CERT_IP_MISMATCH = 20244,
            I_E_SERVER_CLIENT_CIPHER_INVALID = 20245,
            I_E_SERVER_NEED_AUTH = 20264,
            I_E_SERVER_USER_CANNOT_ACCESS_SERVICE = 20280,
            I_E_SERVER_CRYPTO_FAILED = 20300,
            I_E_SERVER_CRYPTO_UPDATE_FAILED = 20304,
            I_E_SERVER_CRYPTO_FINAL_FAILED = 20305,
            I_E_SERVER_CRYPTO_OPERATION_FAILED = 20306,
            I_E_SERVER_CRYPTO_MAC_FAILED = 20307,
            I_E_SERVER_CRYPTO_MACV_FAILED = 20308,
            I_E_SERVER_CRYPTO_SIGN_FAILED = 20309,
            I_E_SERVER_CRYPTO_SIGNV_FAILED = 20310,
            I_E_SERVER_BASE64_ENCODE_FAILED = 20320,
            I_E_SERVER_CRYPTO_VERSION_MISMATCH = 20322,
            I_E_SERVER_KEY_CHANGE_OWNER_FAILED = 20400,
            I_E_SERVER_SET_KEY_META_DATA_FAILED = 20401,
            I_E_SERVER_DUPLICATE_CUSTOM_ATTRIBUTE = 20402,
            I_E_SERVER_INVALID_CUSTOM_ATTRIBUTE_VALUE = 20403,
            I_E_SERVER_MAX_NUM_CUSTOM_ATTRIBUTES_EXCEEDED = 20404,
            I_E_SERVER_MAX_CUSTOM_ATTRIBUTE_NAME_SIZE_EXCEEDED = 20405,
            I_E_SERVER_MAX_CUSTOM_ATTRIBUTE_VALUE_SIZE_EXCEEDED = 20406,
            I_E_SERVER_MAX_TOTAL_CUSTOM_ATTRIBUTE_SIZE_EXCEEDED = 20407,
            I_E_SERVER_INVALID_OWNER = 20408,
            I_E_SERVER_MAX_ACTIVE_VERSIONS_EXCEEDED = 20410,
            I_E_SERVER_INVALID_ATTRIBUTE_NAME = 20411,
            I_E_SERVER_CONFIGURATION_WRITE_FAILED = 21002,
            I_E_SERVER_INTERNAL_SERVER_COMM_TIMEOUT = 21003,
            I_E_SERVER_INTERNAL_SERVER_CONNECT_FAILED = 21004,
            I_E_SERVER_INVALID_PARAM_VALUE = 21100,
            I_E_SERVER_INVALID_OR_MISSING_OPERATIONS_BLOCK = 21300,
            I_E_SERVER_INVALID_OR_MISSING_OPERATION_NAME = 21301,
            I_E_SERVER_OPERATION_REQUIRES_ALGORITHM = 21303,
            I_E_SERVER_INVALID_ALGORITHM_OPERATION_PAIR = 21304,
            I_E_SERVER_INVALID_OR_MISSING_ALGORITHM_NAME = 21320,
            I_E_SERVER_UNKNOWN_ALGORITHM_NAME = 21321,
            I_E_SERVER_KEY_REQUIRED_FOR_THIS_ALGORITHM = 21322,
            I_E_SERVER_INVALID_KEY_ALGORITHM_PAIR = 21323,
            I_E_SERVER_NAE_CERT_NOT_VALID_FOR_CRYPTO = 21324,
            I_E_SERVER_INVALID_IV = 21340,
            I_E_SERVER_ALGORITHM_REQUIRES_IV = 21341,
            I_E_SERVER_ALGORITHM_DOES_NOT_REQUIRE_IV = 21342,
            I_E_SERVER_INVALID_OR_MISSING_SIGNATURE_VALUE = 21345,
            I_E_SERVER_INVALID_OR_MISSING_ES_NAME = 21370,
            I_E_SERVER_INVALID_OR_MISSING_DB_COLUMN_ID = 21371,
            I_E_SERVER_INVALID_OR_MISSING_KEY_NAME = 21400,
            I_E_SERVER_UNKNOWN_KEY_NAME = 21401,
            I_E_SERVER_NO_ACTIVE_VERSIONS = 21406,
            I_E_SERVER_PASSWORD_NOT_BASE_64 = 21407,
            I_E_SERVER_INVALID_KEY_STATE = 21429,
            I_E_SERVER_WEAK_DES_KEY = 21430,
            I_E_SERVER_REPL_PASSWORD_NOT_SET = 21442,
            I_E_SERVER_BOTH_WRAP_KEY_AND_WRAP_KEY_NAME = 21444,
            I_E_SERVER_INVALID_OR_MISSING_WRAP_ALGORITHM = 21445,
            I_E_SERVER_INVALID_OR_MISSING_WRAP_KEY_NAME = 21446,
            I_E_SERVER_KEY_IS_IN_USE_BY_PROFILES = 21451,
            I_E_SERVER_FAILED_TO_DELETE_KEY = 21452,
            I_E_SERVER_CERT_KEY_SIZE_NOT_ALLOWED = 21462,
            I_E_SERVER_RSA_ENCRYPTION_NOT_ALLOWED = 21463,
            I_E_SERVER_KEY_QUERY_EXCEEDED_NUM_KEYS = 21464,
            I_E_SERVER_INVALID_OR_MISSING_CRYPTO_PROFILE_NAME = 21470,
            I_E_SERVER_UNKNOWN_CRYPTO_PROFILE_NAME = 21471,
            I_E_SERVER_CERT_CAN_NOT_GENERATE_CR = 21500,
            I_E_SERVER_CERT_CAN_NOT_SIGN_CR = 21501,
            I_E_SERVER_CERT_CAN_NOT_INSTALL_CERT = 21502,
            I_E_SERVER_UNKNOWN_CERTIFICATE_REQUEST = 21510,
            I_E_SERVER_CERT_UNKNOWN_CERTIFICATE = 21511,
            I_E_SERVER_CERT_EXPORT_FAILED = 21512,
            I_E_SERVER_INVALID_OR_MISSING_CERT_NAME = 21520,
            I_E_SERVER_INVALID_OR_MISSING_CERTIFICATE = 21521,
            I_E_SERVER_INVALID_OR_MISSING_COMMON_NAME = 21522,
            I_E_SERVER_INVALID_ORG_NAME = 21523,
            I_E_SERVER_INVALID_ORG_UNIT = 21524,
            I_E_SERVER_INVALID_LOC_NAME = 21525,
            I_E_SERVER_INVALID_STATE_NAME = 21526,
            I_E_SERVER_INVALID_OR_MISSING_COUNTRY_NAME = 21527,
            I_E_SERVER_INVALID_EMAIL = 21528,
            I_E_SERVER_INVALID_OR_MISSING_CA_NAME = 21529,
            I_E_SERVER_DUPLICATE_CERT_NAME = 21530,
            I_E_SERVER_INVALID_CERT_NAME = 21531,
            I_E_SERVER_CERT_NAME_TOO_LONG = 21532,
            I_E_SERVER_CERT_INVALID_KEY_SIZE = 21533,
            I_E_SERVER_CERT_COUNTRY_NAME_TOO_LONG = 21534,
            I_E_SERVER_CERT_COUNTRY_NAME_TOO_SHORT = 21534,
            I_E_SERVER_CERT_COMMON_NAME_TOO_LONG = 21535,
            I_E_SERVER_CERT_COMMON_NAME_TOO_SHORT = 21536,
            I_E_SERVER_CERT_EMAIL_TOO_LONG = 21537,
            I_E_SERVER_DUPLICATE_DN_FIELD = 21540,
            I_E_SERVER_INVALID_DN_FIELD_VALUE = 21541,
            I_E_SERVER_SUBJECT_WITHOUT_CERT = 21542,
            I_E_SERVER_CERT_WITHOUT_SUBJECT = 21543,
            I_E_SERVER_EXTENSIONS_WITHOUT_CERT = 21544,
            I_E_SERVER_EXTENSION_NOT_SUPPORTED = 21545,
            I_E_SERVER_INVALID_OR_MISSING_CERTIFICATE_DATA_FORMAT = 21546,
            I_E_SERVER_NOT_A_CSR = 21547,
            I_E_SERVER_INVALID_OR_MISSING_CERTIFICATE_USAGE = 21549,
            I_E_SERVER_INVALID_OR_MISSING_CERTIFICATE_EXPIRY = 21550,
            I_E_SERVER_IS_A_CERT = 21551,
            I_E_SERVER_CA_CERT_DISALLOWED = 21553,
            I_E_SERVER_CERT_CRL_VERIFY_FAILED = 21554,
            I_E_SERVER_CERT_SIGN_INVALID = 21555,
            I_E_SERVER_CERT_HAS_EXPIRED = 21556,
            I_E_SERVER_CERT_IS_INACTIVE = 21557,
            I_E_SERVER_CERT_IS_INVALID = 21558,
            I_E_SERVER_INVALID_USER_NAME = 21601,
            I_E_SERVER_NAE_USER_ALREADY_EXISTS = 21602,
            I_E_SERVER_MISSING_PASSWD = 21620,
            I_E_SERVER_INVALID_PASSWORD = 21621,
            I_E_SERVER_WEAK_PASSWORD = 21622,
            I_E_SERVER_MISSING_GROUP_NAME = 21640,
            I_E_SERVER_INVALID_GROUP_NAME = 21641,
            I_E_SERVER_GROUP_ALREADY_EXISTS = 21642,
            I_E_SERVER_GROUP_DOES_NOT_EXIST = 21643,
            I_E_SERVER_USER_OWNS_KEY = 21660,
            I_E_SERVER_USER_IN_GROUP = 21661,
            I_E_SERVER_INVALID_USER_OP_LDAP = 21670,
            I_E_SERVER_USERMOD_INVALID_EDGESECURE = 21671,
            I_E_SERVER_SQL_MISSING_SQL = 21700,
            I_E_SERVER_SQL_MISSING_DATABASE_ALIAS = 21701,
            I_E_SERVER_SQL_BACKEND = 21702,
            I_E_SERVER_SQL_NO_MAPPING = 21703,
            I_E_SERVER_BACKEND_COMMUNICATION_FAILURE = 21800,
            I_E_SERVER_MISSING_MESSAGE_SIZE = 21900,
            I_E_SERVER_INVALID_MESSAGE_SIZE = 21901,
            I_E_SERVER_MISSING_MESSAGE = 21902,
            I_E_SERVER_EXCEEDED_MESSAGE_SIZE = 21903,
            /// <summary>
            /// Its value, 21904, is one more than the largest I_E_SERVER_ code, 21903.
            /// </summary>
            I_E_ENUM_LENGTH = 21904,
        }
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static Zalmevik.Kmip.Wrapper;

namespace Zalmevik.Kmip
{
    /// <summary>
    /// A session with the external KMIP server through the native client library (Wrapper). The
    /// library is initialised once per process from its config file; each operation opens a
    /// session, runs, and closes it again. Managed objects are kept as secret data, found by their
    /// Name attribute or their Unique Identifier.
    /// </summary>
    public class Session : IDisposable
    {
        private const string UniqueIdentifierAttribute = "Unique Identifier";
        private const string NameAttribute = "Name";
        private const string AsiAttribute = "Application Specific Information";

        private static readonly object s_initLock = new object();
        private static bool s_initialized;

        private IntPtr m_handle;

        /// <summary>
        /// Initialises the native library with the given config file. A library already running is
        /// finished first, so a new config takes effect.
        /// </summary>
        public static void InitLibrary(string configFile)
        {
            lock (s_initLock)
            {
                if (s_initialized)
                {
                    I_C_Fini();
                    s_initialized = false;
                }
                Check(I_C_Initialize(0, configFile), "I_C_Initialize");
                s_initialized = true;
            }
        }

        /// <summary>
        /// Opens a session, runs the action with it and closes it, also when the action throws.
        /// </summary>
        public static void DoWithSession(Action<Session> action)
        {
            lock (s_initLock)
            {
                if (!s_initialized)
                {
                    throw new InvalidOperationException("KMIP library is not initialized");
                }
            }
            using (var session = new Session())
            {
                action(session);
            }
        }

        private Session()
        {
            Check(I_C_OpenSession(ref m_handle, 0, null, null), "I_C_OpenSession");
        }

        public void Dispose()
        {
            if (m_handle != IntPtr.Zero)
            {
                I_C_CloseSession(m_handle);
                m_handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Stores the object as secret data under its name, replacing an object of the same name,
        /// and returns the identifier the server gave it (also set on mo.ID).
        /// </summary>
        public string StoreObject(ManagedObject mo)
        {
            string existing = LocateByName(mo.Name);
            if (existing != null)
            {
                DeleteMOByID(existing);
            }

            var natives = new List<IntPtr>();
            IntPtr keyBytes = Marshal.AllocHGlobal(mo.Data.Length);
            natives.Add(keyBytes);
            try
            {
                Marshal.Copy(mo.Data, 0, keyBytes, mo.Data.Length);
                var obj = new I_KS_Object
                {
                    objectType_t = I_KT_ObjectType.I_KT_ObjectType_SecretData,
                    secretDataType = I_KT_SecretData.I_KT_SecretData_Password,
                    SDkeyBlock_s = new I_KS_KeyBlock
                    {
                        keyFormat_t = I_KT_KeyFormat.I_KT_KeyFormat_Opaque,
                        keyCompress_t = I_KT_KeyCompressionType.I_KT_KeyCompressionType_None,
                        keyBytes_s = new I_KS_ByteString { byteString_p = keyBytes, byteStringLen = (uint)mo.Data.Length }
                    }
                };

                return WithAttributeList(list =>
                {
                    AddName(list, mo.Name, natives);
                    if (mo.Asi != null)
                    {
                        var asi = new I_KS_Attribute { attributeName = Native(AsiAttribute, natives) };
                        asi.attributeValue.valueType_t = I_KT_AttributeValueType.I_KT_AttributeValueType_ApplicationSpecificInfo_S;
                        asi.attributeValue.asi_s.namespace_p = Native(mo.Name, natives);
                        asi.attributeValue.asi_s.data_p = Native(mo.Asi, natives);
                        Check(I_KC_AddToAttributeList(list, ref asi), "I_KC_AddToAttributeList");
                    }
                    Check(I_KC_Register(m_handle, list, ref obj), "I_KC_Register");
                    mo.ID = RetrieveText(list, UniqueIdentifierAttribute);
                    return mo.ID;
                });
            }
            finally
            {
                natives.ForEach(Marshal.FreeHGlobal);
            }
        }

        public ManagedObject GetMOByName(string name)
        {
            string id = LocateByName(name);
            return id == null ? null : GetMOByID(id);
        }

        public ManagedObject GetMOByID(string id)
        {
            var natives = new List<IntPtr>();
            try
            {
                return WithAttributeList(list =>
                {
                    AddUniqueIdentifier(list, id, natives);
                    var request = new I_KS_GetRequest { keyFormat_t = I_KT_KeyFormat.I_KT_KeyFormat_Opaque };
                    IntPtr objPtr;
                    Check(I_KC_Get(m_handle, list, ref request, out objPtr), "I_KC_Get");
                    var mo = new ManagedObject { ID = id };
                    try
                    {
                        var obj = (I_KS_Object)Marshal.PtrToStructure(objPtr, typeof(I_KS_Object));
                        var bytes = obj.SDkeyBlock_s.keyBytes_s;
                        mo.Data = new byte[bytes.byteStringLen];
                        Marshal.Copy(bytes.byteString_p, mo.Data, 0, mo.Data.Length);
                    }
                    finally
                    {
                        I_KC_FreeManagedObject(objPtr);
                    }

                    Check(I_KC_GetAttributes(m_handle, list, new[] { NameAttribute, AsiAttribute }, 2), "I_KC_GetAttributes");
                    foreach (var attribute in Retrieve(list, NameAttribute))
                    {
                        mo.Name = Marshal.PtrToStringAnsi(attribute.attributeValue.name_s.name_p);
                    }
                    foreach (var attribute in Retrieve(list, AsiAttribute))
                    {
                        mo.Asi = Marshal.PtrToStringAnsi(attribute.attributeValue.asi_s.data_p);
                    }
                    return mo;
                });
            }
            finally
            {
                natives.ForEach(Marshal.FreeHGlobal);
            }
        }

        public void DeleteMOByName(string name)
        {
            string id = LocateByName(name);
            if (id == null)
            {
                throw new KeyNotFoundException(string.Format("No managed object named {0}", name));
            }
            DeleteMOByID(id);
        }

        public void DeleteMOByID(string id)
        {
            var natives = new List<IntPtr>();
            try
            {
                WithAttributeList(list =>
                {
                    AddUniqueIdentifier(list, id, natives);
                    Check(I_KC_Destroy(m_handle, list), "I_KC_Destroy");
                    return id;
                });
            }
            finally
            {
                natives.ForEach(Marshal.FreeHGlobal);
            }
        }

        /// <summary>
        /// The identifier of the object with this name, or null when the server holds none.
        /// </summary>
        private string LocateByName(string name)
        {
            var natives = new List<IntPtr>();
            try
            {
                return WithAttributeList(list =>
                {
                    AddName(list, name, natives);
                    IntPtr ids;
                    Check(I_KC_Locate(m_handle, I_KT_StorageStatusMask.I_KT_StorageStatus_Online, list, out ids, 1), "I_KC_Locate");
                    if (ids == IntPtr.Zero)
                    {
                        return null;
                    }
                    try
                    {
                        var found = (I_KS_UniqueIdentifiers)Marshal.PtrToStructure(ids, typeof(I_KS_UniqueIdentifiers));
                        return found.count == 0 ? null : Marshal.PtrToStringAnsi(found.uniqueIdentifiers_pp.ElementAtPtr<IntPtr>(0));
                    }
                    finally
                    {
                        I_KC_FreeUniqueIdentifiers(ids);
                    }
                });
            }
            finally
            {
                natives.ForEach(Marshal.FreeHGlobal);
            }
        }

        private static T WithAttributeList<T>(Func<IntPtr, T> func)
        {
            IntPtr list = IntPtr.Zero;
            Check(I_KC_CreateAttributeList(ref list, null), "I_KC_CreateAttributeList");
            try
            {
                return func(list);
            }
            finally
            {
                I_KC_DeleteAttributeList(list);
            }
        }

        private static void AddName(IntPtr list, string name, List<IntPtr> natives)
        {
            var attribute = new I_KS_Attribute { attributeName = Native(NameAttribute, natives) };
            attribute.attributeValue.valueType_t = I_KT_AttributeValueType.I_KT_AttributeValueType_Name_S;
            attribute.attributeValue.name_s.name_p = Native(name, natives);
            attribute.attributeValue.name_s.nameType_t = I_KT_NameType.I_KT_NameType_Text;
            Check(I_KC_AddToAttributeList(list, ref attribute), "I_KC_AddToAttributeList");
        }

        private static void AddUniqueIdentifier(IntPtr list, string id, List<IntPtr> natives)
        {
            var attribute = new I_KS_Attribute { attributeName = Native(UniqueIdentifierAttribute, natives) };
            attribute.attributeValue.valueType_t = I_KT_AttributeValueType.I_KT_AttributeValueType_TextString;
            attribute.attributeValue.textStringVal_p = Native(id, natives);
            Check(I_KC_AddToAttributeList(list, ref attribute), "I_KC_AddToAttributeList");
        }

        private static IEnumerable<I_KS_Attribute> Retrieve(IntPtr list, string attributeName)
        {
            IntPtr attributes;
            uint count;
            Check(I_KC_RetrieveFromAttributeList(list, attributeName, out attributes, out count), "I_KC_RetrieveFromAttributeList");
            var result = new List<I_KS_Attribute>();
            for (int i = 0; i < count; i++)
            {
                result.Add(attributes.ElementAtPtr<IntPtr>(i).ElementAt<I_KS_Attribute>(0));
            }
            return result;
        }

        private static string RetrieveText(IntPtr list, string attributeName)
        {
            foreach (var attribute in Retrieve(list, attributeName))
            {
                return Marshal.PtrToStringAnsi(attribute.attributeValue.textStringVal_p);
            }
            return null;
        }

        private static IntPtr Native(string value, List<IntPtr> natives)
        {
            IntPtr p = Marshal.StringToHGlobalAnsi(value);
            natives.Add(p);
            return p;
        }

        private static void Check(I_T_ErrorCode rc, string call)
        {
            if (rc != I_T_ErrorCode.I_E_OK)
            {
                throw new InvalidOperationException(string.Format("{0} failed: {1} ({2})", call, rc, Marshal.PtrToStringAnsi(I_C_GetErrorString(rc))));
            }
        }

        private static void Check(I_KS_Result result, string call)
        {
            if (result.status != I_KT_ResultStatus.I_KT_ResultStatus_Success)
            {
                throw new InvalidOperationException(string.Format("{0} failed: {1}, {2}", call,
                    Marshal.PtrToStringAnsi(I_KC_GetResultStatusString(result)), Marshal.PtrToStringAnsi(I_KC_GetResultReasonString(result))));
            }
        }
    }
}

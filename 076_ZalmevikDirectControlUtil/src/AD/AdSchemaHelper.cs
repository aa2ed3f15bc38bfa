using System;
using System.Collections.Generic;

namespace Zalmevik.DirectControl.Util.AD
{
    /// <summary>
    /// Name-to-schemaIDGUID table for the attributes in PropertyName, filled once in the static
    /// constructor; it is only read afterwards.
    /// </summary>
    internal static class AdSchemaHelper
    {
        private static readonly Dictionary<string, Guid> g_nameGuid = new Dictionary<string, Guid>();
        private static readonly Dictionary<Guid, string> g_guidName = new Dictionary<Guid, string>();

        static AdSchemaHelper()
        {
            g_nameGuid[PropertyName.ADMIN_DESCRIPTION] = new Guid("bf967919-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.ALLOWED_ATTRIBUTES] = new Guid("9a7ad940-ca53-11d1-bbd0-0080c76670c0");
            g_nameGuid[PropertyName.ALLOWED_ATTRIBUTES_EFFECTIVE] = new Guid("9a7ad941-ca53-11d1-bbd0-0080c76670c0");
            g_nameGuid[PropertyName.ALLOWED_CHILD_CLASSES] = new Guid("9a7ad942-ca53-11d1-bbd0-0080c76670c0");
            g_nameGuid[PropertyName.ALLOWED_CHILD_CLASSES_EFFECTIVE] = new Guid("9a7ad943-ca53-11d1-bbd0-0080c76670c0");
            g_nameGuid[PropertyName.ALT_SECURITY_IDENTITIES] = new Guid("00fbf30c-91fe-11d1-aebc-0000f80367c1");
            g_nameGuid[PropertyName.AUXILIARY_CLASS] = new Guid("bf96792c-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.CANONICAL_NAME] = new Guid("9a7ad945-ca53-11d1-bbd0-0080c76670c0");
            g_nameGuid[PropertyName.COMMON_NAME] = new Guid("bf96793f-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.DESCRIPTION] = new Guid("bf967950-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.CREATE_TIMESTAMP] = new Guid("2df90d73-009f-11d2-aa4c-00c04fd7d83a");
            g_nameGuid[PropertyName.DC] = new Guid("19195a55-6da0-11d0-afd3-00c04fd930c9");
            g_nameGuid[PropertyName.DISPLAY_NAME] = new Guid("bf967953-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.DISTINGUISHED_NAME] = new Guid("bf9679e4-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.DNS_HOST_NAME] = new Guid("72e39547-7b18-11d1-adef-00c04fd8d5cd");
            g_nameGuid[PropertyName.DNS_ROOT] = new Guid("bf967959-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.GIVEN_NAME] = new Guid("f0f8ff8e-1191-11d0-a060-00aa006c33ed");
            g_nameGuid[PropertyName.IS_SINGLE_VALUED] = new Guid("bf967992-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.LDAP_DISPLAY_NAME] = new Guid("bf96799a-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.LOGIN_SHELL] = new Guid("a553d12c-3231-4c5e-8adf-8d189697721e");
            g_nameGuid[PropertyName.GECOS] = new Guid("a3e03f1f-1d55-4253-a0af-30c2a784e46e");
            g_nameGuid[PropertyName.MAY_CONTAIN] = new Guid("bf9679bf-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.MEMBER] = new Guid("bf9679c0-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.MS_DS_BEHAVIOR_VERSION] = new Guid("d31a8757-2447-4545-8081-3bb610cacbf2");
            g_nameGuid[PropertyName.MUST_CONTAIN] = new Guid("bf9679d3-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.N_CN_NAME] = new Guid("bf9679d6-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.NT_MIXED_DOMAIN] = new Guid("3e97891f-8c01-11d0-afda-00c04fd930c9");
            g_nameGuid[PropertyName.OBJECT_CATEGORY] = new Guid("26d97369-6070-11d1-a9c6-0000f80367c1");
            g_nameGuid[PropertyName.OBJECT_CLASS] = new Guid("bf9679e5-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.OBJECT_GUID] = new Guid("bf9679e7-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.OBJECT_SID] = new Guid("bf9679e8-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.OPTIONS] = new Guid("f0f8ffab-1191-11d0-a060-00aa006c33ed");
            g_nameGuid[PropertyName.ORGANIZATIONAL_UNIT] = new Guid("bf9679f0-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.RDN_ATT_ID] = new Guid("bf967a0f-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.SAM_ACCOUNT_NAME] = new Guid("3e0abfd0-126a-11d0-a060-00aa006c33ed");
            g_nameGuid[PropertyName.SCHEMA_ID_GUID] = new Guid("bf967923-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.SN] = new Guid("bf967a41-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.SUBCLASS_OF] = new Guid("bf967a3b-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.SYSTEM_AUXILIARY_CLASS] = new Guid("bf967a43-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.SYSTEM_FLAGS] = new Guid("e0fa1e62-9b45-11d0-afdd-00c04fd930c9");
            g_nameGuid[PropertyName.SYSTEM_MAY_CONTAIN] = new Guid("bf967a44-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.SYSTEM_MUST_CONTAIN] = new Guid("bf967a45-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.TOKEN_GROUPS] = new Guid("b7c69e6d-2cc7-11d2-854e-00a0c983f608");
            g_nameGuid[PropertyName.TRUST_ATTRIBUTES] = new Guid("80a67e5a-9f22-11d0-afdd-00c04fd930c9");
            g_nameGuid[PropertyName.TRUST_PARTNER] = new Guid("bf967a5d-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.TRUST_DIRECTION] = new Guid("bf967a5c-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.USER_ACCOUNT_CONTROL] = new Guid("bf967a68-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.SERVICE_PRINCIPAL_NAME] = new Guid("f3a64788-5306-11d1-a9c5-0000f80367c1");
            g_nameGuid[PropertyName.USER_PRINCIPAL_NAME] = new Guid("28630ebb-41d5-11d1-a9c1-0000f80367c1");
            g_nameGuid[PropertyName.UID] = new Guid("0bb0fca0-1e89-429f-901a-1413894d9f59");
            g_nameGuid[PropertyName.UID_NUMBER] = new Guid("850fcc8f-9c6b-47e1-b671-7c654be4d5b3");
            g_nameGuid[PropertyName.GID_NUMBER] = new Guid("c5b95f0c-ec9e-41c4-849c-b46597ed6696");
            g_nameGuid[PropertyName.UNIX_HOME_DIRECTORY] = new Guid("bc2dba12-000f-464d-bf1d-0808465d8843");
            g_nameGuid[PropertyName.UNIX_USER_PASSWORD] = new Guid("612cb747-c0e8-4f92-9221-fdd5f15b550d");
            g_nameGuid[PropertyName.MAIL] = new Guid("bf967961-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.MS_SFU30_UID_NUMBER] = new Guid("8e1431b1-f885-4f4b-ad17-fe93aaf18395");
            g_nameGuid[PropertyName.MS_SFU30_NAME] = new Guid("16c5d1d3-35c2-4061-a870-a5cefda804f0");
            g_nameGuid[PropertyName.MS_SFU30_LOGIN_SHELL] = new Guid("60c76413-4c78-4ec1-a16b-0ce251f80d5e");
            g_nameGuid[PropertyName.MS_SFU30_HOME_DIRECTORY] = new Guid("48b2e7f7-2364-4cc5-89bf-36f959fa8b6b");
            g_nameGuid[PropertyName.MS_SFU30_GID_NUMBER] = new Guid("5e717e27-a9ea-4035-a848-f3c937e505f7");
            g_nameGuid[PropertyName.MS_SFU30_NIS_DOMAIN] = new Guid("9ee3b2e3-c7f3-45f8-8c9f-1382be4984d2");
            g_nameGuid[PropertyName.MS_SFU30_PASSWORD] = new Guid("d44f88ae-42e3-4805-bc5b-bb3a98a712ae");
            g_nameGuid[PropertyName.GROUP_TYPE] = new Guid("9a9a021e-4a5b-11d1-a9c3-0000f80367c1");
            g_nameGuid[PropertyName.OPERATING_SYSTEM] = new Guid("3e978925-8c01-11d0-afda-00c04fd930c9");
            g_nameGuid[PropertyName.OPERATING_SYSTEM_HOTFIX] = new Guid("bd951b3c-9c96-11d0-afdd-00c04fd930c9");
            g_nameGuid[PropertyName.OPERATING_SYSTEM_SERVICE_PACK] = new Guid("3e978927-8c01-11d0-afda-00c04fd930c9");
            g_nameGuid[PropertyName.OPERATING_SYSTEM_VERSION] = new Guid("3e978926-8c01-11d0-afda-00c04fd930c9");
            g_nameGuid[PropertyName.KEYWORDS] = new Guid("bf967993-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.MANAGED_BY] = new Guid("0296c120-40da-11d1-a9c0-0000f80367c1");
            g_nameGuid[PropertyName.WWW_HOMEPAGE] = new Guid("bf967a7a-0de6-11d0-a285-00aa003049e2");
            g_nameGuid[PropertyName.MSDS_AZ_APPLICATION_DATA] = new Guid("503fc3e8-1cc6-461a-99a3-9eee04f402a7");
            g_nameGuid[PropertyName.MSDS_AZ_SCOPE_NAME] = new Guid("2894E62B-E3FE-4E92-BF60-0779D2463278");
            foreach (KeyValuePair<string, Guid> pair in g_nameGuid)
            {
                g_guidName[pair.Value] = pair.Key;
            }
        }

        /// <summary>
        /// The schemaIDGUID of the attribute, or Guid.Empty for a name not in the table.
        /// </summary>
        public static Guid GetPropertyGuid(string name)
        {
            Guid guid;
            return g_nameGuid.TryGetValue(name, out guid) ? guid : Guid.Empty;
        }

        /// <summary>
        /// The attribute name of the schemaIDGUID, or null for a GUID not in the table.
        /// </summary>
        public static string GetPropertyName(Guid guid)
        {
            string name;
            return g_guidName.TryGetValue(guid, out name) ? name : null;
        }
    }
}

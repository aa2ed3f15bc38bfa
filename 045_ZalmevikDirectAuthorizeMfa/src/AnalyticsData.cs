/*
 * Holds one analytics record about an authorization event as nine strings, written to and read
 * from a binary stream by Serialize and Deserialize, and written to JSON through the Newtonsoft
 * attributes. The public constants are fixed type and command strings. GetRoleList flattens a
 * local role and a set of network roles into one comma-separated string of RoleName/ZoneName
 * pairs.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class AnalyticsData : Serializable
    {      
        /// <summary>
        /// Kept out of the JSON output, so only the record fields are emitted.
        /// </summary>
        [JsonIgnore]
        public override bool IsInClassHierarchy => true;

        /// <summary>
        /// user_id, command and role_name are left out of the JSON when null; the other string
        /// properties carry no such setting.
        /// </summary>
        [JsonProperty("user_id", NullValueHandling = NullValueHandling.Ignore)]
        public string user_id { get; set; }
        public string type_id { get; set; }
        public string entity_type { get; set; }
        public string entity_name { get; set; }
        public string source_host { get; set; }
        public string session_id { get; set; }
        public string device_type { get; set; }
        [JsonProperty("command", NullValueHandling = NullValueHandling.Ignore)]
        public string command { get; set; }
        [JsonProperty("role_name", NullValueHandling = NullValueHandling.Ignore)]
        public string role_name { get; set; }
        /// <summary>
        /// Emitted in JSON as the fixed value "2.0"; Serialize and Deserialize neither write nor
        /// read it, so the binary form carries no version.
        /// </summary>
        [JsonProperty]
        public readonly string version = "2.0";

        public const string LoginType = "Server Login";
        public const string PrivilegeCmdType = "Privilege Elevation";
        public const string PasswordResetType = "selfservicepasswordreset";
        public const string DiagnosticsType = "diagnotics";
        public const string NoAnalyticsType = "noanalytics";
        public const string PrivilegeDesktopCmd = "Zalmevik Privilege Desktop";

        private const char SEPARATOR = ',';

        /// <summary>
        /// Writes the nine fields in a fixed order, and Deserialize must read them back in exactly
        /// this order, so adding or moving a field means changing both methods together.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {          
            simpleBinaryWriter.Write(user_id);
            simpleBinaryWriter.Write(type_id);
            simpleBinaryWriter.Write(entity_type);
            simpleBinaryWriter.Write(entity_name);
            simpleBinaryWriter.Write(source_host);
            simpleBinaryWriter.Write(session_id);
            simpleBinaryWriter.Write(device_type);
            simpleBinaryWriter.Write(command);
            simpleBinaryWriter.Write(role_name);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {         
            user_id = simpleBinaryReader.ReadString();
            type_id = simpleBinaryReader.ReadString();
            entity_type = simpleBinaryReader.ReadString();
            entity_name = simpleBinaryReader.ReadString();
            source_host = simpleBinaryReader.ReadString();
            session_id = simpleBinaryReader.ReadString();
            device_type = simpleBinaryReader.ReadString();
            command = simpleBinaryReader.ReadString();
            role_name = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format(
            "AnalyticsData: (user_id='{0}', type_id='{1}', entity_type='{2}', entity_name='{3}', source_host='{4}', session_id='{5}', device_type='{6}',command='{7}', role_name='{8}')",
            user_id, type_id, entity_type, entity_name, source_host, session_id, device_type, command, role_name);
        }

        /// <summary>
        /// Renders one role as RoleName/ZoneName, for example Admin/ZoneA.
        /// </summary>
        private static string GetRoleFormat(RoleReference role) { return string.Format("{0}/{1}", role.RoleName, role.ZoneName); }

        /// <summary>
        /// Returns an empty string when there is no local role and the network list is null or
        /// starts with a null. Returns only the local role when just the network list is missing or
        /// empty. Otherwise roles are keyed by RoleName, so the first network role with a given
        /// name wins, and the local role is added only if its name is new. For example, network
        /// Admin/Z1 and Admin/Z2 with local Admin/Z3 give just Admin/Z1.
        /// </summary>
        public static string GetRoleList(RoleReference localRole, IEnumerable<RoleReference> networkRoles)
        {
            //No roles 
            if (localRole == null &&
                (networkRoles == null || networkRoles.FirstOrDefault() == null))
                return string.Empty;

            // Only local role
            if (networkRoles == null || networkRoles.FirstOrDefault() == null)
                return GetRoleFormat(localRole);

            // Deduplicate
            var roleDict = new Dictionary<string, RoleReference>(networkRoles.Count() + 1);

            foreach (var role in networkRoles)
                if (!roleDict.ContainsKey(role.RoleName))
                    roleDict.Add(role.RoleName, role);

            if (localRole != null && !roleDict.ContainsKey(localRole.RoleName))
                roleDict.Add(localRole.RoleName, localRole);

            // Puts SEPARATOR before every entry except the first, so two roles give A/Z1,B/Z2 with
            // no trailing comma.
            var ret = new StringBuilder();
            bool first = true;
            foreach (var kv in roleDict)
            {
                if (!first)
                    ret.Append(SEPARATOR);

                ret.Append(GetRoleFormat(kv.Value));
                first = false;
            }
            return ret.ToString();
        }
    }
}

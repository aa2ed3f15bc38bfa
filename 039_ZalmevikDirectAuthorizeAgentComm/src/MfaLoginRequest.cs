using System.Collections.Generic;
using System.Linq;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Communication method Auth_Query_Request
    /// </summary>
    public class MfaLoginRequest : AgentMessage, IUserName
    {
        private const int MAX_TO_STRING_ITEMS = 100;

        /// <summary>
        /// the name of the user (domain+user) being operated on
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// the SID of the user data 
        /// </summary>
        public SerializableSid UserSid { get; set; }

        /// <summary>
        /// the SIDs of the groups that the user belongs to
        /// </summary>
        public List<SidAndAttributes> GroupSids { get; set; }

        /// <summary>
        /// the name that was originally typed in or passed in to the application (e.g., sudo)
        /// before it was converted
        /// </summary>
        public string OriginalUserName { get; set; }

        /// <summary>
        /// Flag indicating whether this is an operation that requires explicit input of username/password,
        /// regardless of whether DAA is already connected or in disconnected mode
        /// </summary>
        public bool IsExplicitUsernameInput { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public MfaLoginRequest()
        {
            MessageType = MessageID.MfaLoginRequest;
        }

        /// <summary>
        /// Serialize this instance to a binary stream
        /// </summary>
        /// <param name="simpleBinaryWriter">Object representing the binary stream to write to</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // Wire order is UserName, OriginalUserName, UserSid, GroupSids,
            // IsExplicitUsernameInput, not declaration order. Deserialize reads this same
            // sequence, so the two must change together.
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(UserName);
            simpleBinaryWriter.Write(OriginalUserName);
            simpleBinaryWriter.Write(UserSid);
            // A null GroupSids is written as an empty list, so WriteList never receives null. As a
            // result, the receiver cannot tell a null list from an empty one.
            simpleBinaryWriter.WriteList(GroupSids ?? new List<SidAndAttributes>());
            simpleBinaryWriter.Write(IsExplicitUsernameInput);
        }

        /// <summary>
        /// Deserialize this instance from a binary stream
        /// </summary>
        /// <param name="simpleBinaryReader">Object representing the binary stream to read from</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            UserName = simpleBinaryReader.ReadString();
            OriginalUserName = simpleBinaryReader.ReadString();
            UserSid = simpleBinaryReader.Read<SerializableSid>();
            GroupSids = simpleBinaryReader.ReadList<SidAndAttributes>();
            IsExplicitUsernameInput = simpleBinaryReader.ReadBool();
        }

        /// <summary>
        /// Serialize this instance to a String
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Passes MAX_TO_STRING_ITEMS (100) for GroupSids so that a long group list is capped
            // in the log text. OriginalUserName prints as is, without the substitution used for
            // UserName.
            return SafeFormat.Format
            ("(UserName='{0}', UserSid={1}, GroupSids={2}, OriginalUserName={3}, IsExplicitUsernameInput={4})",
                Utilities.NoneIfNullOrEmpty(UserName),
                UserSid == null ? "<none>" : UserSid.ToString(),
                GroupSids == null ? "<none>" : GroupSids.ListToString(MAX_TO_STRING_ITEMS),
                OriginalUserName,
                IsExplicitUsernameInput);
        }
    }
}

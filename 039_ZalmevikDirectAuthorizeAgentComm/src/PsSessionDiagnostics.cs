/*
 * Records one PowerShell session seen by the agent (process and session ids, user, authentication
 * type, endpoint URL and creation time) for transfer in a diagnostics message. Serialize and
 * Deserialize handle the six fields in one fixed order, so any change must be made to both.
 */
using System;
using Zalmevik.Garratia;
using Cfw = Zalmevik.Garratia;

/**
 * Diagnostics - Powershell sessions diagnostics data
 */
namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /*
    Service Messages - Troubleshooting (Agent)
    */
    public class PsSessionDiagnostics : Serializable
    {
        public int ProcessId { get; set; }
        public int SessionId { get; set; }
        public string Username { get; set; }
        public string AuthType { get; set; }
        public string HttpUrl { get; set; }
        public DateTime? CreatedTime { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(ProcessId);
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.Write(Username);
            simpleBinaryWriter.Write(AuthType);
            simpleBinaryWriter.Write(HttpUrl);
            simpleBinaryWriter.Write(CreatedTime);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ProcessId = simpleBinaryReader.ReadInt32();
            SessionId = simpleBinaryReader.ReadInt32();
            Username = simpleBinaryReader.ReadString();
            AuthType = simpleBinaryReader.ReadString();
            HttpUrl = simpleBinaryReader.ReadString();
            CreatedTime = simpleBinaryReader.ReadDateTime();
        }

        public override string ToString()
        {
            // Null or empty text fields show through NoneIfNullOrEmpty. CreatedTime is converted
            // to the local zone and formatted with the "G" pattern, so the log reflects the
            // reading machine's clock settings rather than UTC.
            return Cfw.SafeFormat.Format(
                "ProcessId={0}, SessionId={1}, Username='{2}', AuthType='{3}', HttpUrl='{4}', CreatedTime={5}",
                ProcessId, SessionId, Username.NoneIfNullOrEmpty(), AuthType.NoneIfNullOrEmpty(), HttpUrl.NoneIfNullOrEmpty(),
                CreatedTime == null ? "<none>" : CreatedTime.Value.ToLocalTime().ToString("G"));
        }
    }
}

/*
 * Carries a snapshot of an agent's basic state (version, computer, joined domain, zone, audit
 * flags, agent state, clock reading and refresh deviation) across a binary channel and renders it
 * for logs. Serialize and Deserialize must visit the nine properties in the same order with
 * matching types, because the stream holds values only and no field names. ToString puts a
 * placeholder in place of empty strings and a missing time.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Cfw = Zalmevik.Garratia;

/**
 * Diagnostics - Agent basic diagnostics data
 */
namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /*
    Service Messages - Troubleshooting (Agent)
    */
    public class BasicDiagnostics : Serializable
    {
        public string Version { get; set; }
        public string Computer { get; set; }
        public string JoinedDomain { get; set; }
        public string ZoneCanonicalName { get; set; }
        public bool AuditEnabled { get; set; }
        public bool AuditAvailable { get; set; }
        public AgentState AgentState { get; set; }
        public DateTime? CurrentUtcTime { get; set; }
        public int RefreshDeviation { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(Computer);
            simpleBinaryWriter.Write(JoinedDomain);
            simpleBinaryWriter.Write(ZoneCanonicalName);
            simpleBinaryWriter.Write(AuditEnabled);
            simpleBinaryWriter.Write(AuditAvailable);
            // AgentState travels as its int value and is cast back on read, so renumbering or
            // reordering the enum members changes what a peer decodes.
            simpleBinaryWriter.Write((int)AgentState);
            // The nullable time is written with the writer's DateTime? overload, which Deserialize
            // pairs with ReadDateTime.
            simpleBinaryWriter.Write(CurrentUtcTime);
            simpleBinaryWriter.Write(RefreshDeviation);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Version = simpleBinaryReader.ReadString();
            Computer = simpleBinaryReader.ReadString();
            JoinedDomain = simpleBinaryReader.ReadString();
            ZoneCanonicalName = simpleBinaryReader.ReadString();
            AuditEnabled = simpleBinaryReader.ReadBool();
            AuditAvailable = simpleBinaryReader.ReadBool();
            // An int that matches no AgentState member still casts without error and then shows up
            // as a bare number in ToString.
            AgentState = (AgentState)simpleBinaryReader.ReadInt32();
            CurrentUtcTime = simpleBinaryReader.ReadDateTime();
            RefreshDeviation = simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            // RefreshDeviation is printed with a trailing percent sign, so a value of 12 renders
            // as "RefreshDeviation=12%".
            return Cfw.SafeFormat.Format(
                "(Version={0}, Computer={1}, JoinedDomain={2}, ZoneCanonicalName={3}, " +
                "AuditEnabled={4}, AuditAvailable={5}, AgentState={6}, CurrentUtcTime={7}, RefreshDeviation={8}%)",
                Version.NoneIfNullOrEmpty(), Computer.NoneIfNullOrEmpty(), JoinedDomain.NoneIfNullOrEmpty(),
                ZoneCanonicalName.NoneIfNullOrEmpty(), AuditEnabled, AuditAvailable, AgentState,
                CurrentUtcTime == null ? "<none>" : CurrentUtcTime.Value.ToString(), RefreshDeviation);
        }
    }
}

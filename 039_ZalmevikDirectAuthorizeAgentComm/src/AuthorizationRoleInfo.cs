using System;
using System.Collections.Generic;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// The AuthorizationRoleInfo class contains all data pertient to either an Assignment or Role search.
    /// Either the Assignments and/or Roles property will be null depending on the search type.
    /// </summary>
    public class AuthorizationRoleInfo : Serializable
    {
        /// <summary>
        /// Serialized first, as a list of AuthorizationEffectiveRole records.
        /// </summary>
        public List<AuthorizationEffectiveRole> EffectiveRoles { get; set; }

        /// <summary>
        /// Stored as a single Int32 value on the wire and cast back to LogonType on read.
        /// </summary>
        public LogonType PermittedLogonTypes { get; set; }

        public bool ConsoleAuditRequested { get; set; }

        public bool ConsoleAuditRequired { get; set; }

        /// <summary>
        /// The six audit flags are written and read in the pairs console, remote and PowerShell
        /// remote. Each pair puts the requested flag before the required flag.
        /// </summary>
        public bool RemoteAuditRequested { get; set; }

        public bool RemoteAuditRequired { get; set; }

        public bool PsRemoteAuditRequested { get; set; }

        public bool PsRemoteAuditRequired { get; set; }

        public bool RescueRight { get; set; }

        public List<AuthorizationAssignment> Assignments { get; set; }

        /// <summary>
        /// Written as a list of nested AuthorizationRole records, each of which carries its own
        /// list of rights.
        /// </summary>
        public List<AuthorizationRole> Roles { get; set; }

        /// <summary>
        /// Serializes the specified object
        /// </summary>
        /// <param name="simpleBinaryWriter"></param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // This order is the wire layout: effective roles, logon types, the six audit flags,
            // rescue right, assignments, then roles. Deserialize reads it back in the same
            // sequence.
            simpleBinaryWriter.WriteList<AuthorizationEffectiveRole>(EffectiveRoles);
            simpleBinaryWriter.Write((Int32)PermittedLogonTypes);
            simpleBinaryWriter.Write(ConsoleAuditRequested);
            simpleBinaryWriter.Write(ConsoleAuditRequired);
            simpleBinaryWriter.Write(RemoteAuditRequested);
            simpleBinaryWriter.Write(RemoteAuditRequired);
            simpleBinaryWriter.Write(PsRemoteAuditRequested);
            simpleBinaryWriter.Write(PsRemoteAuditRequired);
            simpleBinaryWriter.Write(RescueRight);
            // The element type is inferred from the list, so each assignment and role is written
            // through its own Serialize.
            simpleBinaryWriter.WriteList(Assignments);
            simpleBinaryWriter.WriteList(Roles);
        }

        /// <summary>
        /// Deserializes the specified object
        /// </summary>
        /// <param name="simpleBinaryReader"></param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Reads in the same order as Serialize. Each ReadList<T> names the element type that
            // the matching write used.
            EffectiveRoles = simpleBinaryReader.ReadList<AuthorizationEffectiveRole>();
            PermittedLogonTypes = (LogonType)simpleBinaryReader.ReadInt32();
            ConsoleAuditRequested = simpleBinaryReader.ReadBool();
            ConsoleAuditRequired = simpleBinaryReader.ReadBool();
            RemoteAuditRequested = simpleBinaryReader.ReadBool();
            RemoteAuditRequired = simpleBinaryReader.ReadBool();
            PsRemoteAuditRequested = simpleBinaryReader.ReadBool();
            PsRemoteAuditRequired = simpleBinaryReader.ReadBool();
            RescueRight = simpleBinaryReader.ReadBool();
            Assignments = simpleBinaryReader.ReadList<AuthorizationAssignment>();
            Roles = simpleBinaryReader.ReadList<AuthorizationRole>();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return SafeFormat.Format("(EffectiveRoles='{0}', PermittedLogonTypes={1}, ConsoleAuditRequested={2}, ConsoleAuditRequired={3}, RemoteAuditRequested={4}, RemoteAuditRequired={5}, PsRemoteAuditRequested={6}, PsRemoteAuditRequired={7}, RescueRight={8}, Assignments={9}, Roles={10})",
                EffectiveRoles == null ? "<none>" : EffectiveRoles.ListToString(),
                PermittedLogonTypes,
                ConsoleAuditRequested,
                ConsoleAuditRequired,
                RemoteAuditRequested,
                RemoteAuditRequired,
                PsRemoteAuditRequested,
                PsRemoteAuditRequired,
                RescueRight,
                Assignments == null ? "<none>" : Assignments.ListToString(),
                Roles == null ? "<none>" : Roles.ListToString());
        }
    }
}

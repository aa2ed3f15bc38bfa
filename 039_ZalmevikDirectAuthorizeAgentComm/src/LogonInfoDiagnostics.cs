using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;
using Extensions = Zalmevik.Garratia.Extensions;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Aditional logon atributes useful for diagnostics.
    /// </summary>
    public class LogonInfoDiagnostics : Serializable
    {
        /// <summary>
        /// Null session ID
        /// </summary>
        public const int NullSessionId = -1;

        /// <summary>
        /// Gets or sets the DZ logon identifier.  This is unique on a given machine.
        /// </summary>
        /// <value>
        /// The DZ logon identifier.
        /// </value>
        public Luid DzLogonId { get; set; }

        /// <summary>
        /// Gets or sets the logon GUID. This is unique across all machines.
        /// </summary>
        /// <value>
        /// The logon GUID.
        /// </value>
        public Guid LogonGuid { get; set; }

        /// <summary>
        /// Gets or sets the base logon identifier.
        /// </summary>
        /// <value>
        /// The base logon identifier.
        /// </value>
        public Luid BaseLogonId { get; set; }

        /// <summary>
        /// Gets or sets the name of the base SAM.
        /// </summary>
        /// <value>
        /// The name of the base SAM.
        /// </value>
        public SamName BaseSamName { get; set; }

        /// <summary>
        /// Gets or sets the elevated account information.
        /// </summary>
        /// <value>
        /// The elevated account.
        /// </value>
        public SerializableElevatedAccount ElevatedAccount { get; set; }

        /// <summary>
        /// Gets or sets the assigned role
        /// </summary>
        public RoleReference RoleReference { get; set; }

        /// <summary>
        /// Gets or sets the role reference in the interactive sessions asociated with the network credentials
        /// </summary>
        public List<RoleReference> NetworkRoleReferences { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating whether it's logon audit record should be generated
        /// </summary>
        public bool ShouldAudit { get; set; }

        /// <summary>
        /// Serializes the specified binary writer.
        /// </summary>
        /// <param name="simpleBinaryWriter">The binary writer.</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // Fields are written in a fixed order that Deserialize reads back in exactly the same
            // order; adding, removing or reordering a field here breaks reading of data written by
            // the other side unless Deserialize changes with it.
            Extensions.Write(simpleBinaryWriter, DzLogonId);
            simpleBinaryWriter.Write(LogonGuid);
            Extensions.Write(simpleBinaryWriter, BaseLogonId);
            // Reference-typed members such as the SAM name, elevated account and role are written
            // through the generic writer, which Deserialize reads back with Read<T>, so a null
            // here must be representable by that pair.
            simpleBinaryWriter.Write(BaseSamName);
            simpleBinaryWriter.Write(ElevatedAccount);
            simpleBinaryWriter.Write(RoleReference);
            // The list is written as a whole; Deserialize reads it with ReadList, so the element
            // type must stay RoleReference on both sides.
            simpleBinaryWriter.WriteList(NetworkRoleReferences);
            simpleBinaryWriter.Write(ShouldAudit);
        }

        /// <summary>
        /// Deserializes the specified binary reader.
        /// </summary>
        /// <param name="simpleBinaryReader">The binary reader.</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Reads mirror Serialize field for field; a mismatch in order or type shifts every
            // later field.
            DzLogonId = Extensions.ReadLuid(simpleBinaryReader);
            LogonGuid = simpleBinaryReader.ReadGuid();
            BaseLogonId = Extensions.ReadLuid(simpleBinaryReader);
            BaseSamName = simpleBinaryReader.Read<SamName>();
            ElevatedAccount = simpleBinaryReader.Read<SerializableElevatedAccount>();
            RoleReference = simpleBinaryReader.Read<RoleReference>();
            NetworkRoleReferences = simpleBinaryReader.ReadList<RoleReference>();
            ShouldAudit = simpleBinaryReader.ReadBool();
        }

        /// <summary>
        /// Return a string representation of this object.
        /// </summary>
        /// <returns>
        /// A string that represents this object.
        /// </returns>
        public override string ToString()
        {
            return SafeFormat.Format("(DzLogonId={0}, LogonGuid={1}, BaseLogonId={2}, BaseSamName={3}, ElevatedAccount={4}, RoleReference={5}, NetworkRoleReferences={6}, ShouldAudit={7})",
                DzLogonId,
                LogonGuid,
                BaseLogonId,
                BaseSamName == null ? "<none>" : BaseSamName.ToString(),
                ElevatedAccount == null ? "<none>" : ElevatedAccount.ToString(),
                RoleReference == null ? "<none>" : RoleReference.ToString(),
                NetworkRoleReferences == null ? "<none>" : NetworkRoleReferences.ListToString(),
                ShouldAudit);
        }
    }
}

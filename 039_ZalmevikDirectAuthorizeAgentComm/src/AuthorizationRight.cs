/*
 * Carries one right: its type, priority, account settings, group and application-matching lists,
 * and authentication requirement. The record is written to and read from a binary stream in a
 * fixed positional order. Lists of strings use the string-list calls, and the criteria list uses
 * the generic list calls, so each AuthorizationCriteria element goes through its own
 * serialization. ToString shows missing values with placeholders and gives Arguments three display
 * states.
 */
using System;
using System.Collections.Generic;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Use to send Role information from the Login Service data store to the Standalone Server which will return an Authorization
    /// </summary>
    /// <seealso cref="Zalmevik.Garratia.Serializable" />
    public class AuthorizationRight : Serializable
    {
        public RightReference RightReference { get; set; }

        public RightType RightType { get; set; }

        public string Description { get; set; }

        public int Priority { get; set; }

        public string CanonicalName { get; set; }

        public ElevatedAccountType AccountType { get; set; }

        public List<string> AdditionalGroups { get; set; }

        public string ServiceAccount { get; set; }

        /// <summary>
        /// A nested list. Each element is serialized by AuthorizationCriteria, so a change to that
        /// type's layout changes this record's stream too.
        /// </summary>
        public List<AuthorizationCriteria> ApplicationCriteria { get; set; }

        public string Application { get; set; }

        public List<string> Path { get; set; }

        /// <summary>
        /// ToString tells three states apart: null prints "&lt;any&gt;", an empty string prints
        /// "&lt;not permitted&gt;", and any other value prints as given.
        /// </summary>
        public string Arguments { get; set; }

        public bool MatchCase { get; set; }

        /// <summary>
        /// Stored on the wire as a 16-bit unsigned value, not the 32-bit width used for the other
        /// enums here.
        /// </summary>
        public AuthenticationType AuthRequired { get; set; }

        /// <summary>
        /// Serializes the specified object
        /// </summary>
        /// <param name="simpleBinaryWriter"></param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The order of these writes is the wire layout that Deserialize mirrors. Inserting a
            // field anywhere means inserting the matching read at the same position.
            simpleBinaryWriter.Write(RightReference);
            // RightType and AccountType are written as Int32, and AuthRequired as UInt16. Each
            // reader call must use the same width, or the stream goes out of step.
            simpleBinaryWriter.Write((Int32)RightType);
            simpleBinaryWriter.Write(Description);
            simpleBinaryWriter.Write(Priority);
            simpleBinaryWriter.Write(CanonicalName);
            simpleBinaryWriter.Write((Int32)AccountType);
            simpleBinaryWriter.WriteStringList(AdditionalGroups);
            simpleBinaryWriter.Write(ServiceAccount);
            simpleBinaryWriter.WriteList(ApplicationCriteria);
            simpleBinaryWriter.Write(Application);
            simpleBinaryWriter.WriteStringList(Path);
            simpleBinaryWriter.Write(Arguments);
            simpleBinaryWriter.Write(MatchCase);
            simpleBinaryWriter.Write((UInt16)AuthRequired);
        }

        /// <summary>
        /// Deserializes the specified object
        /// </summary>
        /// <param name="simpleBinaryReader"></param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Reads in the same order as Serialize, with matching calls: ReadStringList for the
            // string lists, ReadList<T> for the criteria, and ReadUInt16 for AuthRequired.
            RightReference = simpleBinaryReader.Read<RightReference>();
            RightType = (RightType)simpleBinaryReader.ReadInt32();
            Description = simpleBinaryReader.ReadString();
            Priority = simpleBinaryReader.ReadInt32();
            CanonicalName = simpleBinaryReader.ReadString();
            AccountType = (ElevatedAccountType)simpleBinaryReader.ReadInt32();
            AdditionalGroups = simpleBinaryReader.ReadStringList();
            ServiceAccount = simpleBinaryReader.ReadString();
            ApplicationCriteria = simpleBinaryReader.ReadList<AuthorizationCriteria>();
            Application = simpleBinaryReader.ReadString();
            Path = simpleBinaryReader.ReadStringList();
            Arguments = simpleBinaryReader.ReadString();
            MatchCase = simpleBinaryReader.ReadBool();
            AuthRequired = (AuthenticationType)simpleBinaryReader.ReadUInt16();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return SafeFormat.Format("(RightReference='{0}', RightType={1}, Description={2}, Priority={3}, CanonicalName={4}, AccountType={5}, AdditionalGroups={6}, ServiceAccount={7}, ApplicationCriteria='{8}', Application='{9}', Path={10}, Arguments='{11}', MatchCase={12}, AuthRequired={13})",
                RightReference == null ? "<none>" : RightReference.ToString(),
                RightType,
                Description.NoneIfNullOrEmpty(),
                Priority,
                CanonicalName.NoneIfNullOrEmpty(),
                AccountType,
                AdditionalGroups == null ? "<none>" : AdditionalGroups.ListToString(),
                ServiceAccount.NoneIfNullOrEmpty(),
                ApplicationCriteria == null ? "<none>" : ApplicationCriteria.ListToString(),
                Application.NoneIfNullOrEmpty(),
                Path == null ? "<none>" : Path.ListToString(),
                Arguments == null ? "<any>" : Arguments == string.Empty ? "<not permitted>" : Arguments,
                MatchCase,
                AuthRequired);
        }
    }
}

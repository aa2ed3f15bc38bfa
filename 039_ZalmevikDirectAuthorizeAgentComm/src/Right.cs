using System;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Class representing a Right.
    /// </summary>
    public class Right : Serializable
    {
        /// <summary>
        /// Version number for use when serializing
        /// </summary>
        private const short Version = 2;

        /// <summary>
        /// The reference to our value
        /// </summary>
        public RightReference RightReference { get; set; }

        /// <summary>
        /// The description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The priority
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// The elevated account attributes
        /// </summary>
        public ElevatedAccount ElevatedAccount { get; set; }

        /// <summary>
        /// The canonical name
        /// </summary>
        public string CanonicalName { get; set; }

        /// <summary>
        /// Does activating this right require authentication first?
        /// </summary>
        public AuthenticationType AuthRequired { get; set; }

        #region serialization

        /// <summary>
        /// See base class.
        /// </summary>
        public override bool IsInClassHierarchy
        {
            get { return true; }
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <param name="simpleBinaryWriter">The SimpleBinaryWriter to write to</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The version goes first so a reader can reject a stream written by a newer layout
            // before touching any field.
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(RightReference);
            simpleBinaryWriter.Write(Description);
            simpleBinaryWriter.Write(Priority);
            simpleBinaryWriter.Write(ElevatedAccount);
            simpleBinaryWriter.Write(CanonicalName);
            // Written as a ushort from version 2 on; older streams held a single bool here, which
            // Deserialize maps to 0 or 1.
            simpleBinaryWriter.Write((ushort)AuthRequired);
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <exception cref="IncompatibleVersionException">Thrown when the version number in the byte stream is wrong</exception>
        /// <param name="simpleBinaryReader">The SimpleBinaryReader to read from</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            var version = simpleBinaryReader.ReadInt16();
            // Older versions are accepted and read with defaults; only a stream newer than this
            // class is refused.
            if (version > Version)
                throw new IncompatibleVersionException(this, Version, version);

            // Fields must be read in exactly the order Serialize writes them, since the stream
            // carries no field names.
            RightReference = simpleBinaryReader.Read<RightReference>();
            Description = simpleBinaryReader.ReadString();
            Priority = simpleBinaryReader.ReadInt32();
            ElevatedAccount = simpleBinaryReader.Read<ElevatedAccount>();
            CanonicalName = simpleBinaryReader.ReadString();
            // Version 1 stored a bool, so a v1 stream can only yield the values 0 or 1 of
            // AuthenticationType.
            AuthRequired = (AuthenticationType)(version >= 2 ? simpleBinaryReader.ReadUInt16() : Convert.ToUInt16(simpleBinaryReader.ReadBool()));
        }
        #endregion

        /// <summary>
        /// Common implementation of ToString, callable from derived classes
        /// </summary>
        protected string BaseToString()
        {
            // Null or empty members print as a placeholder so a partly filled right still logs
            // without throwing.
            return SafeFormat.Format("RightReference='{0}', Description='{1}', Priority={2}, ElevatedAccount={3}, CanonicalName={4}, AuthRequired={5}",
                RightReference == null ? "<none>" : RightReference.ToString(),
                Description.NoneIfNullOrEmpty(),
                Priority,
                ElevatedAccount == null ? "<none>" : ElevatedAccount.ToString(),
                CanonicalName.NoneIfNullOrEmpty(),
                AuthRequired);
        }

        /// <summary>
        /// See base class
        /// </summary>
        /// <returns>A string summarizing the instance of this class</returns>
        public override string ToString()
        {
            return SafeFormat.Format("({0})", BaseToString());
        }
    }
}

using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Class representing a role assignment
    /// </summary>
    public class RoleAssignment : Serializable
    {
        /// <summary>
        /// Version number for use when serializing
        /// </summary>
        private const short Version = 2;

        /// <summary>
        /// Handle of the requested assignee (user or group)
        /// </summary>
        public string AssigneeHandle { get; set; }

        /// <summary>
        /// Handle of the zone hosting the role
        /// </summary>
        public string ZoneHandle { get; set; }

        /// <summary>
        /// Sid of the assignee (user or group)
        /// </summary>
        public SerializableSid Sid { get; set; }

        /// <summary>
        /// True if sid is for a group
        /// </summary>
        public bool SidIsGroup { get; set; }

        /// <summary>
        /// True if the sid is for a local user/group
        /// </summary>
        public bool SidIsLocal { get; set; }

        /// <summary>
        /// When the user or group assignment starts
        /// </summary>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// When the user or group assignment ends (null if never)
        /// </summary>
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Reference to the role
        /// </summary>
        public RoleReference RoleReference { get; set; }

        /// <summary>
        /// Handle of the role
        /// </summary>
        public string RoleHandle { get; set; }

        /// <summary>
        /// Canonical name of the assignee, at the time the assignment was created (note: match the case of the last known canonical name)
        /// </summary>
        public string CanonicalName { get; set; }

        /// <summary>
        /// Canonical name of the parent zone, at the time the assignment was created (note: match the case of the last known canonical name)
        /// </summary>
        public string ZoneCanonicalName { get; set; }

        /// <summary>
        /// Contains the custom attributes name value pairs colon seperated and each pair is separated by |
        /// Format - P1_NAME:P1_VALUE|P2_NAME:P2_VALUE
        /// </summary>
        public string CustomAttributesString { get; set; }

        #region serialization

        /// <summary>
        /// See base class.
        /// </summary>
        public override bool IsInClassHierarchy
        {
            // Returns true so the base class handles this type as part of a class hierarchy when
            // writing and reading.
            get { return true; }
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <param name="simpleBinaryWriter">The SimpleBinaryWriter to write to</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // Bump Version whenever a field is appended here, and teach Deserialize to default it
            // for older streams.
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(AssigneeHandle);
            simpleBinaryWriter.Write(ZoneHandle);
            simpleBinaryWriter.Write(Sid);
            simpleBinaryWriter.Write(SidIsGroup);
            simpleBinaryWriter.Write(SidIsLocal);
            simpleBinaryWriter.Write(StartTime);
            simpleBinaryWriter.Write(EndTime);
            simpleBinaryWriter.Write(RoleReference);
            simpleBinaryWriter.Write(RoleHandle);
            simpleBinaryWriter.Write(CanonicalName);
            simpleBinaryWriter.Write(ZoneCanonicalName);
            // Added in version 2; it must stay last so version 1 readers' layout is unchanged up
            // to this point.
            simpleBinaryWriter.Write(CustomAttributesString);
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <exception cref="IncompatibleVersionException">Thrown when the version number in the byte stream is wrong</exception>
        /// <param name="simpleBinaryReader">The SimpleBinaryReader to read from</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Streams at or below Version are read; only a newer stream raises
            // IncompatibleVersionException.
            var version = simpleBinaryReader.ReadInt16();
            if (version > Version)
                throw new IncompatibleVersionException(this, Version, version);

            AssigneeHandle = simpleBinaryReader.ReadString();
            ZoneHandle = simpleBinaryReader.ReadString();
            Sid = simpleBinaryReader.Read<SerializableSid>();
            SidIsGroup = simpleBinaryReader.ReadBool();
            SidIsLocal = simpleBinaryReader.ReadBool();
            // Start and end times are nullable; a null start means immediate and a null end means
            // no expiry, as ToString shows.
            StartTime = simpleBinaryReader.ReadDateTime();
            EndTime = simpleBinaryReader.ReadDateTime();
            RoleReference = simpleBinaryReader.Read<RoleReference>();
            RoleHandle = simpleBinaryReader.ReadString();
            CanonicalName = simpleBinaryReader.ReadString();
            ZoneCanonicalName = simpleBinaryReader.ReadString();
            // A version 1 stream has no custom attributes, so the property is left null rather
            // than empty.
            CustomAttributesString = version >= 2 ? simpleBinaryReader.ReadString() : null;
        }
        #endregion

        /// <summary>
        /// Common implementation of ToString, callable from derived classes
        /// </summary>
        protected string BaseToString()
        {
            // The RoleDn label actually prints RoleHandle; times are converted to local time for
            // logs only.
            return SafeFormat.Format("RoleReference={0}, AssigneeHandle='{1}', ZoneHandle='{2}', Sid={3}, SidIsGroup={4}, SidIsLocal={5}, StartTime={6}, EndTime={7}, RoleDn='{8}', CanonicalName='{9}', ZoneCanonicalName='{10}', CustomAttributesString='{11}'",
                RoleReference == null ? "<none>" : RoleReference.ToString(),
                AssigneeHandle.NoneIfNullOrEmpty(),
                ZoneHandle.NoneIfNullOrEmpty(),
                Sid == null ? "<none>" : Sid.ToString(),
                SidIsGroup,
                SidIsLocal,
                StartTime.HasValue ? StartTime.Value.ToLocalTime().ToString() : "<start immediately>",
                EndTime.HasValue   ? EndTime.Value.ToLocalTime().ToString() : "<never expires>",
                RoleHandle.NoneIfNullOrEmpty(),
                CanonicalName.NoneIfNullOrEmpty(),
                ZoneCanonicalName.NoneIfNullOrEmpty(),
                CustomAttributesString ?? string.Empty);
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

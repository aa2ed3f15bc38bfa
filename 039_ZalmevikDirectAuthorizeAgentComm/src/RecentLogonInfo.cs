using Zalmevik.Garratia;
using System;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Information to verify one factor
    /// </summary>
    public class RecentLogonInfo : Serializable
    {
        /// <summary>
        /// The SID of the user
        /// </summary>
        public SerializableSid Sid { get; set; }

        /// <summary>
        /// Last interactive login time
        /// </summary>
        public DateTime? LastLogon { get; set; }

        /// <summary>
        /// Serializes the specified binary writer.
        /// </summary>
        /// <param name="simpleBinaryWriter">The binary writer.</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // Sid is written before LastLogon and must be read back in the same order.
            simpleBinaryWriter.Write(Sid);
            // LastLogon is nullable; the nullable overload is used so "no logon recorded" survives
            // the round trip.
            simpleBinaryWriter.Write(LastLogon);
        }

        /// <summary>
        /// Deserializes the specified binary reader.
        /// </summary>
        /// <param name="simpleBinaryReader">The binary reader.</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Sid = simpleBinaryReader.Read<SerializableSid>();
            // ReadDateTime must pair with the nullable Write above so a missing time comes back as
            // null.
            LastLogon = simpleBinaryReader.ReadDateTime();
        }

        /// <summary>
        /// Return a string representation of this object.
        /// </summary>
        /// <returns>
        /// A string that represents this object.
        /// </returns>
        public override string ToString()
        {
            // The stored time is shown in local time only for display; the stored value is not
            // changed.
            return SafeFormat.Format("(Sid={0}, LastLogon={1})",
                Sid == null ? "<none>" : Sid.ToString(),
                LastLogon == null ? "<none>" : LastLogon.Value.ToLocalTime().ToString());
        }
    }
}

using System;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Represents a reference to a Right.  All Rights have associated names and zones.
    /// </summary>
    public class RightReference : Serializable
    {
        /// <summary>
        /// Name of the Right
        /// </summary>
        public string RightName { get; set; }

        /// <summary>
        /// Container where the right is located
        /// </summary>
        public string ZoneName { get; set; }

        /// <summary>
        /// Initializes a new instance of the Right class with no members set.
        /// </summary>
        public RightReference()
        {
        }

        /// <summary>
        /// Given a string in name/zone format, initialize the reference
        /// </summary>
        /// <param name="reference">A string of the form name/zone</param>
        /// <exception cref="ArgumentException">Thrown when appropriate</exception>
        public RightReference(string reference)
        {
            // A reference needs exactly one slash: "Admin/Zone1" splits into two parts, while
            // "a/b/c" gives three and is rejected, so neither name may contain '/'.
            if (string.IsNullOrEmpty(reference)) throw new ArgumentException("Right reference may not be null or empty", "reference");
            var parts = reference.Split('/');
            if (parts.Length != 2) throw new ArgumentException("Right reference must be of form 'name/zone'");
            RightName = parts[0];
            ZoneName = parts[1];
        }

        /// <summary>
        /// See base class
        /// </summary>
        /// <param name="simpleBinaryWriter">Stream to serialize to</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // This type writes no version number, so adding a field here breaks every stream
            // written earlier.
            simpleBinaryWriter.Write(RightName);
            simpleBinaryWriter.Write(ZoneName);
        }

        /// <summary>
        /// See base class
        /// </summary>
        /// <param name="simpleBinaryReader">Stream to read from</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            RightName = simpleBinaryReader.ReadString();
            ZoneName = simpleBinaryReader.ReadString();
        }

        /// <summary>
        /// See base class
        /// </summary>
        /// <param name="obj">Object to compare with this</param>
        /// <returns>True if this and obj are the same</returns>
        public override bool Equals(object obj)
        {
            // Equality compares both names with ordinal string equality, so names differing only
            // in case are different references.
            if (obj == null || !(obj is RightReference))
                return false;

            var other = (RightReference) obj;
            return (Equals(other.RightName, RightName) && Equals(other.ZoneName, ZoneName));
        }

        /// <summary>
        /// See base class
        /// </summary>
        /// <returns>Hashcode for this</returns>
        public override int GetHashCode()
        {
            // XOR of the two hashes makes "a/b" and "b/a" hash alike; they still differ under
            // Equals, and a null name adds nothing.
            var hash = 0;
            if (RightName != null)
                hash ^= RightName.GetHashCode();
            if (ZoneName != null)
                hash ^= ZoneName.GetHashCode();

            return hash;
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <returns>String representation of this object</returns>
        public override string ToString() {
            // Prints in the same name/zone form that the string constructor parses.
            return SafeFormat.Format("{0}/{1}", RightName.NoneIfNullOrEmpty(), ZoneName.NoneIfNullOrEmpty());
        }
    }
}

using System;
using System.Collections.Generic;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// The BindingDiagnostics class encapsulates somewhat detailed diagnostic information about
    /// cross-forest domain connectivity and LDAP connections.
    /// </summary>
    public class BindingDiagnostics : Serializable
    {
        /// <summary>
        /// The diagnostatics for each forest
        /// </summary>
        public List<ForestDiagnostics> ForestDiagnostics { get; set; }

        /// <summary>
        /// Serializes the specified object
        /// </summary>
        /// <param name="simpleBinaryWriter"></param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The whole record is just this list, so its serialized form is the list encoding
            // alone.
            simpleBinaryWriter.WriteList<ForestDiagnostics>(this.ForestDiagnostics);
        }

        /// <summary>
        /// Deserializes the specified object
        /// </summary>
        /// <param name="simpleBinaryReader"></param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // The list is restored as written, and may be null. ToString handles null.
            this.ForestDiagnostics = simpleBinaryReader.ReadList<ForestDiagnostics>();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return SafeFormat.Format("(ForestDiagnostics={0})",
                this.ForestDiagnostics == null ? "<none>" : this.ForestDiagnostics.ListToString());
        }
    }
}

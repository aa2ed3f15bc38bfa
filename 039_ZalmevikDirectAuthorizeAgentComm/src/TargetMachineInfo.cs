using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Information about the target machine
    /// </summary>
    public class TargetMachineInfo : Serializable
    {
        /// <summary>
        /// name of the target
        /// </summary>
        public string TargetName { get; set; }

        public bool IsDzEnabled { get; set; }

        #region serialization

        /// <summary>
        /// See base class.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // No version is written; appending a field changes the layout for all readers.
            simpleBinaryWriter.Write(TargetName);
            simpleBinaryWriter.Write(IsDzEnabled);
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            TargetName = simpleBinaryReader.ReadString();
            IsDzEnabled = simpleBinaryReader.ReadBool();
        }
        #endregion

        /// <summary>
        /// See base class.
        /// </summary>
        public override string ToString()
        {
            // TargetName is printed as is, with no placeholder when null or empty.
            return SafeFormat.Format("(TargetName='{0}', IsDzEnabled='{1}')",
                TargetName, IsDzEnabled);
        }
    }
}

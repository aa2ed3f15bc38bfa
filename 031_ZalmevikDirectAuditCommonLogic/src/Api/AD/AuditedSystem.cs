/*
 * Holds one audited system's settings as public fields, and builds the binary form of its Sid
 * string each time SidBinary is read.
 */
#region using
using System;
using System.Security.Principal;
#endregion

namespace Zalmevik.DirectAudit.Common.Logic.Api.AD
{

    public class AuditedSystem
    {
        public string Name;
        public Int16 Type;
        public string Sid;
        public byte? AdvancedMonitoring;
        public byte SessionReviews;
        public byte? DeploymentType;
        public DateTime LastUpdateTime;
        public string Version;
        /// <summary>
        /// SID converted to byte array
        /// </summary>
        public byte[] SidBinary
        {
            get
            {
                if (String.IsNullOrEmpty(Sid))
                {
                    // A null or empty Sid gives a zero-length array, not null.
                    return new byte[0];
                }
                SecurityIdentifier sidObj = new SecurityIdentifier(Sid);
                // The buffer is sized to the SID's own binary length. GetBinaryForm then fills it
                // from offset 0, and a new array is returned on every read.
                byte[] BinarySid = new byte[sidObj.BinaryLength];
                sidObj.GetBinaryForm(BinarySid, 0);
                return BinarySid;
            }
        }
    }
}

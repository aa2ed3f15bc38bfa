/*
 * Serializable description of an enrollment group by name, SID, GUID, OU and policy, all kept as
 * strings.
 */
using System;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class EnrollmentGroupInfo
    {
        public string Name { get; set; }

        public string Sid { get; set; }

        public string Guid { get; set; }

        public string Ou { get; set; }

        public string Policy { get; set; }
    }
}

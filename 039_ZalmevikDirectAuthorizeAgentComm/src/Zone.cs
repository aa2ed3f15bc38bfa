/*
 * Zone is written to a binary stream and rebuilt from it, with a format version at the front.
 * Serialize writes that version and then the five fields in a fixed order. Deserialize reads them
 * back in the same order and uses the stored version to decide how the tenant was encoded. This
 * lets streams written in older formats still load. IsZoneHierarchyEqual compares two ordered zone
 * lists by handle only.
 */
using System;
using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Zone model
    /// </summary>
    public class Zone : Serializable
    {
        /// <summary>
        /// Current format version, written first by Serialize; Deserialize accepts any stream
        /// version up to this value.
        /// </summary>
        private const short Version = 3;

        /// <summary>
        /// Friendly name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Globally unique identifier
        /// </summary>
        public string ZoneHandle { get; set; }
        /// <summary>
        /// Free-format description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Parent zone
        /// </summary>
        public string ParentZoneHandle { get; set; }
        /// <summary>
        /// Tenant
        /// </summary>
        public Tenant Tenant { get; set; }
        ///<inheritdoc/>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The version goes first so a reader can check it before anything else; the writes
            // below must stay in the same order as the reads in Deserialize.
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(Name);
            simpleBinaryWriter.Write(ZoneHandle);
            simpleBinaryWriter.Write(Description);
            simpleBinaryWriter.Write(ParentZoneHandle);
            simpleBinaryWriter.Write(Tenant);
        }
        ///<inheritdoc/>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            short version = simpleBinaryReader.ReadInt16();
            // A stream marked 4 against a Version of 3 throws here, while 1 to 3 are read.
            if (version > Version) {
                throw new IncompatibleVersionException(this, Version, version);
            }

            Name = simpleBinaryReader.ReadString();
            ZoneHandle = simpleBinaryReader.ReadString();
            Description = simpleBinaryReader.ReadString();
            ParentZoneHandle = simpleBinaryReader.ReadString();
            // The four strings are laid out the same in every version; only the tenant field
            // differs.
            switch (version) {
                case 1:
                    {
                        // Version 1 streams carry no tenant at all.
                        Tenant = null;
                        break;
                    }

                case 2:
                    {
                        // Version 2 stored the tenant as a Uri token, and a null token gives a
                        // null Tenant.
                        Uri tenantToken = simpleBinaryReader.ReadUri();
                        Tenant = tenantToken != null ? new Tenant(tenantToken) : null;
                        break;
                    }

                case 3:
                    {
                        // Version 3 stores the tenant as a nested serialized object, matching
                        // Write(Tenant) in Serialize.
                        Tenant = simpleBinaryReader.Read<Tenant>();
                        break;
                    }
            }
        }

        /// <summary>
        /// In the zone rbac scenario, the zone hierarchy are provisioned first, so the equality
        /// can be determined by zoneHandle
        /// </summary>
        public static bool IsZoneHierarchyEqual(List<Zone> zoneHierarchy1, List<Zone> zoneHierarchy2)
        {
            // Two null lists count as equal, but exactly one null list does not.
            if (zoneHierarchy1 == null && zoneHierarchy2 == null)
            {
                return true;
            }
            if (zoneHierarchy1 == null || zoneHierarchy2 == null || zoneHierarchy1.Count != zoneHierarchy2.Count)
            {
                return false;
            }
            // Handles are compared position by position, so [A, B] and [B, A] are unequal. The
            // comparison ignores case, so "ab" matches "AB".
            for (int i = 0; i < zoneHierarchy1.Count; i++)
            {
                if (!zoneHierarchy1[i].ZoneHandle.Equals(zoneHierarchy2[i].ZoneHandle, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Empty or null strings are shown through NoneIfNullOrEmpty instead of as blanks.
            return SafeFormat.Format(@"(Name='{0}', ZoneHandle={1}, Description='{2}', ParentZone='{3}', Tenant='{4}')",
                Name.NoneIfNullOrEmpty(),
                ZoneHandle.NoneIfNullOrEmpty(),
                Description.NoneIfNullOrEmpty(),
                ParentZoneHandle.NoneIfNullOrEmpty(),
                Tenant);
        }
    }
}

/*
 * Persists agent cache data as binary files, one file per kind: role assignment lists, zone
 * hierarchy, connectors, zone local accounts, and managed local users and groups. Each file holds
 * an Int32 item count followed by that many items written through SimpleBinaryWriter, and each
 * loader reads the count and then exactly that many items. Most Save methods delete the file when
 * given null, and the matching Load methods return null when the file is absent, so a null list
 * round-trips as a missing file. Connector loading also falls back to two legacy formats and
 * starts DNS resolution on what it reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public static class CacheUtilities
    {
        /// <summary>
        /// Unlike the other loaders, this one has no existence check. A missing file surfaces as
        /// the exception FileStream raises for FileMode.Open, and the method never returns null.
        /// </summary>
        public static IEnumerable<RoleAssignmentList> LoadLocalRoleAssignments(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open))
            {
                stream.Seek(0, SeekOrigin.Begin);
                var reader = new SimpleBinaryReader(stream);
                var results = new List<RoleAssignmentList>();
                // The loop relies on this count and reads exactly that many items. A count of 0
                // gives an empty list, not null.
                int count = reader.ReadInt32();
                for (int i = 0; i < count; ++i)
                {
                    RoleAssignmentList roleAssignmentList = reader.Read<RoleAssignmentList>();
                    results.Add(roleAssignmentList);
                }
                return results;
            }
        }

        public static void SaveLocalRoleAssignments(string filePath, IEnumerable<RoleAssignmentList> roleAssignments)
        {
            // FileMode.Create replaces any existing file, so the previous contents are gone even
            // if a later write throws.
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                var writer = new SimpleBinaryWriter(stream);
                // Count() and the foreach each enumerate roleAssignments. The sequence must yield
                // the same items both times, or the stored count will not match the items that
                // follow it.
                writer.Write(roleAssignments.Count());
                foreach (var roleAssignment in roleAssignments)
                {
                    writer.Write(roleAssignment);
                }
                // Flush pushes anything the writer holds onto the stream before the using block
                // closes it.
                writer.Flush();
            }
        }

        public static List<Zone> LoadZoneHierarchy(string filePath)
        {
            // A missing file means no cached hierarchy. Callers get null rather than an empty
            // list, so they can tell it apart from a cached empty hierarchy.
            if (!File.Exists(filePath))
            {
                return null;
            }

            using (var stream = new FileStream(filePath, FileMode.Open))
            {
                stream.Seek(0, SeekOrigin.Begin);
                var reader = new SimpleBinaryReader(stream);
                var results = new List<Zone>();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; ++i)
                {
                    Zone item = reader.Read<Zone>();
                    results.Add(item);
                }
                return results;
            }
        }

        public static void SaveZoneHierarchy(string filePath, List<Zone> zoneHierarchy)
        {
            // Null deletes the cache file, so the next LoadZoneHierarchy returns null. File.Delete
            // does not throw when the file is already gone.
            if (zoneHierarchy == null)
            {
                File.Delete(filePath);
                return;
            }

            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                var writer = new SimpleBinaryWriter(stream);
                writer.Write(zoneHierarchy.Count);
                foreach (var zone in zoneHierarchy)
                {
                    writer.Write(zone);
                }
                writer.Flush();
            }
        }

        public static List<Connector> LoadConnectors(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            using (var stream = new FileStream(filePath, FileMode.Open))
            {
                var connectors = new List<Connector>();
                // Formats are tried newest first: Connector, then ConnectorLegacyV2, then
                // ConnectorLegacyV1. Each attempt rewinds the same stream, and a failure in the V1
                // attempt propagates to the caller, with the using block closing the stream.
                try
                {
                    connectors = ReadConnectors(stream, simpleBinaryReader => simpleBinaryReader.Read<Connector>());
                }
                catch (Exception ex)
                {
                    // Failures of the newer formats are logged at verbose level and swallowed so
                    // the next format can be tried.
                    Log.Verbose("Failed to deserialize connector cache. Reason: {0}", ex);
                    try
                    {
                        connectors = ReadConnectors(stream, simpleBinaryReader => simpleBinaryReader.Read<ConnectorLegacyV2>());
                    }
                    catch (Exception ex2)
                    {
                        Log.Verbose("Failed to deserialize connector cache. Reason: {0}", ex2);
                        connectors = ReadConnectors(stream, simpleBinaryReader => simpleBinaryReader.Read<ConnectorLegacyV1>());
                    }
                }

                // By this point BeginResolve has been called on each connector during reading. The
                // whole list is then handed to ConnectorHelper.DnsResolveWaitAll with
                // AgentSettings.DNSResovleTimeout.
                ConnectorHelper.DnsResolveWaitAll(connectors, AgentSettings.DNSResovleTimeout);
                return connectors;
            }
        }

        /// <summary>
        /// Reads the count-prefixed list from the start of fs using the item reader the caller
        /// supplies, so one loop serves all three formats. The legacy types must convert to
        /// Connector for the lambdas to compile.
        /// </summary>
        private static List<Connector> ReadConnectors(FileStream fs, Func<SimpleBinaryReader, Connector> readConnector)
        {
            // The rewind is what lets a failed attempt be retried on the same open stream from
            // byte 0.
            fs.Seek(0, SeekOrigin.Begin);
            var reader = new SimpleBinaryReader(fs);
            var results = new List<Connector>();
            int count = reader.ReadInt32();

            for (int i = 0; i < count; ++i)
            {
                Connector connector = readConnector(reader);
                connector.BeginResolve();
                results.Add(connector);
            }
            return results;
        }

        public static void SaveConnectors(string filePath, List<Connector> connectors)
        {
            // Null removes the file, which LoadConnectors then reports as null.
            if (connectors == null)
            {
                File.Delete(filePath);
                return;
            }

            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                var writer = new SimpleBinaryWriter(stream);
                writer.Write(connectors.Count);
                foreach (var connector in connectors)
                {
                    writer.Write(connector);
                }
                writer.Flush();
            }
        }

        public static List<ZoneLocalAccounts> LoadZoneLocalAccounts(string filePath)
        {
            // An absent file gives null, matching SaveZoneLocalAccounts deleting the file when
            // handed null.
            if (!File.Exists(filePath))
            {
                return null;
            }

            using (var stream = new FileStream(filePath, FileMode.Open))
            {
                stream.Seek(0, SeekOrigin.Begin);
                var reader = new SimpleBinaryReader(stream);
                var results = new List<ZoneLocalAccounts>();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; ++i)
                {
                    ZoneLocalAccounts localAccounts = reader.Read<ZoneLocalAccounts>();
                    results.Add(localAccounts);
                }
                return results;
            }
        }

        public static void SaveZoneLocalAccounts(string filePath, List<ZoneLocalAccounts> zoneLocalAccounts)
        {
            if (zoneLocalAccounts == null)
            {
                File.Delete(filePath);
                return;
            }

            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                var writer = new SimpleBinaryWriter(stream);
                writer.Write(zoneLocalAccounts.Count);
                foreach (var localAccount in zoneLocalAccounts)
                {
                    writer.Write(localAccount);
                }
                writer.Flush();
            }
        }

        public static List<ZoneLocalUser> LoadManagedLocalUsers(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            using (var stream = new FileStream(filePath, FileMode.Open))
            {
                stream.Seek(0, SeekOrigin.Begin);
                var reader = new SimpleBinaryReader(stream);
                var results = new List<ZoneLocalUser>();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; ++i)
                {
                    ZoneLocalUser localUser = reader.Read<ZoneLocalUser>();
                    results.Add(localUser);
                }
                return results;
            }
        }

        /// <summary>
        /// Null removes the file. An empty list still writes a file holding just a zero count,
        /// which loads back as an empty list.
        /// </summary>
        public static void SaveManagedLocalUsers(string filePath, List<ZoneLocalUser> localUsers)
        {
            if (localUsers == null)
            {
                File.Delete(filePath);
                return;
            }

            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                var writer = new SimpleBinaryWriter(stream);
                writer.Write(localUsers.Count);
                foreach (var localUser in localUsers)
                {
                    writer.Write(localUser);
                }
                writer.Flush();
            }
        }

        public static List<ZoneLocalGroup> LoadManagedLocalGroups(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            using (var stream = new FileStream(filePath, FileMode.Open))
            {
                stream.Seek(0, SeekOrigin.Begin);
                var reader = new SimpleBinaryReader(stream);
                var results = new List<ZoneLocalGroup>();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; ++i)
                {
                    ZoneLocalGroup localGroup = reader.Read<ZoneLocalGroup>();
                    results.Add(localGroup);
                }
                return results;
            }
        }

        public static void SaveManagedLocalGroups(string filePath, List<ZoneLocalGroup> localGroups)
        {
            if (localGroups == null)
            {
                File.Delete(filePath);
                return;
            }

            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                var writer = new SimpleBinaryWriter(stream);
                writer.Write(localGroups.Count);
                foreach (var localGroup in localGroups)
                {
                    writer.Write(localGroup);
                }
                writer.Flush();
            }
        }
    }
}

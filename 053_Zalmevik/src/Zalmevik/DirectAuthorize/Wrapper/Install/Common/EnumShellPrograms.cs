/*
 * Lists installed programs as the Shell shows them. It creates a Shell.Application COM object,
 * opens a Shell namespace folder by its parsing path and reads each item's column text.
 * GetPrograms first scans the header texts to find the Name, Publisher and Version columns by
 * title. If all three are found, each item yields all three values; otherwise it falls back to
 * column 0 and yields name-only entries with null publisher and version. The sequence is lazy, so
 * no COM work happens until the caller starts enumerating. An unopened folder or a missing column
 * 0 gives an empty sequence.
 */
using Zalmevik.Garratia;
using Shell32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Wrapper.Install.Common
{
    public interface IShellProgram
    {
        string Name { get; }
        string Publisher { get; }
        string Version { get; }
        /// <summary>
        /// True when only the name was read; Publisher and Version are then null.
        /// </summary>
        bool IsNameOnly { get; }
    }
    public class ShellProgram : IShellProgram
    {
        /// <summary>
        /// The constructor and setters are internal, so instances are filled in only inside this
        /// assembly, as GetPrograms does.
        /// </summary>
        internal ShellProgram() { }
        public string Name { get; internal set; }
        public string Publisher { get; internal set; }
        public string Version { get; internal set; }
        public bool IsNameOnly { get; internal set; }
    }

    public interface IEnumShellPrograms
    {
        IEnumerable<IShellProgram> GetPrograms();
    }

    public class EnumShellPrograms : IEnumShellPrograms
    {
        const string NameColumnName = "Name";
        const string PublisherColumnName = "Publisher";
        const string VersionColumnName = "Version";
        /// <summary>
        /// Fallback index for the name column, used when header matching does not find all three
        /// titles.
        /// </summary>
        const int NameColumnIndex = 0;
        const int PublisherColumnIndex = 1;
        const int VersionColumnIndex = 4;

        const string ProgramsFeaturesLocation = @"shell:::{7b81be6a-ce2b-4676-a29e-eb907a5126c5}";

        public IEnumerable<IShellProgram> GetPrograms()
        {
            Log.Verbose("Getting program list from Shell...");
            Type shellAppType = Type.GetTypeFromProgID("Shell.Application");

            Object shell = Activator.CreateInstance(shellAppType);
            Folder programList = (Folder)shellAppType.InvokeMember("NameSpace",
            System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { ProgramsFeaturesLocation });

            if (programList == null)
            {
                Log.Verbose("Shell folder null");
            }
            else
            {
                int nameColumn = -1, publisherColumn = -1, versionColumn = -1;
                Dictionary<int, string> columns = new Dictionary<int, string>();
                // Headers are read with a null item until the first empty one, which ends the
                // column list; Int16.MaxValue only caps the loop. Example: headers Name,
                // Publisher, Installed On, Size, Version, then empty, give name 0, publisher 1 and
                // version 4.
                for (int i = 0; i < Int16.MaxValue; i++)
                {
                    var header = programList.GetDetailsOf(null, i);
                    if (string.IsNullOrEmpty(header))
                    {
                        break;
                    }
                    else
                    {
                        Log.Verbose("Get folder column {0}: {1}", i, header);
                        columns.Add(i, header);
                    }
                    // Titles match case-insensitively, and if a title repeats, the last matching
                    // index wins.
                    if (header.Equals(NameColumnName, StringComparison.OrdinalIgnoreCase))
                    {
                        nameColumn = i;
                    }
                    else if (header.Equals(PublisherColumnName, StringComparison.OrdinalIgnoreCase))
                    {
                        publisherColumn = i;
                    }
                    else if (header.Equals(VersionColumnName, StringComparison.OrdinalIgnoreCase))
                    {
                        versionColumn = i;
                    }
                }

                bool matchAllColumn = false, matchNameOnly = false;
                if (nameColumn >= 0 && publisherColumn >= 0 && versionColumn >= 0)
                {
                    // Good, it's found.
                    matchAllColumn = true;
                }
                else
                {
                    // The fallback applies only if the scan saw a non-empty header at index 0.
                    if (columns.ContainsKey(NameColumnIndex))
                    {
                        Log.Verbose("Cannot find all {0}, {1} and {2} columns. Hardcode name column index: {3}, name: {4}",
                            NameColumnName, PublisherColumnName, VersionColumnName,
                            NameColumnIndex, columns[NameColumnIndex]);
                        nameColumn = NameColumnIndex;
                        matchNameOnly = true;
                    }
                    else
                    {
                        Log.Warning("Cannot find all {0}, {1} and {2} columns. Hardcoded name column index ({3}) not found.",
                            NameColumnName, PublisherColumnName, VersionColumnName,
                            NameColumnIndex);
                    }
                }

                if (matchAllColumn || matchNameOnly)
                {
                    // foreach casts each item to FolderItem2, and the item is then passed back to
                    // GetDetailsOf as the VARIANT argument.
                    foreach (FolderItem2 item in programList.Items())
                    {
                        var name = programList.GetDetailsOf(item, nameColumn);
                        // In name-only mode, publisherColumn and versionColumn may still be -1, so
                        // they are not queried.
                        var publisher = matchNameOnly ? null : programList.GetDetailsOf(item, publisherColumn);
                        var version = matchNameOnly ? null : programList.GetDetailsOf(item, versionColumn);
                        Log.Verbose("Program: {0}, publisher: {1}, version: {2}", name, publisher, version);

                        yield return new ShellProgram() { Name = name, Publisher = publisher, Version = version, IsNameOnly = matchNameOnly };
                    }
                }
            }
        }
    }
}

/*
 * Describes an application rule: a Right extended with an application name, a path list,
 * arguments, a case-matching flag, a filter and a source, all carried through the binary stream.
 * Serialize and Deserialize each let the base Right handle its part first, then add this class's
 * own version number and fields, so the base data always precedes this class's section. ToString
 * joins the base text with these fields.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class ApplicationRight : Right
    {
        /// <summary>
        /// Versions only this class's fields, which are written after whatever the base Right
        /// writes.
        /// </summary>
        const short Version = 1;
        public string Application { get; set; }

        public List<string> Path { get; set; }

        public string Arguments { get; set; }

        public bool MatchCase { get; set; }

        public string ApplicationFilter { get; set; }

        public string ApplicationSource { get; set; }

        /// <summary>
        /// Order is base data, version, Application, Path as a string list, Arguments, MatchCase,
        /// ApplicationFilter, ApplicationSource; Deserialize must read in the same sequence.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(Application);
            simpleBinaryWriter.WriteStringList(Path);
            simpleBinaryWriter.Write(Arguments);
            simpleBinaryWriter.Write(MatchCase);
            simpleBinaryWriter.Write(ApplicationFilter);
            simpleBinaryWriter.Write(ApplicationSource);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Base data must be read first because Serialize wrote it ahead of this class's
            // version number.
            base.Deserialize(simpleBinaryReader);
            short version = simpleBinaryReader.ReadInt16();
            // A version of 2 or more throws; 1 and lower are read with the layout below.
            if (version > Version)
            {
                throw new IncompatibleVersionException(this, Version, version);
            }
            Application = simpleBinaryReader.ReadString();
            Path = simpleBinaryReader.ReadStringList();
            Arguments = simpleBinaryReader.ReadString();
            MatchCase = simpleBinaryReader.ReadBool();
            ApplicationFilter = simpleBinaryReader.ReadString();
            ApplicationSource = simpleBinaryReader.ReadString();
        }
        public override string ToString()
        {
            return SafeFormat.Format("({0}, Application='{1}', Path={2}, Arguments='{3}', MatchCase={4}, ApplicationFilter='{5}', ApplicationSource='{6}')",
                                                                                                                      BaseToString(),
                                                                                                                      Application.NoneIfNullOrEmpty(),
                                                                                                                      Path == null ? "<none>" : Path.ListToString(),
                                                                                                                      Arguments.NoneIfNullOrEmpty(),
                                                                                                                      MatchCase,
                                                                                                                      ApplicationFilter.NoneIfNullOrEmpty(),
                                                                                                                      ApplicationSource.NoneIfNullOrEmpty());
        }
    }
}

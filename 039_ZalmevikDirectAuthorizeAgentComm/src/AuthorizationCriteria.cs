/*
 * Carries the file-matching criteria tied to a right reference: file type, name, paths, arguments,
 * version-info strings, hash, owner, publisher and serial number. Most string criteria pair with a
 * MatchType, and flags cover case, whole-string matching and administrator need. Serialize and
 * Deserialize write and read all twenty-six properties as a fixed positional binary sequence with
 * no version number, so both methods must list them in the same order with the same types.
 * ToString renders every property on one line and puts placeholders in place of empty values.
 */
using System;
using System.Collections.Generic;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
   public class AuthorizationCriteria : Serializable
   {
      public RightReference RightReference { get; set; }
      public string Description { get; set; }

      /// <summary>
      /// Stored on the wire as its Int32 value; Deserialize casts the integer back without a range
      /// check, so an unknown number becomes an undefined FileType rather than an error.
      /// </summary>
      public FileType FileType { get; set; }
      public string FileName { get; set; }
      public List<string> Paths { get; set; }
      public string Arguments { get; set; }
      public bool MatchCase { get; set; }
      public bool MatchWholeString { get; set; }
      /// <summary>
      /// Each of CompanyName, FileDescription, FileVersion, ProductName, ProductVersion, Publisher
      /// and SerialNumber is followed by its own MatchType property, and the pair is serialized
      /// side by side, string first and then the enum as Int32.
      /// </summary>
      public string CompanyName { get; set; }
      public MatchType CompanyNameMatchType { get; set; }
      public string FileDescription { get; set; }
      public MatchType FileDescriptionMatchType { get; set; }
      public string FileVersion { get; set; }
      public MatchType FileVersionMatchType { get; set; }
      public string ProductName { get; set; }
      public MatchType ProductNameMatchType { get; set; }
      public string ProductVersion { get; set; }
      public MatchType ProductVersionMatchType { get; set; }
      public string FileHash { get; set; }
      /// <summary>
      /// Like the MatchType values, this enum is written as an Int32 and cast back on read, so its
      /// numeric values must stay stable for stored data to keep its meaning.
      /// </summary>
      public FileOwnerType FileOwnerType { get; set; }
      public string FileOwner { get; set; }
      public string Publisher { get; set; }
      public MatchType PublisherMatchType { get; set; }
      public string SerialNumber { get; set; }
      public MatchType SerialNumberMatchType { get; set; }
      public bool RequireAdministrator { get; set; }

      /// <summary>
      /// Writes each property in declaration order, with enums cast to int. No field names or
      /// version are stored, so inserting, removing or reordering a line here needs the identical
      /// change in Deserialize, and data written before such a change will no longer read back
      /// correctly.
      /// </summary>
      public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
      {
         simpleBinaryWriter.Write(RightReference);
         simpleBinaryWriter.Write(Description);
         simpleBinaryWriter.Write((int)FileType);
         simpleBinaryWriter.Write(FileName);
         simpleBinaryWriter.WriteStringList(Paths);
         simpleBinaryWriter.Write(Arguments);
         simpleBinaryWriter.Write(MatchCase);
         simpleBinaryWriter.Write(MatchWholeString);
         simpleBinaryWriter.Write(CompanyName);
         simpleBinaryWriter.Write((int)CompanyNameMatchType);
         simpleBinaryWriter.Write(FileDescription);
         simpleBinaryWriter.Write((int)FileDescriptionMatchType);
         simpleBinaryWriter.Write(FileVersion);
         simpleBinaryWriter.Write((int)FileVersionMatchType);
         simpleBinaryWriter.Write(ProductName);
         simpleBinaryWriter.Write((int)ProductNameMatchType);
         simpleBinaryWriter.Write(ProductVersion);
         simpleBinaryWriter.Write((int)ProductVersionMatchType);
         simpleBinaryWriter.Write(FileHash);
         simpleBinaryWriter.Write((int)FileOwnerType);
         simpleBinaryWriter.Write(FileOwner);
         simpleBinaryWriter.Write(Publisher);
         simpleBinaryWriter.Write((int)PublisherMatchType);
         simpleBinaryWriter.Write(SerialNumber);
         simpleBinaryWriter.Write((int)SerialNumberMatchType);
         simpleBinaryWriter.Write(RequireAdministrator);
      }

      /// <summary>
      /// Mirrors Serialize read for read: every call must match the written type and position. For
      /// example, the two bools MatchCase and MatchWholeString come right after Arguments, and
      /// reading either as Int32 would shift every later field.
      /// </summary>
      public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
      {
         RightReference = simpleBinaryReader.Read<RightReference>();
         Description = simpleBinaryReader.ReadString();
         FileType = (FileType) simpleBinaryReader.ReadInt32();
         FileName = simpleBinaryReader.ReadString();
         Paths = simpleBinaryReader.ReadStringList();
         Arguments = simpleBinaryReader.ReadString();
         MatchCase = simpleBinaryReader.ReadBool();
         MatchWholeString = simpleBinaryReader.ReadBool();
         CompanyName = simpleBinaryReader.ReadString();
         CompanyNameMatchType = (MatchType)simpleBinaryReader.ReadInt32();
         FileDescription = simpleBinaryReader.ReadString();
         FileDescriptionMatchType = (MatchType)simpleBinaryReader.ReadInt32();
         FileVersion = simpleBinaryReader.ReadString();
         FileVersionMatchType = (MatchType)simpleBinaryReader.ReadInt32();
         ProductName = simpleBinaryReader.ReadString();
         ProductNameMatchType = (MatchType)simpleBinaryReader.ReadInt32();
         ProductVersion = simpleBinaryReader.ReadString();
         ProductVersionMatchType = (MatchType)simpleBinaryReader.ReadInt32();
         FileHash = simpleBinaryReader.ReadString();
         FileOwnerType = (FileOwnerType)simpleBinaryReader.ReadInt32();
         FileOwner = simpleBinaryReader.ReadString();
         Publisher = simpleBinaryReader.ReadString();
         PublisherMatchType = (MatchType)simpleBinaryReader.ReadInt32();
         SerialNumber = simpleBinaryReader.ReadString();
         SerialNumberMatchType = (MatchType)simpleBinaryReader.ReadInt32();
         RequireAdministrator = simpleBinaryReader.ReadBool();
      }

      /// <summary>
      /// Placeholders 0 to 25 follow the argument order. Text criteria go through NoneIfNullOrEmpty
      /// while enums and bools print as they are, so adding a property means appending a
      /// placeholder and an argument at the same index.
      /// </summary>
      public override string ToString()
      {
         return SafeFormat
            .Format("(RightReference='{0}', Description='{1}', FileType={2}, FileName='{3}', Paths='{4}', Arguments='{5}', MatchCase={6}, MatchWholeString={7}, CompanyName='{8}', CompanyNameMatchType={9}, FileDescription='{10}', FileDescriptionMatchType={11}, FileVersion='{12}', FileVersionMatchType={13}, ProductName='{14}', ProductNameMatchType={15}, ProductVersion='{16}', ProductVersionMatchType={17}, FileHash='{18}', FileOwnerType={19}, FileOwner='{20}', Publisher='{21}', PublisherMatchType={22}, SerialNumber='{23}', SerialNumberMatchType={24}, RequireAdministrator={25})",
               RightReference == null ? "<none>" : RightReference.ToString(),
               Description.NoneIfNullOrEmpty(),
               FileType,
               FileName.NoneIfNullOrEmpty(),
               Paths == null ? "<none>" : Paths.ListToString(),
               Arguments.NoneIfNullOrEmpty(),
               MatchCase,
               MatchWholeString,
               CompanyName.NoneIfNullOrEmpty(),
               CompanyNameMatchType,
               FileDescription.NoneIfNullOrEmpty(),
               FileDescriptionMatchType,
               FileVersion.NoneIfNullOrEmpty(),
               FileVersionMatchType,
               ProductName.NoneIfNullOrEmpty(),
               ProductNameMatchType,
               ProductVersion.NoneIfNullOrEmpty(),
               ProductVersionMatchType,
               FileHash.NoneIfNullOrEmpty(),
               FileOwnerType,
               FileOwner.NoneIfNullOrEmpty(),
               Publisher.NoneIfNullOrEmpty(),
               PublisherMatchType,
               SerialNumber.NoneIfNullOrEmpty(),
               SerialNumberMatchType,
               RequireAdministrator);
      }
   }
}

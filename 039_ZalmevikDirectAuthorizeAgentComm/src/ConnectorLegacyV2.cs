/*
 * Reads a connector from a layout that has TenantId but no leading version number, so no version
 * check runs. The field order otherwise matches Connector.Deserialize, and the inherited Serialize
 * writes the current versioned layout.
 */
using System;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
   public class ConnectorLegacyV2 : Connector
   {
      public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
      {
         Guid = simpleBinaryReader.ReadGuid();
         Tenant = simpleBinaryReader.ReadUri();
         TenantId = simpleBinaryReader.ReadString();
         IsIwaEnabled = simpleBinaryReader.ReadBool();
         IwaHostName = simpleBinaryReader.ReadString();
         Port = simpleBinaryReader.ReadUInt32();
         SecurePort = simpleBinaryReader.ReadUInt32();
         IsHttpsEnabled = simpleBinaryReader.ReadBool();
         WebProxy = simpleBinaryReader.ReadString();
         IsProxyEnable = simpleBinaryReader.ReadBool();
         Site = simpleBinaryReader.ReadString();
      }
   }
}

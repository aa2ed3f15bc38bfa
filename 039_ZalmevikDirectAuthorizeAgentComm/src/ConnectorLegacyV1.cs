/*
 * Reads a connector from a layout with no leading version number and no TenantId, leaving TenantId
 * at its default. All other fields come in the same order as in Connector.Deserialize. Serialize
 * is inherited, so writing an instance back produces the current versioned layout.
 */
using System;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
   public class ConnectorLegacyV1 : Connector
   {
      public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
      {
         Guid = simpleBinaryReader.ReadGuid();
         Tenant = simpleBinaryReader.ReadUri();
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

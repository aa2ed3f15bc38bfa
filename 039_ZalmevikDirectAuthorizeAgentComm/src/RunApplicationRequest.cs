/*
 * Describes an application to start. It gives what to run and its arguments, the role and network
 * roles to run it under, the desktop, the working folder and the environment. It also gives the
 * parent process, whether to wait for exit, three pipe names, an encrypted password and session
 * key with an IV, whether to map network drives, and a session id. Serialize writes the base
 * message and then seventeen fields. Deserialize reads the same seventeen in the same order. Many
 * neighbouring fields share a type, so an order change on only one side would swap values instead
 * of failing.
 */
using System.Collections.Generic;

using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class RunApplicationRequest : AgentMessage
    {
        public RunApplicationRequest() { MessageType = MessageID.RunApplicationRequest; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Application);
            simpleBinaryWriter.Write(Arguments);
            // RoleReference is written as a single object and read back with Read<RoleReference>.
            // The network roles use the WriteList and ReadList pair instead. Each side must use
            // the matching call, or the stream goes out of step.
            simpleBinaryWriter.Write(RoleReference);
            simpleBinaryWriter.WriteList(NetworkRoleReferences);
            simpleBinaryWriter.Write(DesktopName);
            simpleBinaryWriter.Write(StartIn);
            // Environment variables use the WriteStringList and ReadStringList pair, not the
            // generic list pair used for the role references.
            simpleBinaryWriter.WriteStringList(EnvironmentVariables);
            // ParentProcessId is cast to int on both sides, so it always takes the same fixed
            // width in the stream.
            simpleBinaryWriter.Write((int)ParentProcessId);
            simpleBinaryWriter.Write((bool)WaitForExit);
            // The three pipe names are consecutive strings in stdin, stdout, stderr order.
            // Deserialize tells them apart only by that position.
            simpleBinaryWriter.Write(StdinPipeName);
            simpleBinaryWriter.Write(StdoutPipeName);
            simpleBinaryWriter.Write(StderrPipeName);
            // Password, session key and IV are three byte arrays in a row and are read back by
            // position. Swapping two of them on one side would still parse, but would hand the
            // wrong bytes to each property.
            simpleBinaryWriter.Write(EncryptedPassword);
            simpleBinaryWriter.Write(EncryptedSessionKey);
            simpleBinaryWriter.Write(IV);
            simpleBinaryWriter.Write((bool)MapNetworkDrives);
            simpleBinaryWriter.Write(SessionId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Application = simpleBinaryReader.ReadString();
            Arguments = simpleBinaryReader.ReadString();
            RoleReference = simpleBinaryReader.Read<RoleReference>();
            NetworkRoleReferences = simpleBinaryReader.ReadList<RoleReference>();
            DesktopName = simpleBinaryReader.ReadString();
            StartIn = simpleBinaryReader.ReadString();
            EnvironmentVariables = simpleBinaryReader.ReadStringList();
            ParentProcessId = (int)simpleBinaryReader.ReadInt32();
            WaitForExit = simpleBinaryReader.ReadBool();
            StdinPipeName = simpleBinaryReader.ReadString();
            StdoutPipeName = simpleBinaryReader.ReadString();
            StderrPipeName = simpleBinaryReader.ReadString();
            EncryptedPassword = simpleBinaryReader.ReadByteArray();
            EncryptedSessionKey = simpleBinaryReader.ReadByteArray();
            IV = simpleBinaryReader.ReadByteArray();
            MapNetworkDrives = simpleBinaryReader.ReadBool();
            SessionId = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // The byte arrays are left out of the text. Strings that describe the command go
            // through NoneIfNullOrEmpty, while the pipe names and SessionId are passed as they
            // are.
            return SafeFormat.Format(
                "(Application='{0}', Arguments='{1}',  RoleReference='{2}', " +
                "NetworkRoleReferences={3}, DesktopName='{4}', StartIn='{5}', " +
                "EnvironmentVariables={6}, ParentProcessId={7}, WaitForExit={8}, " +
                "StdinPipeName={9}, StdoutPipeName={10}, StderrPipeName={11}, " +
                "MapNetworkDrives={12}, SessionId={13})",
                Utilities.NoneIfNullOrEmpty(Application),
                Utilities.NoneIfNullOrEmpty(Arguments),
                RoleReference == null ? "<none>" : RoleReference.ToString(),
                NetworkRoleReferences == null ? "<none>" : Extensions.ListToString(NetworkRoleReferences),
                Utilities.NoneIfNullOrEmpty(DesktopName),
                Utilities.NoneIfNullOrEmpty(StartIn),
                EnvironmentVariables == null ? "<none>" : Extensions.ListToString(EnvironmentVariables),
                ParentProcessId,
                WaitForExit,
                StdinPipeName,
                StdoutPipeName,
                StderrPipeName,
                MapNetworkDrives,
                SessionId);
        }

        public string Application { get; set; }

        public string Arguments { get; set; }

        public RoleReference RoleReference { get; set; }

        public List<RoleReference> NetworkRoleReferences { get; set; }

        public string DesktopName { get; set; }

        public string StartIn { get; set; }

        public List<string> EnvironmentVariables { get; set; }

        public int ParentProcessId { get; set; }

        public bool WaitForExit { get; set; }

        public string StdinPipeName { get; set; }

        public string StdoutPipeName { get; set; }

        public string StderrPipeName { get; set; }

        public byte[] EncryptedPassword { get; set; }

        public byte[] EncryptedSessionKey { get; set; }

        public byte[] IV { get; set; }

        public bool MapNetworkDrives { get; set; }

        public string SessionId { get; set; }
    }
}

namespace Zalmevik.Server.SSH
{
    /// <summary>
    /// Interface to abstract access to the SSh terminal
    /// </summary>
    public interface IRemoteClient
    {
        /// <summary>
        /// Sends data, the exit status, end of file and channel close to the SSH client, in that
        /// order when ending a session.
        /// </summary>
        void SendDataToClient(byte[] data);

        void SendExitStatusToClient(int exitStatus);

        void SendEofToClient();

        void SendChannelCloseToClient();

        /// <summary>
        /// Announce close inorder to indicate that deamon should close all active channels
        /// </summary>
        void AnnounceClose();

        void AnnounceDisconnect();
    }
}

// Stand-in for the SharpSSH library (not served by any registry): only what FTPClient calls,
// handing the work on to SSH.NET.
using Renci.SshNet;

namespace Tamir.SharpSsh.jsch
{
    /// <summary>
    /// An SFTP channel: removes files on the host.
    /// </summary>
    public class ChannelSftp : Channel
    {
        private SftpClient mClient;

        public ChannelSftp(SftpClient pClient)
        {
            mClient = pClient;
        }

        public override void connect()
        {
            mClient.Connect();
        }

        public override void disconnect()
        {
            mClient.Disconnect();
            mClient.Dispose();
        }

        public void rm(string pPath)
        {
            mClient.DeleteFile(pPath);
        }
    }
}

// Stand-in for the SharpSSH library (not served by any registry): only what FTPClient calls.
namespace Tamir.SharpSsh.jsch
{
    /// <summary>
    /// A channel of a session.
    /// </summary>
    public abstract class Channel
    {
        public abstract void connect();

        public abstract void disconnect();
    }
}

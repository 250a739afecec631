// Stand-in for the SharpSSH library (not served by any registry): only what FTPClient calls.
namespace Tamir.SharpSsh.jsch
{
    /// <summary>
    /// Opens sessions to SSH hosts.
    /// </summary>
    public class JSch
    {
        public Session getSession(string pUser, string pHost, int pPort)
        {
            return new Session(pUser, pHost, pPort);
        }
    }
}

// Stand-in for the SharpSSH library (not served by any registry): only what FTPClient calls.
namespace Tamir.SharpSsh.jsch
{
    /// <summary>
    /// Gives a session the password to log in with.
    /// </summary>
    public interface UserInfo
    {
        string getPassword();
    }
}

# Stand-in for the survey partners' SFTP servers (GuestRevu, Majestic) that FTPClient sends its
# survey files to: a small SFTP server on paramiko (Debian's python3-paramiko) that logs in the
# users given with their passwords and keeps the files in one folder on this machine.
#
#   python3 stubs/Sftp/sftp_server.py --port 2222 --root /tmp/sftp --user NAME:PASSWORD ...
import argparse
import os
import socket
import threading

import paramiko


class Server(paramiko.ServerInterface):
    def __init__(self, users):
        self.users = users

    def check_auth_password(self, username, password):
        ok = self.users.get(username) == password
        return paramiko.AUTH_SUCCESSFUL if ok else paramiko.AUTH_FAILED

    def get_allowed_auths(self, username):
        return "password"

    def check_channel_request(self, kind, chanid):
        ok = kind == "session"
        return paramiko.OPEN_SUCCEEDED if ok else paramiko.OPEN_FAILED_ADMINISTRATIVELY_PROHIBITED


class Folder(paramiko.SFTPServerInterface):
    """The files of the root folder; a path that climbs above it stays at the root."""

    root = "."

    def _local(self, path):
        return os.path.join(self.root, self.canonicalize(path).lstrip("/"))

    def _attributes(self, path, name=None):
        attributes = paramiko.SFTPAttributes.from_stat(os.stat(path))
        if name is not None:
            attributes.filename = name
        return attributes

    def _fault(self, call, *args):
        try:
            return call(*args)
        except OSError as error:
            return paramiko.SFTPServer.convert_errno(error.errno)

    def list_folder(self, path):
        local = self._local(path)
        return self._fault(lambda: [self._attributes(os.path.join(local, name), name) for name in os.listdir(local)])

    def stat(self, path):
        return self._fault(self._attributes, self._local(path))

    lstat = stat

    def open(self, path, flags, attr):
        local = self._local(path)

        def opened():
            mode = "r+b" if flags & os.O_RDWR else ("wb" if flags & os.O_WRONLY else "rb")
            if flags & os.O_WRONLY or flags & os.O_RDWR:
                fd = os.open(local, flags | getattr(os, "O_BINARY", 0), 0o644)
                if flags & os.O_APPEND:
                    mode = "ab"
                stream = os.fdopen(fd, mode)
            else:
                stream = open(local, "rb")
            handle = paramiko.SFTPHandle(flags)
            handle.filename = local
            handle.readfile = stream
            handle.writefile = stream
            return handle

        return self._fault(opened)

    def remove(self, path):
        return self._fault(lambda: os.remove(self._local(path)) or paramiko.SFTP_OK)

    def rename(self, oldpath, newpath):
        return self._fault(lambda: os.rename(self._local(oldpath), self._local(newpath)) or paramiko.SFTP_OK)

    def mkdir(self, path, attr):
        return self._fault(lambda: os.mkdir(self._local(path)) or paramiko.SFTP_OK)

    def rmdir(self, path):
        return self._fault(lambda: os.rmdir(self._local(path)) or paramiko.SFTP_OK)

    def chattr(self, path, attr):
        return paramiko.SFTP_OK


def serve(connection, key, users):
    transport = paramiko.Transport(connection)
    transport.add_server_key(key)
    transport.set_subsystem_handler("sftp", paramiko.SFTPServer, Folder)
    transport.start_server(server=Server(users))
    while transport.is_active():
        transport.join(1)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=2222)
    parser.add_argument("--root", required=True)
    parser.add_argument("--user", action="append", default=[], help="NAME:PASSWORD")
    options = parser.parse_args()

    Folder.root = os.path.abspath(options.root)
    users = dict(user.rsplit(":", 1) for user in options.user)
    key = paramiko.RSAKey.generate(2048)
    listener = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    listener.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    listener.bind((options.host, options.port))
    listener.listen(16)
    print("listening", flush=True)
    while True:
        connection, _ = listener.accept()
        threading.Thread(target=serve, args=(connection, key, users), daemon=True).start()


if __name__ == "__main__":
    main()

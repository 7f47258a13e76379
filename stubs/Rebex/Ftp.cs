// Stand-in for Rebex.Net.Ftp (Rebex FTP client): a replacement handing on to FluentFTP.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using FluentFTP;

namespace Rebex.Net
{
    public class FtpException : Exception
    {
        public FtpException(string message, Exception inner = null) : base(message, inner) { }
    }

    // Connect checks the server answers; Login opens the FluentFTP session (FluentFTP connects and logs in
    // in one step). Every failure comes out as FtpException, as with Rebex.
    public class Ftp : IDisposable
    {
        const int TimeoutMs = 15000;
        string _host;
        int _port;
        bool _reached;
        FtpClient _client;

        public bool IsConnected { get { return _client != null ? _client.IsConnected : _reached; } }

        public void Connect(string serverName)
        {
            Connect(serverName, 21);
        }

        public void Connect(string serverName, int serverPort)
        {
            Run(() =>
            {
                // The name goes through the device's hosts table, as every connection of the phone does.
                serverName = Java.Net.InetAddress.GetByName(serverName).HostAddress;
                using (var probe = new TcpClient())
                {
                    if (!probe.ConnectAsync(serverName, serverPort).Wait(TimeoutMs))
                        throw new TimeoutException("Connection to " + serverName + " timed out");
                }
                _host = serverName;
                _port = serverPort;
                _reached = true;
                return 0;
            });
        }

        public void Login(string userName, string password)
        {
            if (!_reached) throw new FtpException("Not connected");
            Run(() =>
            {
                var client = new FtpClient(_host, userName, password, _port);
                client.Config.ConnectTimeout = TimeoutMs;
                client.Config.ReadTimeout = TimeoutMs;
                client.Config.DataConnectionReadTimeout = TimeoutMs;
                client.Connect();
                _client = client;
                return 0;
            });
        }

        public bool FileExists(string remotePath)
        {
            return Run(() => Session().FileExists(remotePath));
        }

        // The number of bytes transferred.
        public long GetFile(string remotePath, string localPath)
        {
            return Run(() =>
            {
                if (Session().DownloadFile(localPath, remotePath) != FtpStatus.Success)
                    throw new FtpException("Could not get " + remotePath);
                return new FileInfo(localPath).Length;
            });
        }

        public Task<long> GetFileAsync(string remotePath, Stream outputStream)
        {
            return Task.Run(() => Run(() =>
            {
                long start = outputStream.CanSeek ? outputStream.Position : 0;
                if (!Session().DownloadStream(outputStream, remotePath))
                    throw new FtpException("Could not get " + remotePath);
                // A stream that cannot seek gives 0 here, where Rebex returns the number of bytes
                // transferred.
                return outputStream.CanSeek ? outputStream.Position - start : 0;
            }));
        }

        public DateTime GetFileDateTime(string remotePath)
        {
            return Run(() => Session().GetModifiedTime(remotePath));
        }

        public void DeleteFile(string remotePath)
        {
            Run(() =>
            {
                Session().DeleteFile(remotePath);
                return 0;
            });
        }

        public void Disconnect()
        {
            // After Connect alone there is no session here, so nothing is sent to the server; in
            // Rebex, Connect already holds a control connection that Disconnect closes.
            if (_client != null) Run(() =>
            {
                _client.Disconnect();
                return 0;
            });
            _reached = false;
        }

        public void Dispose()
        {
            _client?.Dispose();
            _client = null;
            _reached = false;
        }

        FtpClient Session()
        {
            if (_client == null || !_client.IsConnected) throw new FtpException("Not logged in");
            return _client;
        }

        static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (FtpException)
            {
                throw;
            }
            catch (AggregateException e)
            {
                throw new FtpException(e.InnerException?.Message ?? e.Message, e);
            }
            catch (Exception e)
            {
                throw new FtpException(e.Message, e);
            }
        }
    }
}

namespace Rebex.IO.Compression { internal static class NamespacePlaceholder { } }

/*
 * Stands in for the WinSCP .NET assembly: the FTP session, its options and results, with only
 * the members that the installer calls. The FTP work is handed on to FluentFTP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluentFTP;

namespace WinSCP
{
    /// <summary>
    /// Only Ftp exists in this stub, whereas the WinSCP enum also offers other protocols, such as
    /// Sftp and Scp.
    /// </summary>
    public enum Protocol
    {
        Ftp
    }

    public class SessionOptions
    {
        public Protocol Protocol { get; set; }
        public string HostName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int TimeoutInMilliseconds { get; set; }
    }

    public class FileTransferProgressEventArgs : EventArgs
    {
        /// <summary>Remote path of the file being transferred.</summary>
        public string FileName { get; internal set; }

        /// <summary>Share of the file done, from 0 to 1.</summary>
        public double FileProgress { get; internal set; }
    }

    public class RemoteFileInfo
    {
        public string Name { get; internal set; }
        public bool IsDirectory { get; internal set; }
        public bool IsParentDirectory { get; internal set; }
        public long Length { get; internal set; }
    }

    public class RemoteDirectoryInfo
    {
        public IList<RemoteFileInfo> Files { get; internal set; }
    }

    public class TransferOperationResult
    {
        internal Exception Failure { get; set; }

        /// <summary>Throws the error of the transfer, if it failed.</summary>
        public void Check()
        {
            // Throws the stored exception as it is, which may be of any type, whereas WinSCP's
            // Check throws a SessionRemoteException.
            if (Failure != null)
                throw Failure;
        }
    }

    public class Session
    {
        private FtpClient client;

        public event EventHandler<FileTransferProgressEventArgs> FileTransferProgress;

        public bool Opened
        {
            get { return client != null; }
        }

        /// <summary>Connects and logs in; throws when the server refuses either.</summary>
        public void Open(SessionOptions options)
        {
            var config = new FtpConfig
            {
                ConnectTimeout = options.TimeoutInMilliseconds,
                ReadTimeout = options.TimeoutInMilliseconds,
                DataConnectionConnectTimeout = options.TimeoutInMilliseconds,
                DataConnectionReadTimeout = options.TimeoutInMilliseconds
            };
            var ftp = new FtpClient(options.HostName, options.UserName, options.Password, 0, config);
            ftp.Connect();
            client = ftp;
        }

        public void Close()
        {
            FtpClient ftp = client;
            client = null;
            ftp.Dispose();
        }

        public RemoteFileInfo GetFileInfo(string path)
        {
            long size = client.GetFileSize(path, -1);
            // A missing file gives FileNotFoundException in this stub, unlike WinSCP, whose
            // GetFileInfo throws SessionRemoteException.
            if (size < 0)
                throw new FileNotFoundException("Remote file not found: " + path, path);

            return new RemoteFileInfo { Name = Path.GetFileName(path), Length = size };
        }

        public RemoteDirectoryInfo ListDirectory(string path)
        {
            var files = client.GetListing(path).Select(item => new RemoteFileInfo
            {
                Name = item.Name,
                IsDirectory = item.Type == FtpObjectType.Directory,
                IsParentDirectory = item.Name == "..",
                Length = item.Size
            });
            return new RemoteDirectoryInfo { Files = files.ToList() };
        }

        /// <summary>Downloads the remote file to the local file path; the result's Check tells whether it failed.</summary>
        public TransferOperationResult GetFiles(string remotePath, string localPath)
        {
            var result = new TransferOperationResult();
            try
            {
                FtpStatus status = client.DownloadFile(localPath, remotePath, FtpLocalExists.Overwrite, FtpVerify.None,
                    progress => FileTransferProgress?.Invoke(this, new FileTransferProgressEventArgs
                    {
                        FileName = remotePath,
                        FileProgress = progress.Progress / 100
                    }));
                if (status == FtpStatus.Failed)
                    result.Failure = new IOException("Download failed: " + remotePath);
            }
            catch (Exception ex)
            {
                result.Failure = ex;
            }
            return result;
        }
    }
}

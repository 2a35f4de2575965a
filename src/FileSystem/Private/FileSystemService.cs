namespace CA.Core.FileSystem.Private;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using CA.Core.Text;
using Telvonex.Core.Threading;
using CA.Core.Lifecycle;
using CA.Core.IO;
using CA.Core.Text;
using CA.Core.Threading.JobProcessing;

/// <summary>
/// Only one instance exists, so every stream created here is registered in this single list and the
/// periodic log reports all of them.
/// </summary>
[SingleInstance]
public class FileSystemService : IFileSystemService, IStartableService, IStoppableService, IDisposable
{
    /// <summary>
    /// Holds each FileSystemServiceStream that has been constructed and not yet disposed. Access
    /// only under syncRoot, since streams attach and detach from any thread while LogStatus reads
    /// from the job thread.
    /// </summary>
    private readonly List<FileSystemServiceStream> fileSystemServiceStreams;
    private readonly object syncRoot = new();
    private readonly JobProcessor jobProcessor;
    private readonly Timer logStatusTimer;

    public FileSystemService()
    {
        fileSystemServiceStreams = new List<FileSystemServiceStream>();
        // A single worker at below-normal priority, so the periodic status log never competes with
        // real work and never runs twice at once.
        jobProcessor = new JobProcessor(1U, ThreadPriority.BelowNormal, "fileSystem", true);
        // The timer callback only queues the job, which keeps the logging on the job processor
        // thread. The timer is created stopped and does not fire until Start arms it.
        logStatusTimer = new Timer(_ => jobProcessor.Enqueue(new Job(LogStatus)));
    }

    public void Start()
    {
        Log.Info("Starting");
        jobProcessor.Start();
        // The first report comes ten minutes after start, then every six hours.
        logStatusTimer.Change(TimeSpan.FromMinutes(10), TimeSpan.FromHours(6));
    }

    public void Stop()
    {
        Log.Info("Stopping");
        // The processor is stopped before the timer is disarmed, so a tick that fires in between
        // queues a job that may never run. The final LogStatus call below runs directly on this
        // thread for that reason.
        jobProcessor.Stop();
        // turn off running timer used for logging
        logStatusTimer.Change(TimeSpan.FromMilliseconds(Timeout.Infinite), TimeSpan.FromMilliseconds(Timeout.Infinite));
        LogStatus();
    }

    public bool DirectoryExists(string path)
    {
        return Directory.Exists(path);
    }

    public void CreateDirectory(string path)
    {
        Log.Info("Creating directory '{0}'", path);
        Directory.CreateDirectory(path);
    }

    /// <summary>
    /// Leaves a directory with inheritance cut off, full control for Administrators (and
    /// LocalSystem when asked), and Administrators as owner. Rules inherited from the parent are
    /// dropped rather than copied, so only the rules added here remain.
    /// </summary>
    public void CreateOrUpdateDirectoryWithAdminSecurity(string path, bool includeSystemUser = false)
    {
        IdentityReference allowedSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
        // Create new security settings for the directory
        DirectorySecurity directorySecurity = new();
        // Tell the file NOT to allow rights to be inherited from it's parent tree/directory
        // This way we can make sure we are stopping any lower-level permissions from sneaking in
        directorySecurity.SetAccessRuleProtection(true, false);
        // Build up an access rule that allows "Administrators" "FullControl" rights to the file
        FileSystemAccessRule accessRule = new(allowedSid,
                                              FileSystemRights.FullControl,
                                              InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                              PropagationFlags.None,
                                              AccessControlType.Allow);
        directorySecurity.AddAccessRule(accessRule);

        if (includeSystemUser)
        {
            FileSystemAccessRule systemAccessRule = new(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, AccessControlType.Allow);

            // Add a rule to the directorySecurity object so the local system account has full control.
            directorySecurity.AddAccessRule(systemAccessRule);
        }

        DirectoryInfo directoryInfo =
            new(path); // Object with handy methods to get file properties and set file properties.
        // For an existing folder, the ACL is applied once without an owner and then again with the
        // owner set. If the order changes or either call is skipped, the owner change may be
        // attempted while the old inherited rules are still in place.
        if (DirectoryExists(path))
        {
            // Must first set AccessRuleProtection in case of inherited permissions
            directoryInfo.SetAccessControl(directorySecurity);

            // We're done setting up directorySecurity so we now assign it back to the directoryInfo object that we'll
            // use to assign the settings to the actual file.
            directorySecurity.SetOwner(allowedSid);
            directoryInfo.SetAccessControl(directorySecurity);
        }
        else
        {
            // We're done setting up directorySecurity so we now assign it back to the directoryInfo object that we'll
            // use to assign the settings to the actual file.
            directorySecurity.SetOwner(allowedSid);
            // Create a new directory with the directorySecurity
            directoryInfo.Create(directorySecurity);
        }
    }

    /// <summary>
    /// Allowed owner is admin, folder has full rights for admin and inheritance is disabled
    /// </summary>
    public bool HasBaseAdminSecurity(string path)
    {
        if (DirectoryExists(path))
        {
            DirectoryInfo directoryInfo = new(path);
            DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();

            if (IsAdminDirectoryOwner(directorySecurity) && IsAdminDirectoryFullControl(directorySecurity) &&
                !HasInheritedPermissions(directorySecurity))
            {
                return true;
            }
        }

        return false;
    }

    public void DeleteDirectory(string path)
    {
        Log.Info("Deleting directory '{0}'", path);
        // A missing directory is not an error. Directory.Delete is not recursive, so a folder that
        // still has entries throws an IOException, which is only logged.
        if (!DirectoryExists(path))
        {
            return;
        }

        try
        {
            Directory.Delete(path);
        }
        catch (IOException exception)
        {
            Log.Warn("Failed to delete directory from path {0}, {1}", path, exception.Message);
        }
        catch (UnauthorizedAccessException exception)
        {
            Log.Warn("Failed to delete directory from path {0}, {1}", path, exception.Message);
        }
    }

    public bool IsDirectoryEmpty(string path)
    {
        // Throws if the path does not exist. It does not return false in that case.
        return !Directory.EnumerateFileSystemEntries(path).Any();
    }

    public DirectoryAccess CheckDirectoryAccess(string path, string userName, string password)
    {
        return CheckDirectoryAccessInternal(path, userName, password, false);
    }

    public async Task DisconnectFromNetworkShareAsync(string path)
    {
        // Only UNC paths are disconnected. Local paths are ignored.
        if (!path.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var nasPath = GetNasPath(path);

        Log.Debug("Disconnecting from NAS {0}", nasPath);
        var error = await LongRunningTask.Run(() => NativeMethods.DisconnectRemote(nasPath));
        if (error != null)
        {
            Log.Info("Failed to disconnect from NAS {0}: {1}", nasPath, error);
        }
        else
        {
            // Runs only when the disconnect succeeded. It connects again as Guest with an empty
            // password, so the share's cached credentials are replaced.
            ForceRemoteCacheReleaseCredentials(nasPath);
        }
    }

    public bool FileExists(string path)
    {
        return File.Exists(path);
    }

    public long GetFileSize(string path)
    {
        return new FileInfo(path).Length;
    }

    public string[] GetFiles(string path, SearchOption searchOption = SearchOption.TopDirectoryOnly)
    {
        try
        {
            // Any non-fatal failure, such as a missing folder or denied access, is logged and an
            // empty array is returned. Callers cannot tell an empty folder from a failure.
            return Directory.GetFiles(path, "*", searchOption);
        }
        catch (Exception ex) when (ex.IsNotFatal())
        {
            Log.Warn("Failed to get files from folder {0}, {1}", path, ex.Message);
        }

        return new string[] { };
    }

    public string[] GetDirectories(string path, SearchOption searchOption = SearchOption.TopDirectoryOnly)
    {
        try
        {
            return Directory.GetDirectories(path, "*", searchOption);
        }
        catch (Exception ex) when (ex.IsNotFatal())
        {
            Log.Warn("Failed to get directories from folder {0}, {1}", path, ex.Message);
        }

        return new string[] { };
    }

    /// <summary>
    /// Failures are logged and swallowed. Use TryDeleteFile when the caller needs to know whether
    /// the delete happened.
    /// </summary>
    public void DeleteFile(string path)
    {
        if (!FileExists(path))
        {
            Log.Trace("No need to delete '{0}' since it does not exist", path);
            return;
        }

        try
        {
            Log.Info("Deleting file '{0}'", path);
            File.Delete(path);
        }
        catch (IOException exception)
        {
            Log.Warn("Failed to delete file from path {0}, {1}", path, exception.Message);
        }
        catch (UnauthorizedAccessException exception)
        {
            Log.Warn("Failed to delete file from path {0}, {1}", path, exception.Message);
        }
    }

    /// <summary>
    /// Returns true when the file is gone, including when it never existed, and false only when the
    /// delete failed.
    /// </summary>
    public bool TryDeleteFile(string path)
    {
        if (!FileExists(path))
        {
            Log.Trace("No need to delete '{0}' since it does not exist", path);
            return true;
        }

        try
        {
            Log.Trace("Deleting file '{0}'", path);
            File.Delete(path);
            return true;
        }
        catch (Exception ex) when (ex.IsNotFatal())
        {
            Log.Warn("Failed to delete file from path {0}, {1}", path, ex.Message);
        }

        return false;
    }

    public void CopyFile(string sourcePath, string destinationPath)
    {
        Log.Info("Copying file '{0}' to '{1}'", sourcePath, destinationPath);
        // Does not overwrite. An existing destination throws.
        File.Copy(sourcePath, destinationPath);
    }

    /// <summary>
    /// Opens with FileShare.ReadWrite so files that other writers still hold open can be read. The
    /// buffer is sized from Length at open time, and the int cast limits this to files under 2 GB.
    /// </summary>
    public byte[] ReadAllFileBytes(string path)
    {
        using Stream stream = CreateFileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 8192);
        var length = stream.Length;
        var bytes = new byte[length];
        var index = 0;
        while (index < length)
        {
            var bytesRead = stream.Read(bytes, index, (int)(length - index));
            // A zero-length read before the buffer is full means the file shrank while being read.
            if (bytesRead == 0)
            {
                throw new EndOfStreamException("Unexpected end of file reached.");
            }

            index += bytesRead;
        }

        return bytes;
    }

    public Stream CreateFileStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize,
                                   long preallocationSize = 0L)
    {
        Parameter.RequiresNotNullOrWhiteSpace(path, nameof(path));

        Log.Debug("Creating file stream for '{0}', mode: {1}, access: {2}, share: {3}, bufferSize: {4}", path, mode,
                  access, share, DataSizeToString.GetByteSizeText(bufferSize));

        // Create target folder if it does not exist and we are writing.
        var directoryName = Path.GetDirectoryName(path);
        // Read-only streams never create folders. Any other access mode creates the parent folder
        // first, so callers may write into paths that do not exist yet.
        if (access != FileAccess.Read && !DirectoryExists(directoryName))
        {
            CreateDirectory(directoryName);
        }
        // The returned stream registers itself with this service and unregisters when disposed.
        // Callers must dispose it, or it will stay in the status log.
        return new FileSystemServiceStream(this, path, mode, access, share, bufferSize, preallocationSize);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool isDisposing)
    {
        if (!isDisposing)
        {
            return;
        }
        // Only the timer is released. The job processor is left to Stop.
        logStatusTimer.Dispose();
    }

    private static bool IsAdminDirectoryOwner(DirectorySecurity directorySecurity)
    {
        try
        {
            IdentityReference currentOwner = directorySecurity.GetOwner(typeof(SecurityIdentifier));
            IdentityReference expectedOwner =
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

            // IdentityReference overloads ==, so this compares SIDs by value, not by reference.
            if (currentOwner == expectedOwner)
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to get owner of directory: {0}", ex);
        }

        return false;
    }

    private static bool IsAdminDirectoryFullControl(DirectorySecurity directorySecurity)
    {
        // Only explicit rules are counted, because the inherited ones are excluded here.
        return directorySecurity.GetAccessRules(true, false, typeof(SecurityIdentifier))
                                .OfType<FileSystemAccessRule>()
                                .Any(IsAdminFullControlRule);
    }

    private static bool IsAdminFullControlRule(FileSystemAccessRule fileSystemAccessRule)
    {
        // Rights must be exactly FullControl. A rule with extra or fewer bits does not match.
        return fileSystemAccessRule.AccessControlType == AccessControlType.Allow &&
               fileSystemAccessRule.FileSystemRights == FileSystemRights.FullControl &&
               fileSystemAccessRule.IdentityReference ==
               new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
    }

    private static bool HasInheritedPermissions(DirectorySecurity directorySecurity)
    {
        return !directorySecurity.AreAccessRulesProtected;
    }

    private static void ForceRemoteCacheReleaseCredentials(string nasPath)
    {
        NativeMethods.ConnectToRemote(nasPath, "Guest", "");
    }

    /// <summary>
    /// Proves write access by creating and deleting a uniquely named file. On a network share it
    /// may connect once with the given credentials and retry. recursiveCall ensures there is at
    /// most one retry.
    /// </summary>
    private DirectoryAccess CheckDirectoryAccessInternal(string path, string userName, string password, bool recursiveCall)
    {
        try
        {
            Log.Info($"Checking directory access to '{path}'");
            const string fileName = "AccessTest";
            // The GUID suffix keeps parallel checks on the same folder from colliding on one test
            // file.
            string guid = Guid.NewGuid().ToString();
            string testFileName = fileName + guid;
            string testFilePath = Path.Combine(path, testFileName);

            // First make sure, unsuccessful attempts are properly deleted.
            var hasDirectoryAccess = false;
            // DeleteFile swallows IO and access errors, so this cleanup never stops the check
            // itself.
            DeleteFile(testFilePath);

            // If file operations succeeds without exceptions, we have access.
            using (var stream = CreateFileStream(testFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, 1024))
            {
                hasDirectoryAccess = FileExists(testFilePath);
            }

            // Do not leave test file behind.
            DeleteFile(testFilePath);

            return hasDirectoryAccess ? DirectoryAccess.Exists : DirectoryAccess.InvalidPath;
        }
        catch (Exception exception) when (exception.IsNotFatal())
        {
            // Local paths are never retried with credentials.
            if (!PathUtilities.IsNetworkSharePath(path))
            {
                Log.Warn($"Could not verify write access to '{path}'. {exception}");
                return DirectoryAccess.InvalidPath;
            }

            // We might need to establish a connecting upon failed creation of a file.
            if (!recursiveCall)
            {
                // Any remote error not listed below, including a failed retry, falls through to
                // InvalidPath.
                var error = NativeMethods.ConnectToRemote(GetNasPath(path), userName, password);
                switch (error)
                {
                    case 0:
                        // Verify access to path once more when we have a potentially new connect.
                        Log.Info($"Retrying connection to: '{path}'");
                        return CheckDirectoryAccessInternal(path, userName, password, true);
                    case 53:
                        // Error code: The network path was not found.
                        Log.Warn(
                            Txt.I($"Could not verify write access on server: ", $"Destination unreachable. {exception}"));
                        return DirectoryAccess.InvalidPath;
                    case 5:
                    case 86:
                    case 1216:
                    case 1219:
                    case 1326:
                        Log.Warn(
                            Txt.I($"Could not verify write access on server: ", $"Invalid credentials for the network resource, code {error}. {exception}"));
                        return DirectoryAccess.Unauthorized;
                    default:
                        var message = NativeError.GetMessageForCode(error);
                        Log.Warn(Txt.I($"Unhandled error code {error} {message}"));
                        break;
                }
            }

            Log.Warn(Txt.I($"Could not verify write access on server: {exception}"));
            return DirectoryAccess.InvalidPath;
        }
        catch (NotSupportedException notSupportedException)
        {
            Log.Warn($"Could not verify write access on server: The specified path is invalid. {notSupportedException}");
            return DirectoryAccess.InvalidPath;
        }
    }

    /// <summary>
    /// A stream may be attached only once. Attaching it a second time is a programming error.
    /// </summary>
    private void AttachFileSystemServiceStream(FileSystemServiceStream stream)
    {
        lock (syncRoot)
        {
            if (fileSystemServiceStreams.Contains(stream))
            {
                throw new ArgumentException("Stream is already attached.");
            }

            fileSystemServiceStreams.Add(stream);
        }
    }

    /// <summary>
    /// Throws for a stream that was never attached. A second dispose does not reach here because
    /// the stream guards with isDisposed.
    /// </summary>
    private void DetachFileSystemServiceStream(FileSystemServiceStream stream)
    {
        lock (syncRoot)
        {
            if (!fileSystemServiceStreams.Contains(stream))
            {
                throw new ArgumentException("Stream has not been attached.");
            }

            fileSystemServiceStreams.Remove(stream);
        }
    }

    private void LogStatus()
    {
        // Holding the lock while logging keeps the list from changing during enumeration.
        lock (syncRoot)
        {
            Log.Info("Number of open file streams: {0}", fileSystemServiceStreams.Count);
            foreach (var stream in fileSystemServiceStreams)
            {
                Log.Info("  '{0}'", stream.FilePath);
            }
        }
    }

    private static string GetNasPath(string path)
    {
        // Removes a single trailing backslash, so "\\srv\share\" becomes "\\srv\share".
        return path.EndsWith(@"\", StringComparison.OrdinalIgnoreCase) ? path[..^1] : path;
    }

    /// <summary>
    /// Wraps a buffered FileStream and keeps the owning service's list of open streams up to date.
    /// </summary>
    internal class FileSystemServiceStream : Stream
    {
        private readonly BufferedStream fileStream;
        private readonly FileSystemService owner;
        private readonly string path;
        private readonly ILog log = Log.Create();
        private bool isDisposed;

        public FileSystemServiceStream(FileSystemService owner, string path, FileMode mode, FileAccess access,
                                       FileShare share, int bufferSize, long preallocationSize)
        {
            try
            {
                // The inner FileStream gets no internal buffer size of its own, so the
                // BufferedStream sets the buffering. net48 has no FileStreamOptions: the same values
                // go to the constructor (4096 is its default buffer size), and preallocationSize,
                // a size hint only, is not handed on.
                fileStream = new BufferedStream(new FileStream(path, mode, access, share, 4096), bufferSize);
                log.Debug("Created file stream '{0}'", path);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Opening a directory as a file reports access denied. This rethrows with a
                // clearer message and keeps the original as the inner exception.
                if (new DirectoryInfo(path).Exists)
                {
                    throw new UnauthorizedAccessException("File " + path + " cannot be opened as it is a directory and not a file", ex);
                }

                throw;
            }
            catch (NotSupportedException)
            {
                throw new IOException("Unable to create file stream due to unknown error.");
            }

            // Registration happens only after the file has opened, so a failed open leaves nothing
            // attached.
            this.owner = owner;
            this.path = path;
            owner.AttachFileSystemServiceStream(this);
        }

        public string FilePath => path;

        public override bool CanRead => fileStream.CanRead;

        public override bool CanSeek => fileStream.CanSeek;

        /// <exception cref="T:System.ObjectDisposedException">When File stream is closed.</exception>
        public override bool CanTimeout => fileStream.CanTimeout;

        public override bool CanWrite => fileStream.CanWrite;

        /// <exception cref="T:System.ObjectDisposedException">When File stream is closed.</exception>
        public override long Length => fileStream.Length;

        public override long Position
        {
            /// <exception cref="T:System.ObjectDisposedException">When File stream is closed.</exception>
            get => fileStream.Position;
            /// <exception cref="T:System.ObjectDisposedException">When File stream is closed.</exception>
            /// <exception cref="T:System.IO.IOException">An I/O error, such as the file being closed, occurred.</exception>
            set => fileStream.Position = value;
        }

        /// <exception cref="T:System.ObjectDisposedException">When File stream is closed.</exception>
        public override int ReadTimeout
        {
            get => fileStream.ReadTimeout;
            set => fileStream.ReadTimeout = value;
        }

        /// <exception cref="T:System.ObjectDisposedException">When File stream is closed.</exception>
        public override int WriteTimeout
        {
            get => fileStream.WriteTimeout;
            set => fileStream.WriteTimeout = value;
        }

        /// <exception cref="T:System.IO.IOException">Any I/O error occured.</exception>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback? callback, object?
                                               state)
        {
            return fileStream.BeginRead(buffer, offset, count, callback, state);
        }

        /// <exception cref="T:System.IO.IOException">Any I/O error occured.</exception>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback? callback, object?
                                                state)
        {
            return fileStream.BeginWrite(buffer, offset, count, callback, state);
        }

        /// <exception cref="T:System.IO.IOException">Any I/O error occured.</exception>
        public override int EndRead(IAsyncResult asyncResult)
        {
            return fileStream.EndRead(asyncResult);
        }

        /// <exception cref="T:System.IO.IOException">Any I/O error occured.</exception>
        public override void EndWrite(IAsyncResult asyncResult)
        {
            fileStream.EndWrite(asyncResult);
        }

        /// <exception cref="T:System.ArgumentNullException">The buffer is null or the length is invalid.</exception>
        /// <exception cref="T:System.ObjectDisposedException">When File stream is closed.</exception>
        /// <exception cref="T:System.IO.IOException">An I/O error, such as the file being closed, occurred.</exception>
        public override void Flush()
        {
            fileStream.Flush();
        }

        /// <exception cref="T:System.ArgumentNullException">The buffer is null or the length is invalid.</exception>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return fileStream.Read(buffer, offset, count);
        }

        /// <exception cref="T:System.ArgumentNullException">The buffer is null or the length is invalid.</exception>
        /// <exception cref="T:System.ObjectDisposedException">When File stream is closed.</exception>
        /// <exception cref="T:System.IO.IOException">An I/O error, such as the file being closed, occurred.</exception>
        public override int ReadByte()
        {
            return fileStream.ReadByte();
        }

        /// <exception cref="T:System.ObjectDisposedException">When File stream is closed.</exception>
        /// <exception cref="T:System.IO.IOException">An I/O error, such as the file being closed, occurred.</exception>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return fileStream.Seek(offset, origin);
        }

        /// <exception cref="T:System.ObjectDisposedException">When File stream is closed.</exception>
        public override void SetLength(long value)
        {
            fileStream.SetLength(value);
        }

        /// <exception cref="T:System.ArgumentNullException">The buffer is null or the length is invalid.</exception>
        /// <exception cref="T:System.ObjectDisposedException">When File stream is closed.</exception>
        /// <exception cref="T:System.IO.IOException">An I/O error, such as the file being closed, occurred.</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            fileStream.Write(buffer, offset, count);
        }

        /// <exception cref="T:System.ObjectDisposedException">When File stream is closed.</exception>
        /// <exception cref="T:System.IO.IOException">An I/O error, such as the file being closed, occurred.</exception>
        public override void WriteByte(byte value)
        {
            fileStream.WriteByte(value);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!isDisposed)
                {
                    // Detaching happens only on explicit disposal. A stream that is finalized and
                    // never disposed stays in the owner's list.
                    if (disposing)
                    {
                        try
                        {
                            // This method can also be used to dispose the object after finalization is completed. AntiVirus software may have locked the file and fail to dispose the file stream. Avoid writing the exceptions to the event log to prevent event log spam.
                            fileStream.Dispose();
                        }
                        catch (IOException ex)
                        {
                            log.Warn("FileStream could not be disposed correctly: {0}", ex);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            log.Warn("FileStream could not be disposed correctly. {0}", ex);
                        }

                        log.Debug("Disposed file stream '{0}'", path);
                        // Runs even if disposing the inner stream failed, so the list does not
                        // keep a stream that is already closed.
                        owner.DetachFileSystemServiceStream(this);
                    }

                    isDisposed = true;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using Telvonex.Core.DependencyInjection;

namespace CA.Core.Components.Security
{
    /// <summary>
    /// Represents a <see cref="Stream"/> to an archived file.
    /// </summary>
    [ExcludeRegistration]
    public class ZipFileStream : Stream
    {
        private readonly Stream internalStream;
        private readonly ZipArchive zipArchive;
        private bool isDisposed;

        private ZipFileStream(ZipArchive zipArchive, Stream internalStream)
        {
            this.zipArchive = zipArchive;
            this.internalStream = internalStream;
        }

        public override bool CanRead => this.internalStream.CanRead;

        public override bool CanSeek => this.internalStream.CanSeek;

        public override bool CanWrite => this.internalStream.CanWrite;

        public override long Length => this.internalStream.Length;

        public override long Position
        {
            get => this.internalStream.Position;
            set => this.internalStream.Position = value;
        }

        /// <summary>
        /// Opens the specified ZIP archive.
        /// </summary>
        /// <remarks>
        /// Once the stream is opened you are responsible for disposing it which should close the ZIP file.
        /// </remarks>
        /// <param name="zipFilePath">Relative path to the ZIP file.</param>
        /// <returns>A zip archive file stream.</returns>
        public static ZipFileStream OpenArchive(string zipFilePath)
        {
            Stream stream = null;

            try
            {
                stream = new FileStream(zipFilePath, FileMode.Open, FileAccess.Read);

                // The archive is null here, so the returned stream wraps the raw zip file and
                // disposing it closes only that file.
                return new ZipFileStream(null, stream);
            }
            catch (Exception exception) when (exception.IsNotFatal())
            {
                // The file handle is released if wrapping fails, so no handle is leaked on error.
                stream?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Gets a stream for reading from a specific file inside the specified zip file.
        /// </summary>
        /// <remarks>
        /// Once the stream is opened you are responsible for disposing it which should close the zip archive and any related open streams.
        /// Only files can be opened, <see cref="System.IO.FileNotFoundException"/> is thrown if the entry doesn't exist or if the entry is a directory.
        /// </remarks>
        /// <param name="zipFilePath">Relative path to the zip file.</param>
        /// <param name="zipEntryName">
        /// The path (relative or absolute) to a file inside the specified zip file. Note that directories are not supported (e.g. "folder/file.txt").
        /// </param>
        /// <returns>A file stream of the specified file.</returns>
        /// <exception cref="System.IO.FileNotFoundException">The file name does not exist.</exception>
        public static ZipFileStream OpenFileInArchive(string zipFilePath, string zipEntryName)
        {
            ZipArchive zipArchive = null;
            Stream stream = null;

            try
            {
                zipArchive = ZipFile.OpenRead(zipFilePath);
                
                // A missing entry becomes a FileNotFoundException, which the catch below rethrows
                // after cleanup.
                var entry = zipArchive.GetEntry(zipEntryName) ??
                            throw new FileNotFoundException($"The file '{zipFilePath}' does not contain an entry named '{zipEntryName}'.");
                
                // The entry stream depends on the archive, so both are kept together and disposed
                // as a pair.
                stream = entry.Open();

                return new ZipFileStream(zipArchive, stream);
            }
            catch (Exception exception) when (exception.IsNotFatal())
            {
                // Cleanup runs in reverse order of opening: the entry stream first, then the
                // archive.
                stream?.Dispose();
                zipArchive?.Dispose();
                throw;
            }
        }

        public override void Flush()
        {
            this.internalStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.internalStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.internalStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.internalStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.internalStream.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            // The isDisposed flag makes a second Dispose do nothing, so the inner stream and
            // archive are disposed once.
            base.Dispose(disposing);

            if (!this.isDisposed)
            {
                if (disposing)
                {
                    // The inner stream is disposed before the archive, because it reads through
                    // the archive.
                    this.internalStream.Dispose();
                    this.zipArchive?.Dispose();
                }

                this.isDisposed = true;
            }
        }
    }
}

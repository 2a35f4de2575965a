namespace CA.Core.Tests
{
    using System.Diagnostics;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    using CA.Core.FileSystem;
    using CA.Core.IO;
    using CA.Core.IO.Packaging;
    using CA.Core.OS;
    using CA.Core.Processes;
    using CA.Core.Tests.Host;

    using ICSharpCode.SharpZipLib.Zip;

    using Xunit;

    public sealed class IoTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "ca-io-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        private string Touch(string name, string text = "x")
        {
            var path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void IO_1_FileHelpersDeleteNameWalkAndCopy()
        {
            var a = Touch("a.txt");
            Touch(Path.Combine("sub", "b.log"));
            Assert.Equal(Path.Combine(dir, "a (2).txt"), FileUtilities.GetUniqueFileName(a));

            var walked = FileUtilities.RecursiveFileWalk(dir, new Regex(@"\.log$"), null).ToList();
            Assert.Equal(new[] { Path.Combine(dir, "sub", "b.log") }, walked);
            var currentDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetDirectoryName(dir);
            try
            {
                Assert.Equal(walked, FileUtilities.RecursiveFileWalk(Path.GetFileName(dir), new Regex(@"\.log$"), null));
            }
            finally
            {
                Environment.CurrentDirectory = currentDirectory;
            }

            var copy = Path.Combine(dir, "copy.txt");
            FileUtilities.CopyFileInBackground(a, copy);
            Assert.Equal("x", File.ReadAllText(copy));
            Assert.True(FileUtilities.IsValidFilePath(@"C:\data\file.txt"));
            Assert.False(FileUtilities.IsValidFilePath(@"data\file.txt"));

            var fileUtilities = TestHost.Resolve<IFileUtilities>();
            fileUtilities.Delete(copy, 2);
            Assert.False(fileUtilities.Exists(copy));
            TestHost.Resolve<IFileWrapper>().SafeDelete(a);
            FileUtilities.TryDelete(a);
            Assert.False(File.Exists(a));
        }

        [Fact]
        public void IO_2_RotateKeepsTheNewestMatches()
        {
            for (var i = 0; i < 4; i++)
            {
                var path = Touch($"log{i}.txt");
                var time = DateTime.Now.AddHours(i - 10);
                File.SetCreationTime(path, time);
                File.SetLastWriteTime(path, time);
            }

            var other = Touch("other.dat");
            FileRotator.Rotate(dir, @"^log\d\.txt$", 2);

            Assert.Equal(new[] { "log2.txt", "log3.txt", "other.dat" },
                         Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void IO_3_TempFileCleanerDeletesRegisteredItems()
        {
            var file = Touch("t.tmp");
            var kept = Touch("k.tmp");
            var sub = Directory.CreateDirectory(Path.Combine(dir, "d")).FullName;
            Touch(Path.Combine("d", "in.tmp"));

            using (var cleaner = new TempFileCleaner())
            {
                cleaner.Add(new[] { file, kept, sub });
                cleaner.Remove(kept);
                Assert.Throws<ArgumentException>(() => cleaner.Add(Path.Combine(dir, "missing")));
            }

            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(sub));
            Assert.True(File.Exists(kept));
        }

        [Fact]
        public void IO_4_PathUtilitiesGiveFoldersAndSafeNames()
        {
            Assert.True(Directory.Exists(PathUtilities.GetMyDocumentsPath()));
            Assert.Equal("a-b", PathUtilities.GetSafeFileName("a/b"));
            Assert.Equal("report.pdf", PathUtilities.EnforceExtension("report.txt", ".pdf"));
            Assert.Matches(@"^log_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.\d{3}\.txt$",
                           PathUtilities.GetTimestampedFileName("log", ".txt", true));
            Assert.Equal(dir, PathUtilities.GetSafePath(Path.Combine(dir, "missing.txt")));
        }

        [Fact]
        public void IO_5_FileVersionInfoOfAFile()
        {
            var utilities = TestHost.Resolve<IFileVersionUtilities>();
            var location = typeof(SoftwareVersion).Assembly.Location;

            Assert.True(utilities.TryGetInfoForFile(location, out var info));
            Assert.Equal(location, info.FileName);
            Assert.False(utilities.TryGetInfoForFile(Path.Combine(dir, "none.dll"), out _));
        }

        [Fact]
        public void IO_6_DirectoryDriveAndWrapperHelpers()
        {
            var utilities = TestHost.Resolve<IDirectoryUtilities>();
            var sub = Path.Combine(dir, "s");
            utilities.CreateDirectory(sub);

            Assert.Equal(Path.Combine(dir, "s (2)"), utilities.GetUniqueDirectoryName(sub));
            Assert.Equal(dir, utilities.GetParentFullName(sub));
            Assert.True(TestHost.Resolve<IDirectoryWrapper>().Exists(sub));
            Assert.True(TestHost.Resolve<IDriveInfoFactory>().GetDriveInfo(dir).IsReady);
        }

        [Fact]
        public void IO_6_TryRemoveDirectoryRemovesOnlyThatDirectory()
        {
            var utilities = TestHost.Resolve<IDirectoryUtilities>();
            var sibling = Touch("sibling.txt");
            var sub = Directory.CreateDirectory(Path.Combine(dir, "gone")).FullName;
            Touch(Path.Combine("gone", "f.txt"));

            Assert.True(utilities.TryRemoveDirectory(sub));
            Assert.False(Directory.Exists(sub));
            Assert.True(File.Exists(sibling));
        }

        [Fact]
        public void IO_7_FileSystemServiceFilesDirsAndStreams()
        {
            var service = TestHost.Resolve<IFileSystemService>();
            var file = Path.Combine(dir, "new", "f.bin");

            using (var stream = service.CreateFileStream(file, FileMode.Create, FileAccess.Write, FileShare.None, 16))
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);

            Assert.Equal(3, service.GetFileSize(file));
            Assert.Equal(new byte[] { 1, 2, 3 }, service.ReadAllFileBytes(file));
            Assert.Equal(new[] { Path.GetDirectoryName(file) }, service.GetDirectories(dir));
            Assert.Equal(DirectoryAccess.Exists, service.CheckDirectoryAccess(dir, null, null));
            Assert.Equal(DirectoryAccess.InvalidPath, service.CheckDirectoryAccess(file, null, null));
            Assert.True(service.TryDeleteFile(file));
            Assert.True(service.IsDirectoryEmpty(Path.GetDirectoryName(file)));
        }

        [Fact]
        public void IO_8_ExactReadsPipeBufferAndZipEntry()
        {
            var reader = new StubbornStreamReader(new TrickleStream(Encoding.ASCII.GetBytes("{\\rtf1}\r\nrest\r\nend")));
            var buffer = new byte[9];
            Assert.Equal(9, reader.ReadExactly(buffer, 0, 9));
            Assert.Equal("rest\r\n", reader.ReadLineAsString(new StringBuilder()));
            Assert.Equal("end", reader.ReadExactlyAsString(10));

            using var zipStream = new MemoryStream();
            using (var zip = ZipFile.Create(zipStream))
            {
                zip.IsStreamOwner = false;
                zip.BeginUpdate();
                zip.Add(new ZipByteArrayDataSource(new byte[] { 7, 8 }), "e.bin");
                zip.CommitUpdate();
            }

            using var read = new ZipFile(zipStream);
            Assert.Equal(2, read.GetEntry("e.bin").Size);
        }

        [Fact]
        public void IO_8_PipeBufferSplitWriteWithInfiniteTimeout()
        {
            // internal class (the library's InternalsVisibleTo is not emitted): reached by reflection
            var type = typeof(StubbornStreamReader).Assembly.GetType("CA.Core.IO.ThreadPipeStreamBuffer");
            var pipe = Activator.CreateInstance(type, 2);
            object Call(string name, params object[] args) => type.GetMethod(name).Invoke(pipe, args);
            Call("OpenReader");
            Call("OpenWriter");
            var received = new List<byte>();
            var readerThread = new Thread(() =>
            {
                var chunk = new byte[1];
                while ((int)Call("Read", chunk, 0, 1, Timeout.Infinite) > 0)
                {
                    Thread.Sleep(5);
                    received.Add(chunk[0]);
                }
            });
            readerThread.Start();

            Call("Write", new byte[] { 1, 2, 3, 4, 5, 6 }, 0, 6, Timeout.Infinite);
            Call("CloseWriter");
            readerThread.Join();

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, received);
        }

        [Fact]
        public void IO_9_StartProcessesAndCaptureOutput()
        {
            var service = TestHost.Resolve<IProcessService>();
            using var process = new ProcessWrapper
            {
                StartInfo = new ProcessStartInfo("/bin/sh", "-c \"read x\"") { UseShellExecute = false, RedirectStandardInput = true }
            };

            Assert.True(service.TryStartProcess(process, false));
            process.Kill();
            Assert.True(process.WaitForExit(5000));

            Assert.Equal("hi\n", service.GetExecutableOutput("/bin/echo", "hi"));
            Assert.Equal("ho\n", Shell.GetExecutableOutput("/bin/echo", "ho"));
            Assert.Equal(3, ProcessHelper.Exec("/bin/sh", "-c \"exit 3\""));
        }

        [Fact]
        public void IO_9_KillProcessKillsEveryInstanceOfThePath()
        {
            var exe = Path.Combine(dir, "casleep");
            File.Copy("/bin/sleep", exe);
            Process.Start("chmod", $"+x {exe}").WaitForExit();
            var first = Process.Start(exe, "30");
            var second = Process.Start(exe, "30");
            Thread.Sleep(200);

            Assert.True(ProcessHelper.KillProcess(exe));
            Assert.True(first.WaitForExit(5000) && second.WaitForExit(5000));
        }

        [Theory]
        [InlineData(@"\\server\share", true)]
        [InlineData(@"\\?\UNC\server\share\dir", true)]
        [InlineData(@"\\?\C:\dir", false)]
        [InlineData(@"\\server\sh:are", false)]
        [InlineData(@"C:\dir", false)]
        [InlineData(@"\\", false)]
        public void IO_7_NetworkSharePaths(string path, bool expected)
        {
            Assert.Equal(expected, PathUtilities.IsNetworkSharePath(path));
        }

        /// <summary>
        /// Hands out one byte per read, as a slow network stream may.
        /// </summary>
        private sealed class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] data) : base(data)
            {
            }

            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(1, count));
        }
    }
}

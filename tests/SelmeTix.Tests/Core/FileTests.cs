/*
 * Exercises DiskFileWatcher and FileHelpers.CopyDirectory in a temporary folder that each test
 * instance creates in its constructor and deletes recursively in Dispose. The watcher test
 * collects events from the handlers in a concurrent queue and waits for each kind in turn with a
 * polling helper. On systems whose separator is '/' it renames through the C library. The copy
 * tests cover recursive and top-level copying, overwriting, a refused overwrite and a missing
 * source.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace SelmeTix.Tests
{
    public class FileTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test-class instance gives every test a folder of its own.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "selmetix-" + Guid.NewGuid().ToString("N"));

        public FileTests()
        {
            Directory.CreateDirectory(m_root);
        }

        public void Dispose()
        {
            Directory.Delete(m_root, true);
        }

        [Fact]
        public void DiskFileWatcherReportsCreateChangeRenameAndDelete()
        {
            // Handlers may run on threads other than the test's, so events go into a concurrent
            // queue that the test thread scans.
            var seen = new ConcurrentQueue<FileWatcherEventArgs>();
            using (var watcher = new DiskFileWatcher(m_root))
            {
                watcher.Created += (s, e) => seen.Enqueue(e);
                watcher.Changed += (s, e) => seen.Enqueue(e);
                watcher.Deleted += (s, e) => seen.Enqueue(e);
                watcher.Renamed += (s, e) => seen.Enqueue(e);
                watcher.EnableRaisingEvents = true;

                string a = Path.Combine(m_root, "a.txt"), b = Path.Combine(m_root, "b.txt");
                File.WriteAllText(a, "one");
                // Each step waits for its own event before the next file operation starts.
                WaitFor(seen, WatcherChangeTypes.Created);
                File.AppendAllText(a, "two");
                WaitFor(seen, WatcherChangeTypes.Changed);
                Rename(a, b);
                var renamed = (RenamedFileWatcherEventArgs)WaitFor(seen, WatcherChangeTypes.Renamed);
                Assert.Equal("a.txt", renamed.OldName);
                Assert.Equal("b.txt", renamed.Name);
                // FullPath and OldFullPath are read through LocalPath to compare them with the
                // plain paths.
                Assert.Equal(b, renamed.FullPath.LocalPath);
                Assert.Equal(a, renamed.OldFullPath.LocalPath);
                File.Delete(b);
                Assert.Equal(b, WaitFor(seen, WatcherChangeTypes.Deleted).FullPath.LocalPath);
            }
        }

        [DllImport("libc", EntryPoint = "rename", SetLastError = true)]
        private static extern int UnixRename(string from, string to);

        /// <summary>
        /// Mono's File.Move links and unlinks, which the system reports as create and delete; only
        /// a real rename raises Renamed.
        /// </summary>
        private static void Rename(string from, string to)
        {
            if (Path.DirectorySeparatorChar == '/')
                Assert.Equal(0, UnixRename(from, to));
            else
                File.Move(from, to);
        }

        /// <summary>
        /// Polls every 50 ms for up to 15 seconds and fails the test naming the missing kind on
        /// timeout. It scans without dequeuing, so it returns the earliest queued event of that
        /// kind.
        /// </summary>
        private static FileWatcherEventArgs WaitFor(ConcurrentQueue<FileWatcherEventArgs> seen, WatcherChangeTypes kind)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < TimeSpan.FromSeconds(15))
            {
                FileWatcherEventArgs hit = seen.FirstOrDefault(e => e.ChangeType == kind);
                if (hit != null)
                    return hit;
                Thread.Sleep(50);
            }
            throw new Xunit.Sdk.XunitException("no " + kind + " event");
        }

        [Fact]
        public void CopyDirectoryCopiesRecursivelyAndOverwrites()
        {
            string src = Path.Combine(m_root, "src"), dst = Path.Combine(m_root, "dst");
            Directory.CreateDirectory(Path.Combine(src, "sub", "deeper"));
            File.WriteAllText(Path.Combine(src, "top.txt"), "top");
            File.WriteAllText(Path.Combine(src, "sub", "deeper", "leaf.txt"), "leaf");

            // The third argument turns on recursion into subfolders and the fourth allows
            // overwriting existing files, as the two copy tests show.
            FileHelpers.CopyDirectory(src, dst, true, false);
            Assert.Equal("top", File.ReadAllText(Path.Combine(dst, "top.txt")));
            Assert.Equal("leaf", File.ReadAllText(Path.Combine(dst, "sub", "deeper", "leaf.txt")));

            File.WriteAllText(Path.Combine(src, "top.txt"), "new");
            // Recopying with overwrite on replaces the old "top" content with "new".
            FileHelpers.CopyDirectory(src, dst, true, true);
            Assert.Equal("new", File.ReadAllText(Path.Combine(dst, "top.txt")));
        }

        [Fact]
        public void CopyDirectoryKeepsToTheTopLevelRefusesOverwriteAndSkipsMissingSource()
        {
            string src = Path.Combine(m_root, "src"), dst = Path.Combine(m_root, "dst");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "top.txt"), "top");
            File.WriteAllText(Path.Combine(src, "sub", "leaf.txt"), "leaf");

            // Without recursion only top.txt is copied and the sub folder is not created.
            FileHelpers.CopyDirectory(src, dst, false, false);
            Assert.True(File.Exists(Path.Combine(dst, "top.txt")));
            Assert.False(Directory.Exists(Path.Combine(dst, "sub")));

            // A second copy onto existing files without overwrite fails, and the failure arrives
            // as an AggregateException wrapping an IOException.
            var error = Assert.Throws<AggregateException>(() => FileHelpers.CopyDirectory(src, dst, false, false));
            Assert.IsAssignableFrom<IOException>(error.InnerException);

            string nowhere = Path.Combine(m_root, "nowhere"), made = Path.Combine(m_root, "made");
            // A source that does not exist is not an error: the destination is still created and
            // left empty.
            FileHelpers.CopyDirectory(nowhere, made, true, false);
            Assert.True(Directory.Exists(made));
            Assert.Empty(Directory.EnumerateFileSystemEntries(made));
        }
    }
}

/*
 * xUnit tests of FileSystemHelper and the Welsatia.ShellIcons types it uses, run against the real
 * Windows shell and file system. They cover type descriptions, type icons and bitmaps and their
 * cache, icons for files that may not exist, IconContainer disposal, lock detection through an
 * exclusive FileStream, and recursive copying with exclusions and per-file failures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Sharp.Utilities;
using Welsatia.ShellIcons;
using Xunit;

namespace Sharp.Tests
{
    public class FileSystemHelperTests
    {
        [Fact]
        public void GetTypeDescriptionTakesTheExtensionWithOrWithoutItsDot()
        {
            Assert.Equal("TXT File", FileSystemHelper.GetTypeDescription("txt"));
            Assert.Equal("TXT File", FileSystemHelper.GetTypeDescription(".txt"));
        }

        [Fact]
        public void TypeIconsHaveTheirSizeAndComeAgainFromTheCache()
        {
            // The second argument picks the size: false gives 16x16 and true gives 32x32, for
            // icons and bitmaps alike.
            Assert.Equal(new Size(16, 16), FileSystemHelper.GetTypeIcon("log", false).Size);
            Assert.Equal(new Size(32, 32), FileSystemHelper.GetTypeBitmap("log", true).Size);

            IntPtr small = FileSystemHelper.GetTypeIconHandle("log", false);
            Assert.NotEqual(IntPtr.Zero, small);
            // The second call returns the same cached handle, stored under the extension with its
            // leading dot even though the call passed it without one.
            Assert.Equal(small, FileSystemHelper.GetTypeIconHandle("log", false));
            Assert.Equal(small, (IntPtr)ShellIcons.SmallImages[".log"]);
            // With the second argument true only the extension counts, so neither this file nor
            // its folder has to exist.
            Assert.Equal(small, FileSystemHelper.GetIconForFile(Path.Combine("other", "file.log"), true, false).Handle);
            Assert.NotEqual(small, FileSystemHelper.GetTypeIconHandle("log", true));
        }

        [Fact]
        public void GetIconForFileFailsForAMissingFileUnlessByExtension()
        {
            string missing = Path.Combine(Compiled.NewDirectory(), "missing.dat");
            // With the second argument false the file itself is looked up, and a missing one
            // surfaces as a Win32Exception.
            Assert.Throws<System.ComponentModel.Win32Exception>(() => FileSystemHelper.GetIconForFile(missing, false, false));
            Assert.Equal(32, FileSystemHelper.GetImageForFile(missing, true, true).Width);
        }

        [Fact]
        public void IconContainerReleasesItsHandleOnDispose()
        {
            // Looked up by extension only, so no file with this name has to exist.
            var handle = new IconCriticalHandle(ShellIcons.GetIconHandleForFile("container.icontest", true, false));
            var container = new IconContainer(handle);
            Assert.Equal(16, container.Icon.Width);

            container.Dispose();
            Assert.True(handle.IsClosed);
            Assert.Null(container.Icon);
        }

        [Fact]
        public void IsFileLockedWhileAnotherStreamHoldsTheFile()
        {
            string path = Path.Combine(Compiled.NewDirectory(), "held.txt");
            File.WriteAllText(path, "held");
            // FileShare.None refuses every other open of the file until this stream is disposed.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.True(FileSystemHelper.IsFileLocked(path));
            }
            Assert.False(FileSystemHelper.IsFileLocked(path));
        }

        [Fact]
        public void CopyDirectorySkipsExcludedPathsAndOverwrites()
        {
            string root = Compiled.NewDirectory();
            string source = Path.Combine(root, "source");
            string target = Path.Combine(root, "target");
            Directory.CreateDirectory(Path.Combine(source, "kept"));
            Directory.CreateDirectory(Path.Combine(source, "skipped"));
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(source, "a.txt"), "new");
            File.WriteAllText(Path.Combine(source, "excluded.txt"), "x");
            File.WriteAllText(Path.Combine(source, "kept", "b.txt"), "b");
            File.WriteAllText(Path.Combine(source, "skipped", "c.txt"), "c");
            File.WriteAllText(Path.Combine(target, "a.txt"), "old");

            // Exclusions are full source paths; excluding a folder skips everything under it.
            List<string> messages = FileSystemHelper.CopyDirectory(source, target,
                new List<string> { Path.Combine(source, "excluded.txt"), Path.Combine(source, "skipped") });

            Assert.Empty(messages);
            // The target's a.txt held "old" before the copy, so "new" shows it was overwritten.
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "kept", "b.txt")));
            Assert.False(File.Exists(Path.Combine(target, "excluded.txt")));
            Assert.False(Directory.Exists(Path.Combine(target, "skipped")));

            // A missing source throws instead of adding a message, and a null exclusion list is
            // accepted.
            Assert.Throws<DirectoryNotFoundException>(() => FileSystemHelper.CopyDirectory(Path.Combine(root, "missing"), target, null));
        }

        [Fact]
        public void CopyDirectoryGoesOnPastAFileThatFails()
        {
            string root = Compiled.NewDirectory();
            string source = Path.Combine(root, "source");
            string target = Path.Combine(root, "target");
            Directory.CreateDirectory(source);
            foreach (string name in new[] { "a.txt", "b.txt", "c.txt", "d.txt" })
            {
                File.WriteAllText(Path.Combine(source, name), name);
            }
            List<string> messages;
            // b.txt is in use, so that one copy fails.
            using (new FileStream(Path.Combine(source, "b.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // The target folder does not exist yet; CopyDirectory creates it.
                messages = FileSystemHelper.CopyDirectory(source, target, null);
            }

            // The one failing file gives exactly one message, and the other files are still
            // copied.
            Assert.Single(messages);
            foreach (string name in new[] { "a.txt", "c.txt", "d.txt" })
            {
                Assert.Equal(name, File.ReadAllText(Path.Combine(target, name)));
            }
        }
    }
}

/*
 * Exercises the directory helpers against a fresh folder under the system temp path: copying files
 * and whole trees, listing files and subfolders, zipping and deleting a file, and joining and
 * splitting path strings. xUnit makes a new instance for each test, so each test gets its own
 * root, and Dispose removes that root with everything in it. Later steps of the first test use
 * files written by earlier ones, so the order of its steps matters.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MelreLio.FileOperations;
using Xunit;

namespace MelreLio.Tests
{
    public class FileOperationsTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests and runs from sharing a folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "melrelio-files-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The path-only test never creates the root, so it may not exist.
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void FilesAndFoldersAreCopiedListedZippedAndDeleted()
        {
            string source = DirectoryOperations.AddPaths(root, "source");
            DirectoryOperations.MakeDirectory(DirectoryOperations.AddPaths(source, "sub"));
            File.WriteAllText(DirectoryOperations.AddPaths(source, "a.txt"), "aaa");
            File.WriteAllText(DirectoryOperations.AddPaths(source, "sub", "b.txt"), "b");

            // Neither "deep" nor the copy exists yet, and Copy creates the missing folder.
            string copied = DirectoryOperations.AddPaths(root, "deep", "copy.txt");
            Assert.True(DirectoryOperations.Copy(DirectoryOperations.AddPaths(source, "a.txt"), copied));
            Assert.Equal("aaa", File.ReadAllText(copied));
            // Copying a folder also copies its subfolders, as the nested b.txt shows.
            Assert.True(DirectoryOperations.Copy(source, DirectoryOperations.AddPaths(root, "target")));
            Assert.Equal("b", File.ReadAllText(DirectoryOperations.AddPaths(root, "target", "sub", "b.txt")));
            // A second copy onto the same target throws instead of returning false.
            Assert.Throws<IOException>(() => DirectoryOperations.Copy(source, DirectoryOperations.AddPaths(root, "target")));
            string readOnly = DirectoryOperations.AddPaths(root, "readOnly.txt");
            File.WriteAllText(readOnly, "r");
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);
            // A read-only source can still be copied.
            Assert.True(DirectoryOperations.Copy(readOnly, DirectoryOperations.AddPaths(root, "copyOfReadOnly.txt")));

            // Lists only the files directly in the folder, so it returns a.txt of 3 bytes and
            // leaves out the "sub" folder and its file.
            LocalFile listed = DirectoryOperations.DirectoryListDetail(source).Single();
            Assert.Equal("a.txt", listed.GetName());
            Assert.Equal(3, listed.GetSize());
            Assert.Equal(new[] { "sub" }, DirectoryOperations.DirectoriesIn(source));
            // A folder that does not exist lists as empty instead of throwing.
            Assert.Empty(DirectoryOperations.DirectoryListDetail(DirectoryOperations.AddPaths(root, "new")));
            // a.txt was written moments ago, so it is newer than a minute back but not newer than
            // a minute ahead.
            Assert.Single(DirectoryOperations.DirectoryListDetailSince(source, DateTime.UtcNow.AddMinutes(-1)));
            Assert.Empty(DirectoryOperations.DirectoryListDetailSince(source, DateTime.UtcNow.AddMinutes(1)));

            string file = DirectoryOperations.AddPaths(source, "a.txt");
            // Zipping replaces the file with "a.txt.zip", whose single entry keeps the bare name.
            Assert.True(DirectoryOperations.FileZip(file));
            Assert.False(File.Exists(file));
            using (ZipArchive zip = ZipFile.OpenRead(file + ".zip"))
            {
                Assert.Equal("a.txt", zip.Entries.Single().Name);
            }
            Assert.True(DirectoryOperations.FileDelete(file + ".zip"));
            // A file that no longer exists reports size 0.
            Assert.Equal(0, DirectoryOperations.FileSize(file + ".zip"));
        }

        [Fact]
        public void PathsAreJoinedAndSplit()
        {
            // The trailing slash of "a/" is not doubled.
            Assert.Equal("a/b/c", DirectoryOperations.AddPaths("a/", "b", "c"));
            // Puts the root "/" in front of the joined parts.
            Assert.Equal("/var/log/x", DirectoryOperations.AddPathsRoot("var", "log", "x"));
            Assert.Equal("/tmp/x", DirectoryOperations.GetPath("/tmp/x/y.tar.gz"));
            Assert.Equal("y.tar.gz", DirectoryOperations.GetFileName("/tmp/x/y.tar.gz"));
            // Drops every extension, not just the last: "y.tar.gz" gives "y".
            Assert.Equal("y", DirectoryOperations.GetFileNameNoExt("/tmp/x/y.tar.gz"));
            // A name with a folder part splits into the subfolder and the file name.
            LocalFile nested = new LocalFile("sub/z.txt", 1, DateTime.UtcNow);
            Assert.Equal("z.txt", nested.GetFileName());
            Assert.Equal("sub", nested.GetSubFolder());
        }
    }
}

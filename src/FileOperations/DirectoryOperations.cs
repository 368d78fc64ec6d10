/*
 * Static helpers for the local file system: copying a file or a whole directory tree, joining path
 * fragments, listing files or subdirectories, and deleting or zipping a single file. Copy chooses
 * between the directory and file routines from the path's attributes. Failures are reported
 * differently by routine. CopyFile logs and returns false; CopyDirectory returns false for a
 * missing source but lets copy errors propagate; most other helpers leave exceptions to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

using MelreLio.Logging;

namespace MelreLio.FileOperations
{
    public class DirectoryOperations
    {
        /// <summary>
        /// Works recursively: it creates the target if needed, copies the files at this level, and
        /// then descends into each subdirectory. A false result from any subdirectory ends the walk
        /// and is returned at once.
        /// </summary>
        private static bool CopyDirectory(string from, string to)
        {
            DirectoryInfo dir = new DirectoryInfo(from);
            if (!dir.Exists)
                return false;

            DirectoryInfo[] dirs = dir.GetDirectories();
            if (!Directory.Exists(to))
            {
                Directory.CreateDirectory(to);
            }

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(to, file.Name);
                // Overwrite is false, so a file already at the target makes CopyTo throw an
                // IOException, which is not caught here.
                file.CopyTo(tempPath, false);
            }

            foreach (DirectoryInfo subdir in dirs)
            {
                string tempPath = Path.Combine(to, subdir.Name);
                if (!CopyDirectory(subdir.FullName, tempPath))
                    return false;
            }

            return true;
        }

        private static bool CopyFile(string from, string to)
        {
            bool ok = false;
            try
            {
                // Ensure directories are there
                string directoryName = new FileInfo(to).DirectoryName;
                // CreateDirectory does nothing when the folder already exists, so calling it on
                // every copy is harmless.
                Directory.CreateDirectory(directoryName);

                // Unlike the directory copy, this overwrites an existing target file.
                File.Copy(from, to, true);
                ok = true;
            }
            catch (Exception e)
            {
                Log.LogException("Exception copying file", e);
            }

            return ok;
        }

        public static bool Copy(string from, string to)
        {
            bool ok = false;
            // GetAttributes throws when the source path does not exist, before either copy routine
            // runs.
            FileAttributes fa = File.GetAttributes(from);
            if ((fa & FileAttributes.Directory) != 0)
            {
                ok = CopyDirectory(from, to);
            }
            else
            {
                ok = CopyFile(from, to);
            }

            return ok;
        }

        public static long FileSize(string filepath)
        {
            try
            {
                // Only FileNotFoundException is turned into 0, and an existing empty file also
                // gives 0, so a caller cannot tell the two cases apart.
                return new FileInfo(filepath).Length;
            }
            catch (FileNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Joins the fragments with the platform separator, then collapses doubled separators in a
        /// single Replace pass. On Linux, ("a/", "b") first becomes a//b and then a/b. Because the
        /// pass runs once, three separators in a row become two. An empty first fragment adds no
        /// separator, so ("", "b") gives b.
        /// </summary>
        public static string AddPaths(params string[] paths)
        {
            StringBuilder sb = new StringBuilder(512);
            foreach (string? pathBit in paths)
            {
                if (sb.Length != 0)
                    sb.Append(Path.DirectorySeparatorChar);
                sb.Append(pathBit);
            }

            return sb.ToString().Replace(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar.ToString(), Path.DirectorySeparatorChar.ToString());
        }

        /// <summary>
        /// Works like AddPaths but puts a separator before every fragment, so the result starts at
        /// the root; for example, ("a", "b") gives /a/b on Linux.
        /// </summary>
        public static string AddPathsRoot(params string[] paths)
        {
            StringBuilder sb = new StringBuilder(512);
            foreach (string? pathBit in paths)
            {
                sb.Append(Path.DirectorySeparatorChar);
                sb.Append(pathBit);
            }

            return sb.ToString().Replace(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar.ToString(), Path.DirectorySeparatorChar.ToString());
        }

        public static void MakeDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static string GetPath(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }

        public static string GetFileName(string filePath)
        {
            return Path.GetFileName(filePath);
        }

        /// <summary>
        /// Cuts the name at its first dot, so archive.tar.gz gives archive and a name that starts
        /// with a dot gives an empty string.
        /// </summary>
        public static string GetFileNameNoExt(string filePath)
        {
            string locName = GetFileName(filePath);
            return locName.Split('.')[0];
        }

        public static List<LocalFile> DirectoryListDetail(string path)
        {
            List<LocalFile> r = new List<LocalFile>();

            DirectoryInfo di = new DirectoryInfo(path);

            // Unlike the other listing methods, this creates a missing directory and then returns
            // an empty list.
            if (!di.Exists)
                di.Create();

            foreach (FileInfo fi in di.EnumerateFiles())
            {
                // Lists only top-level files, by bare name, with their UTC creation time, so each
                // LocalFile gets an empty subfolder.
                r.Add(new LocalFile(fi.Name, fi.Length, fi.CreationTimeUtc));
            }

            return r;
        }

        public static List<LocalFile> DirectoryListDetailSince(string path, DateTime since)
        {
            List<LocalFile> r = new List<LocalFile>();

            DirectoryInfo di = new DirectoryInfo(path);

            foreach (FileInfo fi in di.EnumerateFiles())
            {
                // The comparison is strict, so a file created exactly at since is left out.
                // DateTime comparison ignores Kind, so a local-time value of since is not
                // converted before it is compared.
                if (fi.CreationTimeUtc > since)
                {
                    r.Add(new LocalFile(fi.Name, fi.Length, fi.CreationTimeUtc));
                }
            }

            return r;
        }

        public static List<string> DirectoriesIn(string path)
        {
            List<string> r = new List<string>();

            DirectoryInfo di = new DirectoryInfo(path);

            if (di.Exists)
            {
                foreach (DirectoryInfo diSub in di.EnumerateDirectories())
                {
                    r.Add(diSub.Name);
                }
            }

            return r;
        }

        public static bool FileDelete(string filePath)
        {
            // File.Delete does not throw for a missing file in an existing directory, so deleting
            // nothing still returns true.
            File.Delete(filePath);
            return !File.Exists(filePath);
        }

        public static bool FileZip(string filePath)
        {
            // Replaces any earlier name.zip and stores the file as a single entry under its bare
            // name, then deletes the original. The result reports only whether the zip file
            // exists.
            string zippath = filePath + ".zip";

            FileDelete(zippath);

            using (ZipArchive archive = ZipFile.Open(zippath, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(filePath, GetFileName(filePath));
            }

            File.Delete(filePath);

            return File.Exists(zippath);
        }
    }
}

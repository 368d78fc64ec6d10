using System;

namespace MelreLio.FileOperations
{
    /// <summary>
    /// Splits a name relative to the base folder into its file name and subfolder part; a bare name
    /// gives an empty subfolder.
    /// </summary>
    public class LocalFile
    {
        private string fileName;    // Strip off all but the file name ignoring subfolders
        private string subFolder;   // The stuff before the file name
        private string name;        // The full name excluding just base folder
        private long size;
        private System.DateTime date;

        public LocalFile(string name, long size, System.DateTime date)
        {
            this.name = name;
            this.fileName = DirectoryOperations.GetFileName(name);
            this.subFolder = DirectoryOperations.GetPath(name);
            this.size = size;
            this.date = date;
        }

        public string GetFileName()
        {
            return this.fileName;
        }

        public long GetSize()
        {
            return this.size;
        }

        public DateTime GetDate()
        {
            return this.date;
        }

        public string GetSubFolder()
        {
            return this.subFolder;
        }

        public string GetName()
        {
            return this.name;
        }
    }
}

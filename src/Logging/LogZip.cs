/*
 * Zips each file in a folder whose name starts with the key and ends in .log and whose date is
 * more than zipAfter days before now. Each file zipped and each failure is logged.
 */
using System;
using System.Collections.Generic;
using MelreLio.FileOperations;

namespace MelreLio.Logging
{
    class LogZip
    {
        public static void DoZip(int zipAfter, string path, string logKey)
        {
            // With zipAfter 7, the cutoff is this moment seven days ago.
            DateTime checkDate = DateTime.Now.AddDays(zipAfter * -1);
            List<LocalFile> dirList = DirectoryOperations.DirectoryListDetail(path);

            foreach (LocalFile lf in dirList)
            {
                if (lf.GetName().EndsWith(".log") && lf.GetName().StartsWith(logKey) && (lf.GetDate()).CompareTo(checkDate) < 0)
                {
                    Log.LogInfo("Zipping old log file {0}", lf.GetName());
                    string fullPath = DirectoryOperations.AddPaths(path, lf.GetName());
                    if (!DirectoryOperations.FileZip(fullPath))
                    {
                        Log.LogError("cannot zip log file {0}", fullPath);
                    }
                }
            }
        }
    }
}

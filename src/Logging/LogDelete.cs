using System;
using System.Collections.Generic;
using MelreLio.FileOperations;

namespace MelreLio.Logging
{
    /// <summary>
    /// Deletes files whose names start with logKey and an underscore, as the writer names them,
    /// and whose date is more than keepDays days old.
    /// </summary>
    class LogDelete
    {
        public static void DoDelete(int keepDays, string path, string logKey)
        {
            DateTime checkDate = DateTime.Now.AddDays(keepDays * -1);
            List<LocalFile> dirList = DirectoryOperations.DirectoryListDetail(path);

            foreach (LocalFile lf in dirList)
            {
                // There is no extension check, so zipped logs with the same prefix are deleted as
                // well.
                if (lf.GetName().StartsWith(logKey + "_") && (lf.GetDate()).CompareTo(checkDate) < 0)
                {
                    Log.LogInfo("Deleting old log file {0}", lf.GetName());
                    string fullPath = DirectoryOperations.AddPaths(path, lf.GetName());
                    if (!DirectoryOperations.FileDelete(fullPath))
                    {
                        Log.LogError("cannot delete log file {0}", fullPath);
                    }
                }
            }
        }
    }
}

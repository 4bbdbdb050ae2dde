/*
 * Provides the installer's fixed folder paths and file-system helpers. The temp folder, a BRAROZO
 * subfolder of the user's temp path, and the all-users Documents folder are resolved once, when
 * the class is first used. CreateDir, DeleteDir and DeleteFile check whether the target exists
 * first, so repeated calls do nothing extra.
 */
using System.IO;

namespace UIApplication.Models.Utils
{
    internal class FSUtils
    {
        private static string TempDir = Path.Combine(Path.GetTempPath(), "BRAROZO");
        private static string PublicDocumentDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

        public static string GetTempDir()
        {
            return TempDir;
        }

        public static string GetPublicDocumentDir()
        {
            return PublicDocumentDir;
        }

        public void CreateDir(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        public void DeleteDir(string directory)
        {
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
        }
        public void DeleteFile(string file)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Directory.GetFiles reads the whole tree when this is called, and the case-insensitive
        /// name filter runs each time the result is enumerated; for example, a search for setup.exe
        /// also returns SETUP.EXE.
        /// </summary>
        public IEnumerable<string> FindFiles(string directory, string fileName)
        {
            return Directory.GetFiles(directory, "*", SearchOption.AllDirectories)
                            .Where(f => string.Equals(Path.GetFileName(f), fileName, StringComparison.OrdinalIgnoreCase));
        }

        public void DeleteSubdirectories(string directoryPath)
        {
            foreach (var subDir in Directory.GetDirectories(directoryPath))
            {
                // A failure on one subdirectory, such as a locked file inside it, is ignored so
                // the rest are still deleted; a missing directoryPath still throws from
                // GetDirectories.
                try
                {
                    Directory.Delete(subDir, true);
                }
                catch (Exception)
                {
                }
            }
        }

        public void DeleteAllFilesExcept(string directoryPath, string fileToKeep)
        {
            // Only files directly inside directoryPath are examined, and the kept name is compared
            // case-insensitively.
            foreach (var filePath in Directory.GetFiles(directoryPath))
            {
                if (!Path.GetFileName(filePath).Equals(fileToKeep, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}

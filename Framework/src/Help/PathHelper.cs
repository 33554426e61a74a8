using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Help
{
    /// <summary>
    /// Builds, lists and compares password safe file paths.
    /// </summary>
    public static class PathHelper
    {
        private const string SAFES_SUBFOLDER = @"Obrotia\Secustar\Password Safes";

        private static readonly string s_Localappdata = Environment.GetFolderPath(Environment.SpecialFolder.
            ApplicationData);

        private static readonly string s_Appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public const string SAFE_FILE_POSTFIX = ".aps";

        /// <summary>
        ///     Ermittelt eine Uri, welche auf eine Datei zeigt.
        /// </summary>
        /// <param name="safeFolder">Ordner, in welchem der Safe liegt.</param>
        /// <param name="safeName">Name des Safes.</param>
        /// <returns>Eine Uri, welche auf eine Datei zeigt. Die Datei muß nicht existieren.</returns>
        /// <exception cref="Exception">
        ///     Wenn der Dateiname für den Safe nicht eindeutig zurück gegeben werden
        ///     kann.
        /// </exception>
        public static Uri GetPathToFile(string safeFolder, string safeName)
        {
            // Creates the folder as a side effect, even though the returned Uri names a file that
            // need not exist yet.
            string finalfolder = GetSafesFolder(safeFolder);
            string fileNameWithoutExtension = GetValidFileName(safeName);
            string suffix = "";
            // Candidates are name.aps, then name_1.aps up to name_9998.aps, and the first one with
            // no existing file wins. Example: "My Safe" gives My_Safe.aps, or My_Safe_1.aps if
            // that file exists.
            for (int i = 1; i <= 9999; i++)
            {
                string filename = Path.Combine(finalfolder, fileNameWithoutExtension + suffix + SAFE_FILE_POSTFIX);
                if (!File.Exists(filename))
                {
                    return new Uri(filename);
                }

                suffix = "_" + i;
            }

            throw new Exception("Cannot find valid file name for safe '" + safeName + "' Directory: '" + finalfolder +
                                "'.");
        }

        /// <summary>
        /// Replaces each space and each character invalid in a file or path name with "_", one for
        /// one, so the length stays the same. An empty name gives ".aps", which PathIsSafeFile
        /// rejects.
        /// </summary>
        private static string GetValidFileName(IEnumerable<char> safeName)
        {
            List<char> invalidChars = new List<char>(Path.GetInvalidFileNameChars());
            invalidChars.AddRange(Path.GetInvalidPathChars());

            StringBuilder sb = new StringBuilder();
            foreach (char c in safeName)
            {
                if (c == ' ' || invalidChars.Contains(c))
                {
                    sb.Append("_");
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        private static string GetSafesFolder(string path)
        {
            // Null selects the default folder. Any other path is used as given and created if
            // missing.
            string result = path ?? GetFolderDefaultPath();

            if (!Directory.Exists(result))
            {
                Directory.CreateDirectory(result);
            }

            return result;
        }

        /// <summary>
        /// Returns the path to the default password safe folder
        /// </summary>
        /// <returns></returns>
        public static string GetFolderDefaultPath()
        {
            return Path.Combine(s_Appdata, SAFES_SUBFOLDER);
        }

        /// <summary>
        /// Gets all file names inside the directory of the selected safe path.
        /// </summary>
        /// <param name="path">Path to check.</param>
        /// <returns></returns>
        public static IList<Uri> GetAllSafeFileNames(string path)
        {
            // The folder is created if absent, so a new folder yields an empty list. The suffix
            // test here is case-sensitive.
            return (from file in Directory.GetFiles(PathHelper.GetSafesFolder(path))
                    where file.EndsWith(SAFE_FILE_POSTFIX)
                    select new Uri(file)).ToList();
        }

        /// <summary>
        /// Checks if two files are equal
        /// </summary>
        /// <param name="source">File object to check</param>
        /// <param name="destination">File object to check</param>
        /// <returns>true if equal</returns>
        public static bool FilesDoEqual(FileInfo source, FileInfo destination)
        {
            // compare filesize first because its faster
            bool result = source.Length == destination.Length;
            // Different lengths settle the result without reading either file.
            if (!result)
            {
                return false;
            }

            // also check hash
            try
            {
                string sourceHash = PathHelper.GetMd5HashFromFile(source.FullName);
                string destinationHash = PathHelper.GetMd5HashFromFile(destination.FullName);
                return sourceHash.Equals(destinationHash);
            }
            catch (Exception)
            {
                // Any read error, such as a locked file, reports the files as different.
                return false;
            }
        }

        private static string GetMd5HashFromFile(string fileName)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] hash;
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                hash = md5.ComputeHash(file);
            }

            // Two lowercase hex digits per byte, so 16 bytes give 32 characters. Both sides use
            // the same format, so the string comparison is exact.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Checks if the file name can be a password safe file name
        /// </summary>
        /// <param name="destinationFile">File name to check</param>
        /// <returns>true if file name conatins a valid password safe name</returns>
        public static bool PathIsSafeFile(string destinationFile)
        {
            if (string.IsNullOrEmpty(destinationFile))
            {
                return false;
            }

            FileInfo info = new FileInfo(destinationFile);
            if (string.IsNullOrEmpty(info.Extension))
            {
                return false;
            }
            // Case-insensitive, so "A.APS" qualifies.
            if (!info.Extension.Equals(PathHelper.SAFE_FILE_POSTFIX, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // A bare ".aps" has nothing before the extension and is rejected, while "a.aps" is
            // accepted.
            return info.Name.Length > PathHelper.SAFE_FILE_POSTFIX.Length;
        }
    }
}

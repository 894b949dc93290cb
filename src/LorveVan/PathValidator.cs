/*
 * Checks that a file path lies under the application's local or install folder and returns it with
 * names taken from the file system. Each single-path method first resolves the path with
 * Path.GetFullPath. It then optionally requires the path's directory to be one of the two folders
 * or below them. Finally it looks the name up on disk, ignoring case under the invariant culture.
 * The existing-file methods return the enumerated file path, while the other methods only need the
 * parent folder to exist and append a filtered file name. Errors of any kind give false and an
 * empty canonical path instead of an exception.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Configuration;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;


namespace LorveVan
{
    public sealed class PathValidator : IPathValidator
    {
        /// <summary>
        /// Both roots are read once, when the type is initialized, and are shared by every
        /// instance.
        /// </summary>
        private static readonly string _LocalFolder = ApplicationData.LocalFolder;
        private static readonly string _InstallFolder = ApplicationData.InstallFolder;

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PathValidator));

        /// <summary>
        /// A rooted fileName would make Path.Combine discard directory, so it is rejected with
        /// false and an empty path; relative names are joined and passed to the single-path
        /// overload.
        /// </summary>
        public bool ValidateExistedFilePath(string directory, string fileName, out string canonicalFilePath, bool checkDirectory = true)
        {         
            if(!Path.IsPathRooted(fileName))
            {
                return ValidateExistedFilePath(Path.Combine(directory, fileName), out canonicalFilePath, checkDirectory);
            }

            canonicalFilePath = "";
            return false;
        }

        public bool ValidateExistedFilePath(string filePath, out string canonicalFilePath, bool checkDirectory = true)
        {
            canonicalFilePath = "";

            try
            {
                // GetFullPath collapses segments such as .., so C:\App\..\Other\a.txt is checked
                // as C:\Other\a.txt and is judged by that directory.
                var fullFilePath = Path.GetFullPath(filePath);

                var fileName = Path.GetFileName(fullFilePath);
                var fileDirectory = Path.GetDirectoryName(fullFilePath) ?? "";

                if (checkDirectory && (!IsValidDirectory(fileDirectory)))
                {
                    _Logger.Error($"ValidateExistedFilePath: {filePath} doesn't under {_LocalFolder} or {_InstallFolder}. Access denied.");
                    return false;
                }

                // The file must exist: the directory is listed and the first entry whose name
                // matches ignoring case wins, so the result carries the name as enumerated; a
                // missing directory throws and ends in the catch.
                foreach(var name in Directory.EnumerateFiles(fileDirectory))
                {
                    var currentName = Path.GetFileName(name) ?? "";
                    if (string.Compare(currentName, fileName, true, CultureInfo.InvariantCulture) == 0)
                    {
                        canonicalFilePath = name;
                        return true;
                    }
                }
            }
            catch(Exception e)
            {
                _Logger.Error($"ValidateExistedFilePath: Failed to validate existed file path: {filePath}", e);
                return false;
            }

            return false;
        }

        public bool ValidatePath(string directory, string fileName, out string canonicalFilePath, bool checkDirectory = true)
        {
            if (!Path.IsPathRooted(fileName))
            {
                return ValidatePath(Path.Combine(directory, fileName), out canonicalFilePath, checkDirectory);
            }

            canonicalFilePath = "";
            return false;
        }

        /// <summary>
        /// Unlike ValidateExistedFilePath, the file itself need not exist; only its directory is
        /// looked up.
        /// </summary>
        public bool ValidatePath(string filePath, out string canonicalFilePath, bool checkDirectory = true)
        {
            canonicalFilePath = "";

            try
            {
                var fullFilePath = Path.GetFullPath(filePath);

                var fileName = Path.GetFileName(fullFilePath);
                var fileDirectory = Path.GetDirectoryName(fullFilePath) ?? "";

                if (checkDirectory && (!IsValidDirectory(fileDirectory)))
                {
                    _Logger.Error($"ValidatePath: {filePath} doesn't under {_LocalFolder} or {_InstallFolder}. Access denied.");
                    return false;
                }

                // An empty parent means fileDirectory is itself a drive root such as C:\, for
                // which GetDirectoryName gives null.
                var rootPath = Path.GetDirectoryName(fileDirectory) ?? "";
                if (string.IsNullOrEmpty(rootPath))
                {
                    var drives = Directory.GetLogicalDrives();
                    foreach (var drive in drives)
                    {
                        if (string.Compare(drive, fileDirectory, true, CultureInfo.InvariantCulture)==0)
                        {
                            canonicalFilePath = Path.Combine(drive, RemoveInvalidPathCharacters(fileName));
                            break;
                        }
                    }
                }
                else
                {
                    var folderName = Path.GetFileName(fileDirectory);
                    // folderName serves as a search pattern in the parent, and each hit is
                    // compared in full, ignoring case, so only that exact folder is accepted; its
                    // last segment then takes the on-disk casing.
                    var subPaths = Directory.EnumerateDirectories(rootPath, folderName);
                    foreach (var subPath in subPaths)
                    {
                        if (string.Compare(fileDirectory, subPath, true, CultureInfo.InvariantCulture) == 0)
                        {
                            canonicalFilePath = Path.Combine(subPath, RemoveInvalidPathCharacters(fileName));
                            break;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                _Logger.Error($"ValidatePath: Failed to validate file path: {filePath}", e);
                return false;
            }

            // True only when a drive or folder match set the canonical path; a directory with no
            // match returns false.
            return !string.IsNullOrEmpty(canonicalFilePath);
        }

        private static string RemoveInvalidPathCharacters(string fileName)
        {
            var invalidChars = Array.ConvertAll(Path.GetInvalidPathChars(), c => (int)c);
            // Keeps only characters 32 to 126 that Path.GetInvalidPathChars does not list; for
            // example "a\tb.txt" becomes "ab.txt" because tab is 9, and any non-ASCII character is
            // dropped too.
            var validChars = Enumerable.Range(32, 127 - 32).Except(invalidChars).ToDictionary(x => x, x => x);

            var stringBuilder = new StringBuilder();
            foreach(var c in fileName)
            {
                if(validChars.TryGetValue(c, out var i))
                {
                    stringBuilder.Append((char)i);
                }
            }

            return stringBuilder.ToString();
        }

        private static bool IsValidDirectory(string directory)
        {
            if (IsUnderFolder(directory, _LocalFolder) || IsUnderFolder(directory, _InstallFolder))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private static bool IsUnderFolder(string directory, string folder)
        {
            var root = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Trailing separators are trimmed and one separator is appended before the prefix
            // test, so with root C:\App the directory C:\AppData is rejected while C:\App\Data is
            // accepted.
            return directory == root || directory.StartsWith(root + Path.DirectorySeparatorChar);
        }
    }
}

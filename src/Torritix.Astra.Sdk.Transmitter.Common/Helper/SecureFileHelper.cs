/*
 * Creates files and directories under a given path while refusing to work through reparse points
 * such as symbolic links and junctions. WriteAllTextSecure goes through CreateSecureFile, which
 * checks the parent directory and removes a linked target file before opening it.
 * CreateSecureDirectory applies the same check to a single child directory.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Torritix.Astra.Sdk.Transmitter.Common.Helper
{
    [ExcludeFromCodeCoverage]
    public class SecureFileHelper
    {
        public static void WriteAllTextSecure(string path, string contents)
        {
            using (FileStream fs = CreateSecureFile(path))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                sw.Write(contents);
            }
        }

        public static DirectoryInfo CreateSecureDirectory(string path, string directoryName)
        {
            // Path.GetFileName keeps only the last segment, so "a\\b\\logs" becomes "logs" and the
            // result is always a direct child of path.
            string secondaryPathDirectory = Path.Combine(path, Path.GetFileName(directoryName));
            if(!Directory.Exists(secondaryPathDirectory))
            {
                DirectoryInfo targetDirectory = new DirectoryInfo(secondaryPathDirectory);
                if (targetDirectory.Exists && !IsDirectoryValid(targetDirectory))
                {
                    throw new InvalidOperationException("The directory cannot be created because its parent directory is a symbolic link or junction point.");
                }

                return Directory.CreateDirectory(secondaryPathDirectory);
            }
            else
            {
                DirectoryInfo targetDirectory = new DirectoryInfo(secondaryPathDirectory);
                // An existing reparse point with this name is deleted and replaced by a real
                // directory; an ordinary existing directory is returned unchanged.
                if (!IsDirectoryValid(targetDirectory))
                {
                    targetDirectory.Delete();
                    return Directory.CreateDirectory(secondaryPathDirectory);
                }
                else
                    return targetDirectory;
            }
        }

        private static bool IsDirectoryValid(DirectoryInfo targetDirectory)
        {
            // True when the ReparsePoint attribute is absent; a symbolic link or junction sets it.
            return !((targetDirectory.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint);
        }


        [ExcludeFromCodeCoverage]
        private static FileStream CreateSecureFile(string path)
        {
            // Only null or empty paths are rejected here; a missing parent directory fails with
            // DirectoryNotFoundException.
            if (string.IsNullOrEmpty(path)) { throw new ArgumentNullException("path"); }

            string directoryPath = Path.GetDirectoryName(path);
            if (!Directory.Exists(directoryPath))
            {
                throw new DirectoryNotFoundException("The parent directory does not exist.");
            }

            DirectoryInfo targetDirectory = new DirectoryInfo(directoryPath);
            if (!IsDirectoryValid(targetDirectory))
            {
                throw new InvalidOperationException("The file cannot be created because its parent directory is a symbolic link or junction point.");
            }

            // Don't follow symlinks on the file.
            if (File.Exists(path) && !IsFileValid(new FileInfo(path)))
            {
                // The linked file is removed first so that File.Open creates a regular file rather
                // than writing through the link; FileMode.Create truncates an ordinary existing
                // file.
                File.Delete(path);
            }

            return File.Open(path, FileMode.Create);
        }

        private static bool IsFileValid(FileInfo targetFile)
        {
            return !((targetFile.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint);
        }

    }
}

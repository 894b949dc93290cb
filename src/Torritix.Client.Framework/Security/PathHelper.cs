using System;
using System.IO;

namespace Torritix.Client.Framework.Security
{
    /// <summary>How <see cref="PathHelper.ValidateDirectoryPath"/> treats symbolic links.</summary>
    public enum PathCheckOption
    {
        /// <summary>A link along the path is an error.</summary>
        DoNotFollowSymbolicLink,

        /// <summary>Links are followed: what they lead to is checked.</summary>
        FollowSymbolicLink
    }

    /// <summary>Outcome of <see cref="PathHelper.ValidateDirectoryPath"/>.</summary>
    public enum PathCheckErrorCodes
    {
        NoError,

        /// <summary>Empty, or holding characters no path may hold.</summary>
        InvalidPath,

        /// <summary>Not a full path.</summary>
        RelativePath,

        /// <summary>A file, not a directory, is there.</summary>
        PathIsFile,

        /// <summary>A symbolic link is along the path, and links are not followed.</summary>
        SymbolicLinkFound
    }

    /// <summary>Outcome of <see cref="PathHelper.CheckPathRedirection"/>.</summary>
    public enum PathRedirectionReturn
    {
        NoRedirectionFound,

        /// <summary>A symbolic link or junction is along the path.</summary>
        RedirectionFound,

        /// <summary>A part of the path could not be read, so a redirection cannot be ruled out.</summary>
        SuspectedRedirectionTroubleAccessingFiles
    }

    /// <summary>
    /// Checks of paths the framework writes to.
    /// </summary>
    public static class PathHelper
    {
        /// <summary>Whether the path can be a directory to write into.</summary>
        public static PathCheckErrorCodes ValidateDirectoryPath(string path, PathCheckOption option)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return PathCheckErrorCodes.InvalidPath;
            }

            if (!Path.IsPathRooted(path))
            {
                return PathCheckErrorCodes.RelativePath;
            }

            if (option == PathCheckOption.DoNotFollowSymbolicLink && CheckPathRedirection(path) != PathRedirectionReturn.NoRedirectionFound)
            {
                return PathCheckErrorCodes.SymbolicLinkFound;
            }

            // File.Exists follows links, so a link to a file counts as a file.
            return File.Exists(path) ? PathCheckErrorCodes.PathIsFile : PathCheckErrorCodes.NoError;
        }

        /// <summary>
        /// Looks at the path and each of its parent directories that exist: any of them being a
        /// symbolic link or junction (a reparse point) redirects what is written there.
        /// </summary>
        public static PathRedirectionReturn CheckPathRedirection(string path)
        {
            try
            {
                for (string part = Path.GetFullPath(path); !string.IsNullOrEmpty(part); part = Path.GetDirectoryName(part))
                {
                    FileAttributes attributes;
                    try
                    {
                        // A link is seen even when what it leads to is missing.
                        attributes = File.GetAttributes(part);
                    }
                    catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
                    {
                        continue;
                    }

                    if ((attributes & FileAttributes.ReparsePoint) != 0)
                    {
                        return PathRedirectionReturn.RedirectionFound;
                    }
                }

                return PathRedirectionReturn.NoRedirectionFound;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return PathRedirectionReturn.SuspectedRedirectionTroubleAccessingFiles;
            }
        }
    }
}

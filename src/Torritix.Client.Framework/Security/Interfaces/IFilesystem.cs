using System.IO;

namespace Torritix.Client.Framework.Security.Interfaces
{
    /// <summary>
    /// The file system calls of the framework's storage classes, so that a test can hand in
    /// another.
    /// </summary>
    public interface IFilesystem
    {
        bool DirectoryExists(string path);

        void DirectoryCreate(string path);

        bool FileExists(string path);

        void FileDelete(string path);

        FileStream FileStreamCreate(string path, FileMode mode, FileAccess access, FileShare share);
    }
}

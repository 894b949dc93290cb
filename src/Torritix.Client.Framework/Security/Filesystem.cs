using System.IO;
using Torritix.Client.Framework.Security.Interfaces;

namespace Torritix.Client.Framework.Security
{
    /// <summary>The machine's file system.</summary>
    public sealed class Filesystem : IFilesystem
    {
        public static IFilesystem Instance { get; } = new Filesystem();

        private Filesystem()
        {
        }

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public void DirectoryCreate(string path) => Directory.CreateDirectory(path);

        public bool FileExists(string path) => File.Exists(path);

        public void FileDelete(string path) => File.Delete(path);

        public FileStream FileStreamCreate(string path, FileMode mode, FileAccess access, FileShare share) => new FileStream(path, mode, access, share);
    }
}

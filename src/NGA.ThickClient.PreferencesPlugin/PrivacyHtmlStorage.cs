using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Security;
using Torritix.Client.Framework.Security.Interfaces;
using Microsoft;
using NGA.Resources;
using System;
using System.IO;
using System.Text;
using Torritix.Client.Framework.Common.Exceptions;

namespace NGA.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// This class represents the storage of the privacy HTML used by the privacy plug-in.
    /// </summary>
    public class PrivacyHtmlStorage : IPrivacyHtmlStorage
    {
        /// <summary>
        /// Name of the file to write
        /// </summary>
        private const string FileName = "Privacy.html";

        /// <summary>
        /// Used to ensure we do not try to perform cleanup more than once
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// An instance to a filesystem API (useful for unit testing as it allows us to swap out filesystem instances)
        /// </summary>
        private readonly IFilesystem _filesystem;

        /// <summary>
        /// An instance to file lock that is holding our locked file so that no other process can adversarially try to delete our file.
        /// </summary>
        private IFileLock? _fileLock;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrivacyHtmlStorage"/> class
        /// </summary>
        /// <param name="filesystem">filesystem</param>
        public PrivacyHtmlStorage(IFilesystem? filesystem = null)
        {
            // Without an injected filesystem the shared Filesystem.Instance is used; tests can
            // pass their own.
            _filesystem = filesystem ?? Filesystem.Instance;
        }

        /// <summary>
        /// Gets the path to the file created by this instance or <see
        /// cref="string.Empty"/> if the file has not been created yet.
        /// </summary>
        public string? FilePath { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the file is locked or not.
        /// </summary>
        public bool Locked => (_fileLock != null) && _fileLock.Locked;

        /// <summary>
        /// This method serves the single purpose of generating the privacy HTML and recording it to disk. It does not
        /// care about the generation and it is written as a generic storage facility for supporting HTML. This therefore
        /// allows us to later expand the functionality in-place rather than creating yet another privacy HTML.
        /// </summary>
        /// <param name="desiredPath">desiredPath to write.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="desiredPath"/> is invalid</exception>
        /// <exception cref="System.ArgumentException">Thrown when <paramref name="desiredPath"/> is invalid</exception>
        /// <exception cref="System.IO.IOException">If <seealso cref="string.Empty"/></exception>
        /// <exception cref="Torritix.Client.Framework.Common.Exceptions.RedirectionDetectionException">Thrown if a redirection is detected.</exception>
        /// <remarks>
        /// The method (in a thread safe manner) will check if the file has already been locked or not. If it has, simply it will return the <see cref="FilePath"/>.
        /// This means that the HTML will not be updated after locking!. You are expected on an application lifecycle basis to call this once.
        /// </remarks>
        public string Write(string desiredPath)
        {
            // Once the file is locked the existing path is returned and desiredPath is ignored, so
            // the HTML is never rewritten while locked.
            if (Locked && !string.IsNullOrWhiteSpace(FilePath))
            {
                return FilePath;
            }

            // Null throws ArgumentNullException; empty or whitespace throws ArgumentException.
            Requires.NotNullOrWhiteSpace(desiredPath, nameof(desiredPath));

            // Symbolic links are followed while validating, so the directory a link points to is
            // checked.
            var errorCode = PathHelper.ValidateDirectoryPath(desiredPath, PathCheckOption.FollowSymbolicLink);

            if (errorCode != PathCheckErrorCodes.NoError)
            {
                throw new ArgumentException($"{nameof(desiredPath)} is not a valid path. Received the following " +
                                        $"error code while validating: {errorCode}", nameof(desiredPath));
            }

            if (!_filesystem.DirectoryExists(desiredPath))
            {
                _filesystem.DirectoryCreate(desiredPath);
            }

            // FilePath is set before the redirection check, so it holds the path even when that
            // check throws. With no lock taken, Cleanup then returns without deleting.
            FilePath = Path.Combine(desiredPath, FileName);

            var output = PathHelper.CheckPathRedirection(FilePath);

            // Only these two results allow writing. Every other result throws before any file is
            // touched.
            switch (output)
            {
                case PathRedirectionReturn.NoRedirectionFound:
                case PathRedirectionReturn.SuspectedRedirectionTroubleAccessingFiles:
                    try
                    {
                        // An existing file is removed so the new one is created fresh with the
                        // current resource text.
                        if (File.Exists(FilePath))
                        {
                            File.Delete(FilePath);
                        }

                        // FileShare.Read lets other readers open the file while it is being
                        // written.
                        using (var fileStream = _filesystem.FileStreamCreate(FilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                        {
                            var contents = Encoding.UTF8.GetBytes(Resources.Resources.PrivacyHTML);

                            fileStream.Write(contents, 0, contents.Length);
                        }

                        // The lock is taken only after the stream is closed. Locked becomes true
                        // only when this line succeeds.
                        _fileLock = new FileLock(FilePath);
                    }
                    catch (Exception ex)
                    {
                        // Any failure while deleting, writing or locking is reported as one
                        // IOException, with the original as inner exception.
                        throw new IOException("Failed to lock file: '" + FilePath + "'", ex);
                    }
                    break;

                default:
                    throw new RedirectionDetectionException($"Redirection detected along the path {FilePath}. " +
                                                        $"Received the following return code: {output}. Redirection is a potential security" +
                                                        " risk. You will not be able to write anything until the redirection is mitigated and you restart your process.");
            }

            return FilePath;
        }

        /// <summary>
        /// Attempts to perform cleanup by removing the privacy HTML. Although not evidently clear, only the
        /// <see cref="FilePath"/> must be populated to successfully remove the HTML. The <see cref="Locked"/>
        /// can stay false and the file is deleted all the same.
        /// </summary>
        /// <exception cref="System.IO.IOException">Thrown if the file is locked (<see cref="Locked" />) and the file cannot be unlocked.</exception>
        /// <remarks>
        /// Will only unlock the file if it were locked. If the file was not locked when this was called, only the file is removed. This
        /// method will still delete the file even if the DCF does not believe it owns it. The purpose of PrivacyHtmlStorage is to
        /// do exactly that - own it.
        /// </remarks>
        public void Cleanup()
        {
            try
            {
                // Nothing was locked or no path was recorded, so there is nothing to remove.
                if ((_fileLock == null) || string.IsNullOrWhiteSpace(FilePath))
                {
                    return;
                }

                _fileLock.Unlock();

                if (_filesystem.FileExists(FilePath))
                {
                    _filesystem.FileDelete(FilePath);
                }
            }
            catch (Exception ex)
            {
                // Failures from either unlocking or deleting are reported as one IOException.
                throw new IOException("Failed to unlock file: '" + FilePath + "'", ex);
            }
        }

        /// <summary>
        /// Perform cleanup.
        /// </summary>
        /// <param name="disposing">Identify whether cleanup should be triggered or skipped</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposedValue)
            {
                return;
            }

            // Dispose(true) also runs Cleanup, so the file is removed before the lock object is
            // disposed.
            if (disposing)
            {
                // Trigger more instructed cleanup
                Cleanup();

                // Discard managed state
                _fileLock?.Dispose();
                // Cleared so Locked reports false after disposal.
                _fileLock = null;
            }

            _disposedValue = true;
        }

        /// <summary>
        /// Disposes any disposable resources used in this instance. It does NOT call cleanup. You are expected to call
        /// the cleanup function to perform the removal of the privacy HTML content.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

/*
 * Reads the DPeM installation details from an HKLM registry key, and can copy the installed SDK
 * folder to another location. The constructor fills all four properties together only when the key
 * exists, the install path is non-blank and present on disk, and the version matches the pattern.
 * Otherwise IsInstalled stays false and the other properties stay null. CopySDKAsync moves any
 * existing target aside as a backup, copies recursively, and restores the backup if the copy
 * fails.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Microsoft.Win32;

namespace Torritix.Optimizer.Plugin.LorveVan
{
    /// <summary>
    /// Contains DPeM installation informations.
    /// </summary>
    public sealed class DPeMInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DPeMInfo"/> class.
        /// </summary>
        public DPeMInfo()
        {
            // OpenSubKey returns null when the key is absent, which is treated as not installed.
            using (var key = Registry.LocalMachine.OpenSubKey(_RegistryPath))
            {
                if (key == null)
                {
                    _Logger.Info("DPeM is not installed.");
                    return;
                }

                var installPath = (string)key.GetValue("InstallPath");
                if (string.IsNullOrWhiteSpace(installPath))
                {
                    _Logger.Info("DPeM install path is not found.");
                    return;
                }

                if (!Directory.Exists(installPath))
                {
                    _Logger.Info("DPeM install path [" + installPath + "] doesn't exist.");
                    return;
                }

                var versionValue = (string)key.GetValue("Version");
                if (string.IsNullOrWhiteSpace(versionValue))
                {
                    _Logger.Info("DPeM version is not found.");
                    return;
                }

                var match = Regex.Match(versionValue, _VersionPattern);
                if (!match.Success)
                {
                    _Logger.Info("DPeM version [" + versionValue + "] is invalid.");
                    return;
                }

                versionValue = match.Groups[1].Value;

                // These are assigned only after every check has passed, so a partly filled
                // instance cannot occur.
                IsInstalled = true;
                InstallPath = installPath;
                SDKPath = Path.Combine(installPath, _SDKFolderName);
                Version = new Version(versionValue);
            }
        }

        /// <summary>
        /// Gets a value indicating whether DPeM is installed.
        /// </summary>
        public bool IsInstalled { get; }

        /// <summary>
        /// Gets DPeM installation path.
        /// </summary>
        public string InstallPath { get; }

        /// <summary>
        /// Gets DPeM SDK path.
        /// </summary>
        public string SDKPath { get; }

        /// <summary>
        /// Gets DPeM version.
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// Copies DPeM SDK recursively to another place.
        /// </summary>
        /// <param name="targetPath">The target path.</param>
        /// <returns>A value indicating whether to copy successfully.</returns>
        public Task<bool> CopySDKAsync(string targetPath)
        {
            // The work runs on the thread pool. Every failure path logs and returns false instead
            // of throwing.
            return Task.Run(() =>
            {
                // Check whether DPeM SDK exists.
                if (!Directory.Exists(SDKPath))
                {
                    _Logger.Error("DPeM SDK [" + SDKPath + "] is not found.");
                    return false;
                }

                string tempPath = null;
                try
                {
                    targetPath = Path.GetFullPath(targetPath);

                    // Backup existing files.
                    if (Directory.Exists(targetPath))
                    {
                        var targetInfo = new DirectoryInfo(targetPath);
                        // The backup is a sibling named "<name>.<new GUID>". For example,
                        // C:\Tools\SDK moves to C:\Tools\SDK.<guid>. A root directory has a null
                        // Parent, which throws and is caught below.
                        tempPath = Path.Combine(targetInfo.Parent.FullName, string.Format("{0}.{1}", targetInfo.Name, Guid.NewGuid()));

                        // Moving the old tree away means the copy lands in a fresh directory, with
                        // no stale files left over.
                        Directory.Move(targetPath, tempPath);
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to validate target path [" + targetPath + "].", ex);
                    return false;
                }

                // Copy new files.
                try
                {
                    CopyAll(new DirectoryInfo(SDKPath), new DirectoryInfo(targetPath));

                    if (tempPath != null)
                    {
                        // The copy has already finished, so a failure to delete the backup is
                        // only logged and the new files are kept.
                        try
                        {
                            // A backup exists only if a target existed before the call.
                            Directory.Delete(tempPath, true);
                        }
                        catch (Exception ex)
                        {
                            _Logger.Error("Failed to delete DPeM SDK backup [" + tempPath + "].", ex);
                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to copy DPeM SDK to [" + targetPath + "].", ex);
                }

                // Cleanup new path if copy failed.
                if (Directory.Exists(targetPath))
                {
                    // The partial copy must be removed first, because Directory.Move below fails
                    // while the target path still exists.
                    try
                    {
                        Directory.Delete(targetPath, true);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("Failed to delete DPeM SDK [" + targetPath + "].", ex);
                    }
                }

                // Rollback backup.
                if (tempPath != null)
                {
                    try
                    {
                        // If cleanup failed and the target remains, this move throws and is only
                        // logged, leaving the backup in place.
                        Directory.Move(tempPath, targetPath);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("Failed to rollback DPeM SDK from [" + tempPath + "].", ex);
                    }
                }

                return false;
            });
        }

        /// <summary>
        /// This is a depth-first recursive copy that overwrites existing files. Empty
        /// subdirectories are recreated too.
        /// </summary>
        private void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            Directory.CreateDirectory(target.FullName);

            foreach (var file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
            }

            foreach (var sourceSubDir in source.GetDirectories())
            {
                // CreateSubdirectory already makes the folder; the CreateDirectory call at the top
                // of the recursion is then a no-op.
                CopyAll(sourceSubDir, target.CreateSubdirectory(sourceSubDir.Name));
            }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DPeMInfo));

        private static readonly string _RegistryPath = @"SOFTWARE\TORRITIX\Torritix Peripheral Manager";
        private static readonly string _SDKFolderName = "SDK";
        private static readonly string _VersionPattern = @"^(\d+\.\d+\.\d+)(-.*)?";
    }
}

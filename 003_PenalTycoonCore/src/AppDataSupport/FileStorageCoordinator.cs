/*
 * Opens files under a per-user application-data folder, one subfolder per namespace; the shared
 * instance creates the root folder, and each OpenFile call creates its subfolder before opening
 * the file.
 */
using System;
using System.IO;

namespace PenalTycoon.Core.AppDataSupport
{
    public class FileStorageCoordinator
    {
        public static readonly string AppDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "PenalTycoon", "PenalTycoon");

        /// <summary>
        /// Must stay below AppDataPath, because static initializers run in textual order and the
        /// constructor reads AppDataPath.
        /// </summary>
        public static readonly FileStorageCoordinator Instance = new();

        private FileStorageCoordinator()
        {
            if (!Directory.Exists(AppDataPath))
            {
                Directory.CreateDirectory(AppDataPath);
            }
        }

        public FileStream OpenFile(string namespace_, string fileName, FileMode mode, FileAccess access = FileAccess.ReadWrite)
        {
            string directoryPath = Path.Combine(AppDataPath, namespace_);

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            string filePath = Path.Combine(directoryPath, fileName);

            // With FileShare.None, any other open of this file fails while the caller still holds
            // the returned stream undisposed.
            return new FileStream(filePath, mode, access, FileShare.None);
        }
    }
}

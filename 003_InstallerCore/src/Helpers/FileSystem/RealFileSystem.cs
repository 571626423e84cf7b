/*
 * Implements IFileSystem by passing each call straight to System.IO, so deletes and copies act on
 * the real disk and throw the usual IO exceptions.
 */
using System.IO;

namespace Installer.Core.Helpers.FileSystem
{
    public class RealFileSystem : IFileSystem
    {
        public void DeleteFile(string filePath)
        {
            File.Delete(filePath);
        }

        public void DeleteDirectory(string dirPath, bool recursive = true)
        {
            // With the default recursive = true, a folder and everything in it is removed; with
            // false, a non-empty folder makes Directory.Delete throw.
            Directory.Delete(dirPath, recursive);
        }

        public void CopyFile(string sourceFilePath, string destinationFilePath, bool overwrite = true)
        {
            File.Copy(sourceFilePath, destinationFilePath, overwrite);
        }
    }
}

/*
 * File operations: delete a file, copy a file (overwriting by default) and delete a directory
 * (recursively by default).
 */
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;

namespace Installer.Core.Helpers.FileSystem
{
    public interface IFileSystem
    {
        void DeleteFile(string path);
        void CopyFile(string source, string destination, bool overwrite = true);
        void DeleteDirectory(string dirPath, bool recursive = true);
    }
}

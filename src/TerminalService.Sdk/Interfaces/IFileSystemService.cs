/*
 * Contract for file and directory operations: reading and writing bytes or text, checking,
 * creating and deleting files and folders, searching them by pattern and clearing the read-only
 * flag.
 */
using System.IO;

namespace TerminalService.Sdk.Interfaces
{
    public interface IFileSystemService
    {
        byte[] ReadByteArray(string filePath, int byteCount);

        void SaveFile(string filename, string content);

        void GetFileStream(string path, out Stream stream);

        string ReadFile(string filePath);

        /// <summary>
        /// WriteFile and DisableReadOnlyFlag report their outcome as a bool, while the other write
        /// operations return nothing.
        /// </summary>
        bool WriteFile(string filePath, byte[] data);

        bool DirectoryExists(string path);

        bool FileExists(string path);

        void CreateDirectory(string path);

        void CreateFile(string path);

        void DeleteFile(string path);

        void DeleteDirectory(string path);

        string[] GetFiles(string path, string searchPattern);

        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);

        string[] GetDirectories(string path, string searchPattern);

        string[] GetDirectories(string path, string searchPattern, SearchOption searchOption);

        bool DisableReadOnlyFlag(string path);
    }
}

/*
 * Thin wrappers over System.IO file and directory operations that sit behind IFileSystemService.
 * Most reads and writes let exceptions reach the caller, sometimes after logging them. WriteFile
 * instead logs a failure and returns false. The create and delete helpers first check whether the
 * target exists and do nothing when it is already in the requested state.
 */
using System;
using System.IO;
using System.Text;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace TerminalService.Sdk.Services
{
    public class FileSystemService : IFileSystemService
    {
        private readonly ILogger _logger;

        public FileSystemService(ILogger logger)
        {
            _logger = logger;
        }

        public byte[] ReadByteArray(string filePath, int byteCount)
        {
            // FileShare.ReadWrite lets the read succeed while another process has the file open
            // for writing. ReadBytes returns fewer than byteCount bytes when the file is shorter,
            // so callers must check the length.
            using (var fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new BinaryReader(fs, Encoding.UTF8, false))
            {
                return reader.ReadBytes(byteCount);
            }
        }

        public void SaveFile(string filename, string content)
        {
            try
            {
                // FileMode.Create truncates an existing file. A failure is logged at Information
                // level and rethrown.
                using (var fs = new FileStream(filename, FileMode.Create))
                using (var streamWriter = new StreamWriter(fs, Encoding.UTF8))
                {
                    streamWriter.Write(content);
                }
            }
            catch (Exception e)
            {
                _logger?.Information(e, "[DeviceService]: {Message}", e.Message);
                throw;
            }
        }

        public void GetFileStream(string path, out Stream stream)
        {
            try
            {
                // Copies the whole file into memory and rewinds it, and the file handle is closed
                // before returning. The caller receives a stream at position 0 and is responsible
                // for disposing it.
                stream = new MemoryStream();

                using (var fileStream = File.OpenRead(path))
                {
                    fileStream.CopyTo(stream);
                    stream.Position = 0;
                }
            }
            catch (Exception e)
            {
                _logger?.Information(e, "[DeviceService]: {Message}", e.Message);
                throw;
            }
        }

        public string ReadFile(string filePath)
        {
            // This File.Open overload opens the file for read and write with no sharing, so it
            // fails while another process holds the file open.
            using (FileStream fs = File.Open(filePath, FileMode.Open))
            using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public bool WriteFile(string filePath, byte[] data)
        {
            try
            {
                // Overwrites any existing file. BinaryWriter writes a byte array without a length
                // prefix, so the file holds exactly data.Length bytes. Any exception, including a
                // missing directory, is logged and reported as false.
                using (FileStream fs = File.Open(filePath, FileMode.Create))
                using (BinaryWriter writer = new BinaryWriter(fs, Encoding.UTF8, false))
                {
                    writer.Write(data);

                    return true;
                }
            }
            catch (Exception e)
            {
                _logger?.Error(e, e.Message);
                return false;
            }
        }

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public bool FileExists(string path) => File.Exists(path);

        public void CreateDirectory(string path)
        {
            if (DirectoryExists(path))
            {
                return;
            }
            
            // Directory.CreateDirectory also creates any missing parent folders.
            Directory.CreateDirectory(path);
        }

        public void CreateFile(string path)
        {
            if(FileExists(path))
            {
                return;
            }
            
            // Disposing the stream that File.Create returns closes the handle, so the new empty
            // file is not left open.
            File.Create(path).Dispose();
        }

        public void DeleteFile(string path)
        {
            if (!FileExists(path))
            {
                return;
            }
            
            File.Delete(path);
            
        }

        public void DeleteDirectory(string path)
        {
             if (!DirectoryExists(path))
            {
                return;
            }
            
            // Deletion is not recursive, so this throws if the directory still has contents.
            Directory.Delete(path);
        }

        public string[] GetFiles(string path, string searchPattern)
        {
            return Directory.GetFiles(path, searchPattern);
        }

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(path, searchPattern, searchOption);
        }

        public string[] GetDirectories(string path, string searchPattern)
        {
            return Directory.GetDirectories(path, searchPattern);
        }

        public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetDirectories(path, searchPattern, searchOption);
        }

        public bool DisableReadOnlyFlag(string path) 
        {
        return false;    
        }
    }
}

/*
 * Immutable description of one transfer: the target file name, the directory, whether to unzip,
 * and a timeout.
 */
using System;
using System.IO;

namespace ToolControlSystem.FileTransfer
{
    public class FileTransferInfo
    {
        public string FileName { get; }
        public string FileDirectoryPath { get; }
        public int TimeoutMillisecs { get; }
        public bool ExtractFromZip { get; }

        public FileTransferInfo(string fileName, string directoryPath, bool extractFromZip = false, int timeoutMillisecs = 300300)
        {
            // Rejects any name that carries a directory part. For example, "sub\a.txt" reduces to
            // "a.txt" and throws, so FileName never adds folders when combined with
            // FileDirectoryPath.
            if (fileName != Path.GetFileName(fileName))
            {
                throw new ArgumentException("Improperly formed filename");
            }
            FileName = fileName;
            FileDirectoryPath = directoryPath;
            ExtractFromZip = extractFromZip;
            TimeoutMillisecs = timeoutMillisecs;
        }
    }
}

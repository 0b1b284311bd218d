/*
 * Writes an incoming stream to disk as a FileTransferInfo describes, either as a single file or by
 * extracting it as a zip archive into the target directory. Push runs an optional pre-hook, then
 * the save, then an optional post-hook. A validation hook can inspect the zip entry names before
 * anything is extracted. Each extracted entry path is resolved and must stay inside the target
 * directory.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace ToolControlSystem.FileTransfer
{
    public class FileReceiver
    {
        public FileTransferInfo Info { get; }
        public IEnumerable<string> ExtractedFileList { get; private set; }
        
        private readonly Action<FileTransferInfo> mPreHook;
        private readonly Action<FileTransferInfo, Stream> mPostHook;
        private readonly Action<IEnumerable<string>> mZipValidate;
        

        public FileReceiver(FileTransferInfo info, Action<FileTransferInfo> prehook = null, Action<FileTransferInfo, Stream> posthook = null, Action<IEnumerable<string>> zipValidateHook = null)
        {
            Info = info;

            mPostHook = posthook;
            mPreHook = prehook;
            mZipValidate = zipValidateHook;
        }

        public void Push(Stream data)
        {
            mPreHook?.Invoke(Info);

            try
            {
                if (Info.ExtractFromZip) { SaveStreamAsZipAndExtract(data); }
                else { SaveStreamSimple(data); }
            }
            finally
            {
                // This sits in finally, so the post-hook runs with the same stream even when
                // saving throws.
                mPostHook?.Invoke(Info, data);
            }
        }

        private void SaveStreamSimple(Stream data)
        {
            CheckTargetDirectory(Info.FileDirectoryPath);
            SaveStreamAsync(data, Path.Combine(Info.FileDirectoryPath, Info.FileName));
        }


        private void SaveStreamAsZipAndExtract(Stream data)
        {
            CheckTargetDirectory(Info.FileDirectoryPath);
            using (var archive = new System.IO.Compression.ZipArchive(data, System.IO.Compression.ZipArchiveMode.Read))
            {
                // The hook receives every entry name before extraction starts, so a hook that
                // throws stops extraction before any entry is written.
                mZipValidate?.Invoke(System.Linq.Enumerable.Select(archive.Entries, (ze) => ze.FullName));

                foreach (System.IO.Compression.ZipArchiveEntry entry in archive.Entries)
                {
                    var saveToPath = GetEntryPath(Info.FileDirectoryPath, entry.FullName);
                    // Entries with an empty Name are directory entries: the folder itself is
                    // created and nothing is extracted. For file entries, the parent folder is
                    // created.
                    CheckTargetDirectory(String.IsNullOrEmpty(entry.Name) ? saveToPath : Path.GetDirectoryName(saveToPath));
                    if (!String.IsNullOrEmpty(entry.Name))
                    {
                        // Overwrites any existing file at the same path.
                        System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, saveToPath, true);
                    }
                }
            }
        }

        private static string GetEntryPath(string directoryPath, string entryName)
        {
            var basePath = Path.GetFullPath(directoryPath);
            // The trailing separator stops a sibling such as "target2" from passing the prefix
            // check for base "target".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            // GetFullPath collapses ".." segments, so an entry like "../x.txt" resolves outside
            // the base and is rejected with an IOException.
            if (!fullPath.StartsWith(basePath, StringComparison.Ordinal))
            {
                throw new IOException("Archive entry is outside the target directory: " + entryName);
            }

            return fullPath;
        }

        private void CheckTargetDirectory(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        private void SaveStreamAsync(Stream data, string filePath)
        {
            // The copy runs on a task, but Wait blocks the caller until it finishes. Wait rethrows
            // any failure wrapped in an AggregateException.
            var T = new System.Threading.Tasks.Task<bool>(() => SaveStream(data, filePath));
            T.Start();
            T.Wait();
        }

        private static bool SaveStream(Stream data, string filePath)
        {
            // FileMode.Create truncates an existing file.
            using (var outgoingStream = new FileStream(filePath, FileMode.Create))
            {
                data.CopyTo(outgoingStream);
            }

            return true;
        }
    }
}

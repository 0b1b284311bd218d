using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Packs files and streams into zip archives, for file transfers and diagnostic downloads.
    /// Files are read with FileShare.ReadWrite so that a log being written can be packed.
    /// </summary>
    public static class StreamSaving
    {
        /// <summary>
        /// A zip, in memory and positioned at its start, holding each file under its file name.
        /// </summary>
        public static Stream ZipFilesIntoStream(IEnumerable<string> fullPaths)
        {
            return ZipFilesIntoStream(fullPaths.Select(p => (p, Path.GetFileName(p))).ToList());
        }

        /// <summary>
        /// A zip, in memory and positioned at its start, holding each file under the name given
        /// with it.
        /// </summary>
        public static Stream ZipFilesIntoStream(List<(string FullPath, string PathNameInZip)> files)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    AddFile(zip, file.FullPath, file.PathNameInZip);
                }
            }
            stream.Position = 0;
            return stream;
        }

        public static void AddFilesToZipFile(ZipArchive zip, List<FileInfo> files)
        {
            foreach (var file in files)
            {
                AddFile(zip, file.FullName, file.Name);
            }
        }

        /// <summary>
        /// Copies every entry of the zip in <paramref name="zippedStream"/> into
        /// <paramref name="zip"/>.
        /// </summary>
        public static void AddZippedStreamToZipFile(ZipArchive zip, Stream zippedStream)
        {
            using (var source = new ZipArchive(zippedStream, ZipArchiveMode.Read))
            {
                foreach (var entry in source.Entries)
                {
                    using (var input = entry.Open())
                    {
                        AddStream(zip, entry.FullName, input);
                    }
                }
            }
        }

        /// <summary>
        /// Adds <paramref name="stream"/> as one entry named after the file name of
        /// <paramref name="filePath"/>.
        /// </summary>
        public static void AddRawStreamToZipFile(ZipArchive zip, string filePath, Stream stream)
        {
            AddStream(zip, Path.GetFileName(filePath), stream);
        }

        private static void AddFile(ZipArchive zip, string fullPath, string nameInZip)
        {
            using (var input = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                AddStream(zip, nameInZip, input);
            }
        }

        private static void AddStream(ZipArchive zip, string nameInZip, Stream input)
        {
            using (var output = zip.CreateEntry(nameInZip).Open())
            {
                input.CopyTo(output);
            }
        }
    }
}

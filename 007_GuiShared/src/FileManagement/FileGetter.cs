/*
 * Obtains a file for an IFileGetter, preferring a local copy and otherwise downloading it from the
 * service. ExecuteGetter resolves the path through FileTypesLocator. A local file goes straight to
 * the getter's ProcessStream, and the method returns false. Otherwise the service stream is copied
 * into memory, processed, saved unprocessed under the locator, and the method returns true.
 * Failures surface as ToolControlException carrying a ConditionInfo. CleanupStaleFilesWithIndex
 * deletes local files that share the request's type index prefix.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using Common;
using GuiShared.ServiceInterface;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.FileManagement
{
    public static class FileGetter
    {
        /// <summary>
        /// 1 MiB read chunk for copying the service stream.
        /// </summary>
        private const int BufferSize = 1048576;

        public static bool ExecuteGetter(IFileGetter getter, string filePathOverride = null)
        {
            // FileInfo is needed both to locate the local file and to make the service request.
            if (getter.FileInfo == null)
            {
                throw new ArgumentNullException("getter.FileInfo");
            }

            string filePath = filePathOverride;
            FileTypesLocator locator = null;

            // The locator is built when no override path is given or a download is forced, because
            // the save step later needs its directory and file name. A null file name leaves just
            // the directory as the path.
            if (getter.ForceServiceUpdate || string.IsNullOrWhiteSpace(filePath))
            {
                // Get the type locator for checking local filesystem and for potential final save (before processing anythin because process might require a save with a different name)
                locator = new FileTypesLocator(getter.FileInfo, null, false);
                filePath = Path.Combine(locator.Directory, locator.FileName ?? string.Empty);
            }

            // Try to get the file from local system first to use instead of service
            if (!getter.ForceServiceUpdate)
            {
                // A missing local file falls through to the override check and then to the
                // service.
                if (File.Exists(filePath))
                {
                    try
                    {
                        using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                        {
                            // Process the file locally
                            getter.ProcessStream(stream);
                            stream.Close();
                        }
                        // False means the file came from disk, not from the service.
                        return false;
                    }
                    catch (NotSupportedException notSupportedEx)
                    {
                        // NotSupportedException from opening or processing the file is treated as
                        // an invalid file format.
                        Log.Write(Log.Type.Error, "Could not open " + filePath + ": " + notSupportedEx.Message);

                        // require exact local path specified
                        if (!string.IsNullOrWhiteSpace(filePathOverride))
                        {
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidFileFormat, ConditionLocations.FileGetterOpenLocal));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Other errors are only logged, so a file at the default path that fails
                        // to open or process is fetched again from the service.
                        Log.Write(ex);
                    }
                }

                // otherwise require exact local path specified
                if (!string.IsNullOrWhiteSpace(filePathOverride))
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.FileNotFound, ConditionLocations.FileGetter));
                }
            }

            // get the file from service
            if (getter.StreamInfo?.StreamInterface != null)
            {
                // Runs only when a service stream interface exists; otherwise the final throw
                // reports a stale connection. The getter's own GetStream takes priority, and a
                // null from it makes the file be pulled using FileInfo.
                new ServiceOperationWrapper(null).TryServiceOp_Exception(ConditionLocations.FileGetter, () =>
                {
                    using (Stream stream = getter.GetStream() ?? getter.StreamInfo.PullFileFromService(getter.FileInfo))
                    {
                        using (MemoryStream workStream = new MemoryStream())
                        {
                            // Copying into memory lets the same bytes be processed first and then
                            // rewound and saved.
                            byte[] buffer = new byte[BufferSize];
                            int bytesRead;
                            while ((bytesRead = stream.Read(buffer, 0, BufferSize)) > 0)
                            {
                                workStream.Write(buffer, 0, bytesRead);
                                workStream.Flush();
                            }

                            // Process the processing stream
                            workStream.Seek(0, SeekOrigin.Begin);
                            // Processing comes before any write, so an exception in ProcessStream
                            // stops the save.
                            getter.ProcessStream(workStream);

                            // Save the file in the original unprocessed state
                            try
                            {
                                // Delete the directory files if the directory exists
                                if (Directory.Exists(locator.Directory))
                                {
                                    // Cleanup runs only when the target directory already exists,
                                    // and before the new file is written.
                                    getter.Cleanup();
                                }

                                // LocalSaveOverride skips the disk copy but not the processing.
                                if (!getter.LocalSaveOverride)
                                {
                                    StreamToFile(workStream, locator, getter.ExtractFromZip);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Write(Log.Type.Error, $"Failed to save file: {ex}");
                                // Any save error, from Cleanup or from writing, is logged in full
                                // and becomes FileSaveFailed.
                                throw new ToolControlException(new ConditionInfo(ConditionCodes.FileSaveFailed, ConditionLocations.FileGetter, null));
                            }
                            workStream.Close();
                        }
                    }
                }, false, false);
                // True means the file was downloaded.
                return true;
            }

            throw new ToolControlException(new ConditionInfo(ConditionCodes.ServiceConnectionStale, ConditionLocations.FileGetter, GUIStrings.ServiceConnectionRequired));

        }

        /// <summary>
        /// Rewinds first, because ProcessStream may have left the position anywhere, then lets
        /// FileReceiver write the stream to the locator's directory and name, extracting from zip
        /// when asked.
        /// </summary>
        private static void StreamToFile(Stream theStream, FileTypesLocator locator, bool extractFromZip = false)
        {
            theStream.Seek(0, SeekOrigin.Begin);

            new FileReceiver(new FileTransferInfo(locator.FileName, locator.Directory, extractFromZip, 300300), null, null, null).Push(theStream);
        }

        public static void CleanupStaleFilesWithIndex(IFileGetter getter)
        {
            FileTypesLocator locator = new FileTypesLocator(getter.FileInfo, null, false);
            // Matches names that start with the type index and a dash; for TypeIndex 5, every file
            // named "5-" followed by anything is deleted.
            string[] localFiles = Directory.GetFiles(locator.Directory, $"{getter.FileInfo.TypeIndex}-*");
            foreach (string localFile in localFiles)
            {
                try
                {
                    Log.Write($"Deleting {localFile}");
                    // A file that cannot be deleted is logged and skipped, so the remaining files
                    // are still tried.
                    File.Delete(localFile);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }         
            }
        }
    }
}

/*
 * Imports drawer training from legacy exported data into the tool control database and file store,
 * one drawer at a time for drawers 1 to 14. ImportTrainingData builds one Translator, then for
 * each drawer calls CheckForValidDrawerImportData. That check looks at the exported aligned and
 * unaligned foam files, the training flags, the pixel spacing and each tool pocket's translated
 * signature, and attaches signature and tool data to the foam items. Only drawers that pass, and
 * only when executeImport is true, go on to ImportValidDrawerData, which copies the files into
 * place, scales silhouettes and writes the training in one transaction. Each drawer yields a
 * localized status line, and an exception in one drawer is logged while the loop moves on.
 */
using Common;
using Database;
using Database.ChangeLogging;
using Database.Update;
using GuiShared.GuiUpdaters;
using MigrationLegacy.LegacyClasses;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Transactions;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// Holds no state besides the default spacing table, so each call works only on its arguments
    /// and the files it reads.
    /// </summary>
    public static class LegacyTrainingImporter
    {
        /// <summary>
        /// Default PixelsPerFidSpacing values used if no PixelSpacingData is provided during drawer import. These values correspond to drawer sizes 1-8 and are utilized when pixel
        /// spacing data is missing from the import process.
        /// </summary>
        private static float[] mPixelSpacingDefaultValues = new float[] { 42.9770f, 39.8710f, 37.1990f, 34.8550f, 30.9060f, 27.7770f, 25.2460f, 22.4380f };

        /// <summary>
        /// Returns one line per drawer, made of the localized word for drawer, its number and its
        /// status, up to the last drawer that had any foam file. Later drawers are dropped, and if
        /// no drawer has data the result is an empty string. With executeImport false the same
        /// checks and status lines are produced, but no files are copied and the database is not
        /// touched. pixelSpacingData may be null, in which case per-size defaults are used.
        /// </summary>
        public static string ImportTrainingData(LegacyData legacyData, List<float> pixelSpacingData, IDeviceInfo info, string alignedFoamFileDirectory,
            string unAlignedFoamFileDirectory, string trainedDrawerImageDirectory, bool executeImport = true)
        {
            var translator = new Translator(legacyData);
            // Built once here and shared by every drawer's check, which reads that drawer's
            // translated pocket signatures from it.
            translator.ConstructModernPocketSignatureList();
            // One timestamp for the whole run, so every copied file and imported signature from
            // this call carries the same time.
            var timeStamp = DateTime.UtcNow;
            // Indexed by drawer number minus one, so drawers 1 to 14 map to slots 0 to 13.
            var drawerHasAnyData = new bool[14];
            var drawerStatuses = new string[14];
            for (int i = 1; i <= 14; i++)
            {
                try
                {
                    Log.Write(string.Format("Attempting legacy import for drawer {0}", i));
                    LegacyDrawerImportDataValidationResults drawerData = CheckForValidDrawerImportData(i, legacyData, translator, pixelSpacingData,
                        alignedFoamFileDirectory, unAlignedFoamFileDirectory, trainedDrawerImageDirectory, timeStamp);
                    drawerHasAnyData[i - 1] = drawerData.HasAnyDrawerData;
                    // Non-short-circuit &, but both operands are plain booleans, so the outcome
                    // matches &&.
                    if (drawerData.IsValidForImport & executeImport)
                    {
                        ImportValidDrawerData(drawerData, alignedFoamFileDirectory, unAlignedFoamFileDirectory, trainedDrawerImageDirectory, info, timeStamp);
                    }

                    drawerStatuses[i - 1] = drawerData.ImportStatus;
                }
                catch (Exception ex)
                {
                    // A drawer that throws here keeps a null status, which string.Format prints as
                    // empty text in the returned report.
                    Log.Write(ex);
                }
            }

            // Example: if only drawers 2 and 5 had foam files, last is 4, so lines for drawers 1
            // to 5 are returned, with drawers 1, 3 and 4 reporting the missing foam file. If none
            // had data, last is -1 and Take(0) gives an empty string.
            var last = Array.FindLastIndex(drawerHasAnyData, t => t);
            return string.Join("\n", drawerStatuses.Take(last + 1).Select((t, index) => string.Format("{0} {1}: {2}", GUIStrings.Drawer, index + 1, t)));
        }

        /// <summary>
        /// Validates one drawer without writing to the database or the file store. It fills the
        /// result with the status, the spacing value and the tool pockets ready for import. A later
        /// failing check overwrites importStatus, so the status reports the last check that failed,
        /// while result only ever goes from true to false. Foam items are updated in place with
        /// signatures and tool data even when another item later makes the drawer invalid. Any
        /// exception marks the drawer invalid with the bare error status.
        /// </summary>
        public static LegacyDrawerImportDataValidationResults CheckForValidDrawerImportData(int drawerNumber, LegacyData legacyData,
            Translator translator, List<float> pixelSpacingData, string alignedFoamFileDirectory, string unAlignedFoamFileDirectory, 
            string trainedDrawerImageDirectory, DateTime timeStamp)
        {
            var results = new LegacyDrawerImportDataValidationResults()
            {
                DrawerNumber = drawerNumber
            };
            // result starts true and only the checks below can clear it. When only one foam file
            // is missing, result is cleared. When both are missing, no check runs, so result stays
            // true; IsValidForImport can then be true even though nothing was validated, and the
            // status still reports the missing files.
            bool result = true;
            string importStatus = string.Empty;
            try
            {
                Log.Write(string.Format("Checking for valid legacy import for drawer {0}", drawerNumber));
                // Both files share the name drawerN.txt, so the aligned and unaligned copies are
                // told apart only by their directory.
                var foamFileAvailable = ImportedFoamFileExists(unAlignedFoamFileDirectory, drawerNumber);
                var alignedFoamFileAvailable = ImportedFoamFileExists(alignedFoamFileDirectory, drawerNumber);
                if (foamFileAvailable | alignedFoamFileAvailable)
                {
                    results.HasAnyDrawerData = true;
                    if (!foamFileAvailable)
                    {
                        importStatus = GUIStrings.ItemNotFound + " - " + GUIStrings.FoamFile + " (unaligned)";
                        Log.Write("No unaligned foam file.  Not attempting drawer import");
                        result = false;
                    }

                    if (!alignedFoamFileAvailable)
                    {
                        importStatus = GUIStrings.ItemNotFound + " - " + GUIStrings.FoamFile + " (aligned)";
                        Log.Write("No aligned foam file.  Not attempting drawer import");
                        result = false;
                    }
                }
                else
                {
                    importStatus = GUIStrings.ItemNotFound + " - " + GUIStrings.FoamFile;
                    Log.Write("No foam files detected.  No drawer import");
                }

                // Everything below needs both files. With either one missing, the drawer keeps the
                // status set above, and PocketsFromFoamFile and PixelsPerFidSpacing keep their
                // defaults.
                if (alignedFoamFileAvailable & foamFileAvailable)
                {
                    // Only the aligned file is parsed here; the unaligned one is only checked for
                    // existence and copied later. A null result means the parser reported
                    // conditions, and result is then false, so the null is never read at the
                    // pocket step.
                    var parsedFoamFile = ParseFoamFile(GetImportedFoamFilePath(alignedFoamFileDirectory, drawerNumber));
                    if (parsedFoamFile == null)
                    {
                        result = false;
                        importStatus = GUIStrings.Error + ": " + GUIStrings.FoamFile;
                        Log.Write(string.Format("Foam file contained errors. \nDrawer {0} invalid for import.", drawerNumber));
                    }

                    // The training record is looked up by DrawerID. A missing record and
                    // incomplete flags both end in the same untrained status.
                    var drawerTrainingStatus = legacyData.DrawerTrainedDataList.FirstOrDefault(dtd => dtd.DrawerID == drawerNumber);
                    if (drawerTrainingStatus == null)
                    {
                        result = false;
                        importStatus = GUIStrings.Error + ": " + GUIStrings.UntrainedDrawer;
                        Log.Write(string.Format("No drawer training data found. \nDrawer {0} invalid for import.", drawerNumber));
                    }
                    else
                    {
                        Log.Write(string.Format("Drawer training data: Cameras {0} Absent {1} Present {2}", drawerTrainingStatus.CamerasTrained,
                            drawerTrainingStatus.AbsentSigTrained, drawerTrainingStatus.PresentSigTrained));
                        // AbsentSigTrained is logged but not required. Cameras and present
                        // signatures must both be trained.
                        if (!drawerTrainingStatus.CamerasTrained || !drawerTrainingStatus.PresentSigTrained)
                        {
                            result = false;
                            importStatus = GUIStrings.Error + ": " + GUIStrings.UntrainedDrawer;
                            Log.Write(string.Format("Training flags incomplete. \nDrawer {0} invalid for import.", drawerNumber));
                        }
                    }

                    // Entries are taken by position, so entry 0 belongs to drawer 1. A list with 4
                    // entries fails drawer 5 and above.
                    if (pixelSpacingData != null)
                    {
                        int totalProvidedDrawers = pixelSpacingData.Count;
                        if (totalProvidedDrawers < drawerNumber)
                        {
                            Log.Write(string.Format("Only provided {0} pixelSpacingData.\nDrawer {1} invalid for import.", totalProvidedDrawers, drawerNumber));
                            importStatus = GUIStrings.Initializing + " " + GUIStrings.Error + " - " + GUIStrings.RetrainDrawer;
                            result = false;
                        }
                        else
                        {
                            var ppfs = pixelSpacingData[drawerNumber - 1];
                            // The range is inclusive, so 18 and 50 pass and 17.9 fails. The value
                            // is stored on the results even when it fails, but the drawer is then
                            // not imported.
                            if (ppfs < 18f || ppfs > 50f)
                            {
                                Log.Write(string.Format("Provided PixelsPerFidSpacing {0} did not pass sanity check (18-50).\nDrawer {1} invalid for import.", ppfs, drawerNumber));
                                importStatus = GUIStrings.Data + " " + GUIStrings.Error + " - " + GUIStrings.RetrainDrawer;
                                result = false;
                            }

                            results.PixelsPerFidSpacing = ppfs;
                        }

                    }
                    else 
                    {
                        // No pixel spacing provided from unit training, no problem - just assume this unit was only calibrated during assembly without retraining and retrieve the default calibration value for that drawer size
                        // The default array of values correspond to drawer sizes 1-8
                        // The maximum possible calibrated default size we can use for values 1-8 is 8
                        int calibrationArrayIndex = drawerNumber > mPixelSpacingDefaultValues.Length ? mPixelSpacingDefaultValues.Length - 1 : drawerNumber - 1; // Maximum allowed default array index for this drawer size
                        // Example: drawer 3 uses index 2, giving 37.1990, and drawers 9 to 14 all
                        // clamp to index 7, giving 22.4380. The log prints calibrationArrayIndex +
                        // 1, so those drawers show as size 8.
                        results.PixelsPerFidSpacing = mPixelSpacingDefaultValues[calibrationArrayIndex];
                        Log.Write(Log.Type.Information, string.Format("No pixel spacing data provided, using default value for drawer {0} of {1:0.000}", calibrationArrayIndex + 1, results.PixelsPerFidSpacing));
                    }

                    // Reached only if every earlier check passed, which also means parsedFoamFile
                    // is not null.
                    if (result)
                    {
                        // Pockets are matched by legacy pocket ID. Foam items that are not tool
                        // types are left out of both the checks and the import.
                        var pocketsFromLegacyDb = translator.GetImportedPocketSignaturesFromDrawer(drawerNumber);
                        results.PocketsFromFoamFile = parsedFoamFile.FoamItems.Where(fi => fi.IsToolType()).ToList();
                        var notValid = new List<(FoamFileItem foamFileItem, SignatureStatusStates status)>();

                        // A failing item is recorded and skipped with continue instead of ending
                        // the loop, so every bad pocket is collected for the status report.
                        foreach (var foamItem in results.PocketsFromFoamFile)
                        {
                            // Example: drawer 3 with SNumber 12 gives legacy pocket 312.
                            var legacyPocketId = ConvertSNumberToLegacyPocketID(foamItem.SNumber, drawerNumber);
                            if (legacyData.PocketList.FirstOrDefault(lp => lp.PocketID == legacyPocketId) == null)
                            {
                                importStatus = GUIStrings.Error + ": " + GUIStrings.Importing + " - " + GUIStrings.Pockets;
                                Log.Write(string.Format("No legacy pocket match found for {0}. \nDrawer {1} invalid for import.", foamItem.LogInfo(), drawerNumber));
                                result = false;
                                notValid.Add((foamItem, SignatureStatusStates.CompletelyMissing));
                                continue;
                            }

                            // The translated signature must carry the same pocket ID and the
                            // status Valid. Any other status is recorded for that pocket as it is.
                            var translatedSignature = pocketsFromLegacyDb.FirstOrDefault(ts => ts.Signature.Cache.PocketID == legacyPocketId);
                            if (translatedSignature == null)
                            {
                                importStatus = GUIStrings.Error + ": " + GUIStrings.Importing + " - " + GUIStrings.Signature;
                                Log.Write(string.Format("No legacy signature match found for {0}. \nDrawer {1} invalid for import.", foamItem.LogInfo(), drawerNumber));
                                result = false;
                                notValid.Add((foamItem, SignatureStatusStates.CompletelyMissing));
                                continue;
                            }

                            if (translatedSignature.Status != SignatureStatusStates.Valid)
                            {
                                result = false;
                                notValid.Add((foamItem, translatedSignature.Status));
                                continue;
                            }

                            // Only pockets whose translated signature is Valid reach this point.
                            // The signature is serialized to a string and stamped with the run's
                            // timestamp.
                            foamItem.ImportedSignature = new WcfPocketSignature()
                            {
                                PocketID = legacyPocketId,
                                TrainingType = PocketTrainingTypes.Modern,
                                Signature = SignatureSerializer.SerializeToString(translatedSignature.Signature),
                                TimeUpdated = timeStamp
                            };

                            // A tolerance of -99 is not copied, and ImportedTolerance is left
                            // untouched.
                            if (translatedSignature.Signature.Cache.Tolerance != -99)
                            {
                                foamItem.ImportedTolerance = translatedSignature.Signature.Cache.Tolerance;
                            }

                            // A pocket with no legacy tool still imports, with ImportedToolData
                            // left as it was.
                            var translatedLegacyTool = legacyData.ToolList.FirstOrDefault(lt => lt.PocketID == legacyPocketId);
                            if (translatedLegacyTool != null)
                            {
                                var translatedTeTool = TranslateLegacyToolData(translatedLegacyTool);
                                // Negative color tags are replaced by null instead of being
                                // imported as they are.
                                if (translatedTeTool.ColorTag < 0)
                                {
                                    Log.Write(string.Format("Clearing negative color tag from tool in pocket {0}", legacyPocketId));
                                    translatedTeTool.ColorTag = null;
                                }
                                foamItem.ImportedToolData = translatedTeTool;
                            }
                        }

                        // Success requires every tool pocket to pass. A missing archive image
                        // changes only the status text, not the verdict.
                        if (result)
                        {
                            if (!ImportedTrainedDrawerImageExists(trainedDrawerImageDirectory, drawerNumber))
                            {
                                importStatus = GUIStrings.Success + " - " + GUIStrings.No + " " + GUIStrings.ArchiveImage;
                                Log.Write(Log.Type.Information, string.Format("Did not find imported trained drawer image for drawer {0}", drawerNumber));
                            }
                            else
                            {
                                importStatus = GUIStrings.Success ?? "";
                            }
                        }
                        else if (notValid.Count > 0)
                        {
                            // Example: with 7 failed pockets, all their statuses are combined with
                            // bitwise OR, starting from Valid, and printed once. With 3, each
                            // pocket gets its own tab-indented line showing its status, part
                            // number and description.
                            if (notValid.Count > 5)
                            {
                                var statusSummary = SignatureStatusStates.Valid;
                                notValid.ForEach(me => statusSummary |= me.status);
                                importStatus = $"{GUIStrings.Error}: {GUIStrings.Importing} - {GUIStrings.Pockets} {statusSummary}";
                            }
                            else
                            {
                                importStatus = string.Join("\n", notValid.Select(me => $"\t{me.status}: {me.foamFileItem.PartNumber} {me.foamFileItem.Description}"));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the check as invalid with the bare error status. This
                // includes an int.Parse failure in ConvertSNumberToLegacyPocketID.
                result = false;
                importStatus = GUIStrings.Error;
                Log.Write(ex);
            }

            results.IsValidForImport = result;
            results.ImportStatus = importStatus;
            return results;
        }

        /// <summary>
        /// Copies the drawer's files into the installation and writes its training to the database.
        /// Its only shown caller runs it just for drawers that passed validation. Failures change
        /// drawerData.ImportStatus, which ImportTrainingData reads right after this call, and are
        /// not rethrown.
        /// </summary>
        private static void ImportValidDrawerData(LegacyDrawerImportDataValidationResults drawerData, string alignedFoamFileDirectory, 
            string unAlignedFoamFileDirectory, string trainedDrawerImageDirectory, IDeviceInfo info, DateTime timeStamp)
        {
            try
            {
                var drawerNumber = drawerData.DrawerNumber;
                bool foundAndImportedTrainedDrawerImage = false;
                Log.Write(string.Format("Attempting legacy import for drawer {0}", drawerData.DrawerNumber));
                // Both copies are attempted before either result is checked, so one file can be
                // copied while the other is not.
                var foamFileCopied = MoveImportedFoamFile(unAlignedFoamFileDirectory, drawerNumber, info.Device.SerialNumber, timeStamp, false);
                var alignedFoamFileCopied = MoveImportedFoamFile(alignedFoamFileDirectory, drawerNumber, info.Device.SerialNumber, timeStamp, true);
                if (alignedFoamFileCopied & foamFileCopied)
                {
                    if (drawerData.IsValidForImport)
                    {
                        // The scale factor is computed once from the drawer's PixelsPerFidSpacing
                        // and set on every tool pocket's silhouette before the database write
                        // reads the items.
                        double silScaleFactor = SilStretcher.GetPixelsPerFoamPoint(drawerData.PixelsPerFidSpacing);
                        drawerData.PocketsFromFoamFile.ForEach(fi => fi.Silhouette.PixelsPerPoint = silScaleFactor);
                        Log.Write(String.Format("Calculated roi scale factor for drawer {0}: {1} from provided pixel spacing {2}", drawerNumber, silScaleFactor, drawerData.PixelsPerFidSpacing));
                        try
                        {
                            InsertTranslatedLegacyInformation(drawerNumber, drawerData.PocketsFromFoamFile, info);
                            // The image copy comes after the database insert, so a missing image
                            // only logs and leaves the imported training in place.
                            if(!MoveImportedTrainedDrawerImage(trainedDrawerImageDirectory, drawerNumber, info.Device.SerialNumber, timeStamp)) {
                                Log.Write(Log.Type.Information, string.Format("Did not find imported trained drawer image for drawer {0}", drawerNumber));
                            }
                            Log.Write(string.Format("Successfully imported drawer {0}", drawerNumber));
                            // Set once the database insert succeeds, whether or not an image was
                            // copied. While it stays false, the foam file copy below runs.
                            foundAndImportedTrainedDrawerImage = true;
                    }
                        catch (Exception ex)
                        {
                            // A database failure overwrites the success status from validation, so
                            // the drawer's report line shows the import error.
                            drawerData.ImportStatus = GUIStrings.Error + ": " + GUIStrings.Importing + " - " + GUIStrings.Database;
                            Log.Write(ex);
                        }
                    }
                }

                // Runs when the database import was not reached or failed, but the unaligned foam
                // file was copied.
                if (!foundAndImportedTrainedDrawerImage & foamFileCopied)
                {
                    // Place this foam file in the NewFoamFiles folder so it can show up in the wrong tool dialog if we detect a wrong tool before retraining drawer
                    var foamFileLocator = new FileTypesLocator(new WcfFileTransferRequest()
                    {
                        Type = FileTypes.FoamFileNew,
                        TypeIndex = drawerNumber,
                        SerialNumber = info.Device.SerialNumber,
                        DownloadFromService = false
                    }, null, false);
                    // Unlike the copies made by MoveImportedFoamFile, these two locators carry no
                    // TimeStampTicks.
                    var retrainingFoamFileLocator = new FileTypesLocator(new WcfFileTransferRequest()
                    {
                        Type = FileTypes.FoamFile,
                        TypeIndex = drawerNumber,
                        SerialNumber = info.Device.SerialNumber,
                        DownloadFromService = false
                    }, null, false);
                    // Nothing is copied when no file exists at the FoamFile location. Otherwise
                    // any existing file at the FoamFileNew location is overwritten.
                    if (File.Exists(retrainingFoamFileLocator.FullPath))
                    {
                        if (!Directory.Exists(foamFileLocator.Directory))
                        {
                            Directory.CreateDirectory(foamFileLocator.Directory);
                        }
                        File.Copy(retrainingFoamFileLocator.FullPath, foamFileLocator.FullPath, true);
                        Log.Write(string.Format("Copied foam file into NewFoamFiles folder for drawer {0}", drawerNumber));
                    }
                }
            }
            catch (Exception ex)
            {
                // An error outside the database step, such as a failed file copy, replaces the
                // status with a general import error.
                drawerData.ImportStatus = GUIStrings.Error + ": " + GUIStrings.Importing;
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Builds the legacy pocket ID by putting a drawer prefix in front of the SNumber digits
        /// and parsing the text. For example, drawer 10 with SNumber 7 gives 107. Drawer 11 maps to
        /// prefix 20 and drawer 14 to prefix 50, so drawer 11 with SNumber 7 gives 207. Drawer 0
        /// uses prefix 100, giving 1005 for SNumber 5, though ImportTrainingData only passes
        /// drawers 1 to 14. A number too large for int makes int.Parse throw.
        /// </summary>
        private static int ConvertSNumberToLegacyPocketID(int sNumber, int drawer)
        {
            int drawerNumber;

            if (drawer == 0) //Clock drawer
                drawerNumber = 100;
            else if (drawer > 10) //Dropped a board at some point, so account for it with the offset
                drawerNumber = (drawer - 9) * 10;
            else
            {
                drawerNumber = drawer;
            }
            return int.Parse(drawerNumber.ToString() + sNumber.ToString());
        }

        /// <summary>
        /// Parses the foam file and returns the parsed foam file if the foam file did not produce any parsing errors.
        /// <para />
        /// Any foam file parsing errors are logged and the method returns null
        /// </summary>
        private static ParsedFoamFile ParseFoamFile(string foamFilePath)
        {
            // Every item with a non-null Condition goes into one log message, and a single such
            // item rejects the whole file. A file with no items passes.
            ParsedFoamFile parsedFoamResults = FoamFileParser.ParseFoamFile(foamFilePath);

            var foamFileConditions = parsedFoamResults.FoamItems.Where(fi => fi.Condition != null).ToList();
            if (foamFileConditions.Count > 0)
            {
                Log.Write(string.Join("\n", foamFileConditions.Select(er => er.Condition.DisplayString())));
                return null;
            }

            return parsedFoamResults;
        }

        private static string GetImportedTrainedDrawerImagePath(string sourceFileDirectory, int drawerNumber)
        {
            // Returns the full path, with a fixed file name per drawer, such as
            // Drawer3WrongTool.jpg for drawer 3.
            return Path.Combine(sourceFileDirectory, string.Format("Drawer{0}WrongTool.jpg", drawerNumber));
        }

        /// <summary>
        /// Checks for the existence of an imported trained drawer image file at the given import source directory
        /// </summary>
        /// <param name="sourceFileDirectory">Where to check for the drawer image file</param>
        /// <param name="drawerNumber">The drawer image to check for</param>
        /// <returns>True if the drawer image file exists otherwise false</returns>
        private static bool ImportedTrainedDrawerImageExists(string sourceFileDirectory, int drawerNumber)
        {
            string fileName = GetImportedTrainedDrawerImagePath(sourceFileDirectory, drawerNumber);
            return File.Exists(Path.Combine(sourceFileDirectory, fileName));
        }

        /// <summary>
        /// If the given source directory contains a trained drawer image corresponding to the given drawer number, this method will copy the image file into the current TeLite installation.
        /// </summary>
        /// <param name="sourceFileDirectory">Where to find the image file to import</param>
        /// <param name="drawerNumber">The drawer image file to import</param>
        /// <param name="deviceSerialNumber">The current TeLite serial number</param>
        /// <param name="timeStamp"></param>
        private static bool MoveImportedTrainedDrawerImage(string sourceFileDirectory, int drawerNumber, string deviceSerialNumber, DateTime timeStamp)
        {
            string fileName = GetImportedTrainedDrawerImagePath(sourceFileDirectory, drawerNumber);
            if (File.Exists(Path.Combine(sourceFileDirectory, fileName)))
            {
                Log.Write(string.Format("Found imported trained drawer image for drawer {0}", drawerNumber));

                // The destination is keyed by type, drawer, device serial number and the run's
                // timestamp ticks. Its directory is created if needed, and an existing file there
                // is overwritten.
                var drawerImageFileLocator = new FileTypesLocator(new WcfFileTransferRequest()
                {
                    Type = FileTypes.TrainedDrawerImage,
                    TypeIndex = drawerNumber,
                    SerialNumber = deviceSerialNumber,
                    DownloadFromService = false,
                    TimeStampTicks = timeStamp.Ticks
                }, null, false);
                if (!Directory.Exists(drawerImageFileLocator.Directory))
                {
                    Directory.CreateDirectory(drawerImageFileLocator.Directory);
                }
                File.Copy(fileName, drawerImageFileLocator.FullPath, true);
                return true;
            }

            return false;
        }

        private static string GetImportedFoamFilePath(string sourceFileDirectory, int drawerNumber)
        {
            // Used for both foam file directories, with names such as drawer3.txt for drawer 3.
            return Path.Combine(sourceFileDirectory, string.Format("drawer{0}.txt", drawerNumber));
        }

        /// <summary>
        /// Checks for the existence of an imported foam file at the given import source directory
        /// </summary>
        /// <param name="sourceFileDirectory">Where to check for the foam file</param>
        /// <param name="drawerNumber">The foam file to check for</param>
        /// <returns>True if the foam file exists otherwise false</returns>
        private static bool ImportedFoamFileExists(string sourceFileDirectory, int drawerNumber)
        {
            string fileName = GetImportedFoamFilePath(sourceFileDirectory, drawerNumber);
            return File.Exists(Path.Combine(sourceFileDirectory, fileName));
        }

        /// <summary>
        /// If the given source directory contains a foam file with the given drawer number, this method will copy the foam file into the current TeLite installation.
        /// </summary>
        /// <param name="sourceFileDirectory">Where to find the foam file to import</param>
        /// <param name="drawerNumber">The foam file to import</param>
        /// <param name="deviceSerialNumber">The current TeLite serial number</param>
        /// <param name="timeStamp"></param>
        private static bool MoveImportedFoamFile(string sourceFileDirectory, int drawerNumber, string deviceSerialNumber, DateTime timeStamp, bool isAlignedFoamFile)
        {
            string fileName = GetImportedFoamFilePath(sourceFileDirectory, drawerNumber);

            // Move imported foam file into place in the TeLite installation
            if (File.Exists(Path.Combine(sourceFileDirectory, fileName)))
            {
                Log.Write(string.Format("Found imported {0} foam file for drawer {1}", isAlignedFoamFile ? "aligned" : "unaligned", drawerNumber));

                // Aligned files go to the FoamFileAligned type and unaligned ones to FoamFile.
                // Each is keyed by drawer, serial number and the run's timestamp ticks, and an
                // existing file is overwritten.
                var foamFileLocator = new FileTypesLocator(new WcfFileTransferRequest()
                {
                    Type = isAlignedFoamFile ? FileTypes.FoamFileAligned : FileTypes.FoamFile,
                    TypeIndex = drawerNumber,
                    SerialNumber = deviceSerialNumber,
                    DownloadFromService = false,
                    TimeStampTicks = timeStamp.Ticks
                }, null, false);
                if (!Directory.Exists(foamFileLocator.Directory))
                {
                    Directory.CreateDirectory(foamFileLocator.Directory);
                }
                File.Copy(fileName, foamFileLocator.FullPath, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes one drawer's translated pockets inside a single transaction: the tool and
        /// training updates, the local tool change updates built from them, and the drawer's
        /// training dates. If any step throws, scope.Complete is skipped and disposing the scope
        /// rolls the transaction back. The exception still reaches ImportValidDrawerData.
        /// </summary>
        private static void InsertTranslatedLegacyInformation(int drawerNumber, List<FoamFileItem> foamItems, IDeviceInfo info)
        {
            // The scope exists before the connection opens, so a provider that supports
            // System.Transactions enlists the connection in it.
            var scope = new TransactionScope();
            try
            {
                using (DbConnection con = Database.DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    con.Open();

                    var logInfo = new LogInfo(con, info.CurrentEmployee.Id, DateTime.UtcNow);

                    var drawerData = new DrawerDataDb(con);

                    // Each foam item is paired with -1 and the second list is empty. ManageUpdate
                    // must run before the next updater, because that updater is built from its
                    // ToolUpdatesNeeded.
                    var toolUpdater = new DeviceDrawerTrainingUpdater(foamItems.Select(i => (i, -1)).ToList(), new List<FoamFileItem>(), drawerNumber, info.DeviceLocation.Id,
                        info.UserDefinedFieldCache);
                    toolUpdater.ManageUpdate(logInfo);

                    var inDrawerLocalUpdate = new ToolChangeLocalUpdater(toolUpdater.ToolUpdatesNeeded, info.EventInfo, info.UserDefinedFieldCache);
                    inDrawerLocalUpdate.Execute(logInfo);

                    // Training dates are updated last, after both updaters have run on the same
                    // connection.
                    drawerData.UpdateTrainingDates(drawerNumber, true, true, false, null);
                }

                scope.Complete();
            }
            finally
            {
                scope.Dispose();
            }
        }

        /// <summary>Converts legacy tool data to WCF tool data usable with our system</summary>
        private static WcfTool TranslateLegacyToolData(Tool legacyTool)
        {
            // Only the two user fields, the color tag and the tag come from the legacy tool. The
            // ids are set to -1, the other references to null and the quantity to 1.
            return new WcfTool(
                id: -1,
                deactivated: false,
                masterToolId: -1,
                defaultToolId: -1,
                homeLocationId: -1,
                deviceLocationId: -1,
                pocketId: null,
                parentToolId: null,
                customerId: null,
                serialNumber: null,
                user01: legacyTool.UserDefined01,
                user02: legacyTool.UserDefined02,
                quantity: 1,
                quantityThreshold: null,
                colorTag: legacyTool.ColorTag,
                tag: legacyTool.Tag
            );
        }
        /// <summary>
        /// Carries one drawer's verdict from CheckForValidDrawerImportData to ImportValidDrawerData
        /// and into the status report. PocketsFromFoamFile stays null unless the drawer reached the
        /// pocket step. PixelsPerFidSpacing stays 0 unless both foam files exist and a spacing
        /// value was found. ImportValidDrawerData may overwrite ImportStatus when the import fails.
        /// </summary>
        public class LegacyDrawerImportDataValidationResults
        {
            public int DrawerNumber;
            public bool IsValidForImport;
            public string ImportStatus;
            public bool HasAnyDrawerData;
            public List<FoamFileItem> PocketsFromFoamFile;
            public float PixelsPerFidSpacing;

        }
    }
    /// <summary>
    /// Failing to translate into a usable modern pocket signature should be considered better than importing a needlessly mangled signature
    /// </summary>
    public class TranslatedPocketSignature
    {
        /// <summary>
        /// Serialized into the imported pocket signature. Its Cache supplies the pocket ID used for
        /// matching and the tolerance.
        /// </summary>
        public PocketSignature Signature;
        /// <summary>
        /// Only Valid lets a pocket import. Any other value is reported per pocket or combined with
        /// bitwise OR in the drawer's status.
        /// </summary>
        public SignatureStatusStates Status;
    }
}

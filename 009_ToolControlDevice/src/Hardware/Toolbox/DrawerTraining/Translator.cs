/*
 * Converts legacy training data into per-drawer lists of modern pocket signatures.
 * ConstructModernPocketSignatureList has to run before GetImportedPocketSignaturesFromDrawer,
 * because it allocates the fourteen drawer lists that the getter indexes. Legacy colors are
 * grouped by tool region, and each group's region is checked. A region signature is then built
 * from up to four color sets and attached to the pocket signature of the region's pocket. That
 * pocket entry is created, with a converted tolerance, the first time the pocket is seen. Bad
 * regions or pockets are logged and skipped, while missing color sets only set status flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using Common;
using Database.Validators;
using MigrationLegacy.LegacyClasses;
using ToolControlDevice.Hardware.CameraBoard;
using LegacyPocket = MigrationLegacy.LegacyClasses.Pocket;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    public class Translator
    {
        private readonly LegacyData mLegacyData;
        /// <summary>
        /// Holds one list per drawer at index drawer minus one, and stays null until
        /// ConstructModernPocketSignatureList runs.
        /// </summary>
        List<TranslatedPocketSignature>[] mModernSigsByDrawer;

        public Translator(LegacyData oldData)
        {
            mLegacyData = oldData; 
        }

        public List<TranslatedPocketSignature> GetImportedPocketSignaturesFromDrawer(int drawer)
        {
            // The drawer number is 1-based, so drawer 1 reads index 0; only drawers 1 to 14 exist.
            return mModernSigsByDrawer[drawer - 1];
        }

        public void ConstructModernPocketSignatureList()
        {
            ValidationError error;
            // A fresh array is allocated on each call, so rebuilding replaces earlier results
            // instead of adding to them.
            mModernSigsByDrawer = new List<TranslatedPocketSignature>[14];
            for (int i = 0; i < 14; i++)
            {
                mModernSigsByDrawer[i] = new List<TranslatedPocketSignature>();
            }

            // Each legacy color row names the region it belongs to, so only regions that have at
            // least one color produce a signature.
            var regions = mLegacyData.ColorList.GroupBy(c => c.ToolRegionId);
            foreach(var region in regions)
            {
                // An exception for one region, such as a null color component during conversion,
                // is logged and loses only that region.
                try
                {
                    SignatureStatusStates status = SignatureStatusStates.Valid;
                    List<Color> colorSearchSpace = region.ToList();

                    var targetRegionId = region.Key;
                    // The group key is matched against the region's CameraID.
                    var targetRegion = mLegacyData.RegionList.FirstOrDefault(tr => tr.CameraID == targetRegionId);
                    if (!LegacyToolRegionIsValid(targetRegion, targetRegionId))
                    {
                        continue;
                    }

                    // Legacy camera numbers are 0-based and modern ones 1-based, so camera 0
                    // becomes 1.
                    RegionSignature signature = new RegionSignature
                    {
                        CameraNumber = targetRegion.Camera.Value + 1,
                        CameraRegionID = targetRegion.CameraID,
                        NumPixels = targetRegion.PixelCount.Value,
                        StoredSignatures = new List<ColorSignature>(4)
                    };

                    //Absence is required
                    if (!AddIfIsValidColorSet(signature, colorSearchSpace, ColorSignatureTypes.Absence, targetRegion))
                    {
                        // A rejected color set is left out of StoredSignatures, so a region can
                        // end up with fewer than four sets; the flag records why.
                        status |= SignatureStatusStates.MissingAbsentSigs;
                    }

                    //One of these (generally) should be set
                    if (!AddIfIsValidColorSet(signature, colorSearchSpace, ColorSignatureTypes.Presence, targetRegion))
                    {
                        status |= SignatureStatusStates.MissingPresentSigs;
                    }
                    if (!AddIfIsValidColorSet(signature, colorSearchSpace, ColorSignatureTypes.Presence2, targetRegion))
                    {
                        status |= SignatureStatusStates.MissingPresentSigs;
                    }
                    
                    if (!AddIfIsValidColorSet(signature, colorSearchSpace, ColorSignatureTypes.Presence3, targetRegion))
                    {
                        status |= SignatureStatusStates.MissingPresentSigs;
                    }

                    // The legacy pocket supplies the drawer and tolerance that the region itself
                    // lacks.
                    LegacyPocket searchPocket = mLegacyData.PocketList.FirstOrDefault(lp => lp.PocketID == targetRegion.PocketID);
                    if(searchPocket == null)
                    {
                        Log.Write(Log.Type.Error, $"Could not find legacy pocket for pocketID {targetRegion.PocketID}");
                        continue;
                    }
                    if(searchPocket.Drawer <= 0 || searchPocket.Drawer > 14)
                    {
                        Log.Write(Log.Type.Error, $"Invalid drawer {searchPocket.Drawer} for pocketID {searchPocket.PocketID}");
                        continue;
                    }
                    int drawerIndex = searchPocket.Drawer - 1;

                    // Several regions can share one pocket: the first region creates the entry and
                    // later ones append to it.
                    TranslatedPocketSignature modernPocketSignature = mModernSigsByDrawer[drawerIndex].FirstOrDefault(mps => mps.Signature.Cache.PocketID == targetRegion.PocketID);
                    if (modernPocketSignature == null)
                    {
                        int? targetTolerance = null;
                        if (searchPocket.Tolerance != null && searchPocket.Tolerance != byte.MaxValue && searchPocket.Tolerance <= 50 && searchPocket.Tolerance >= 5)
                        {
                            // The tolerance is capped at 45 and then centred on 25 and halved, so
                            // 5 gives -10, 25 gives 0, and 45 or 50 gives 10. Integer division
                            // truncates toward zero, so 30 gives 2 and 6 gives -9.
                            targetTolerance = (Math.Min(searchPocket.Tolerance.Value, 45) - 25) / 2;
                        }
                        else
                        {
                            Log.Write($"Legacy tolerance {searchPocket.Tolerance} out of valid range (5-50).  Discarding");
                        }
                        // A failed check does not skip the pocket; the entry is still created,
                        // with the sentinel tolerance below.
                        bool isValid = WcfPocketValidator.ValidateTolerance(targetTolerance, targetRegion.PocketID.Value, out error);
                        if(!isValid)
                        {
                            Log.Write($"Invalid converted tolerance {targetTolerance} legacy {searchPocket.Tolerance}. {targetRegion.LogInfo()}");
                        }
                        modernPocketSignature = new TranslatedPocketSignature()
                        {
                            Signature = new PocketSignature()
                            {
                                Regions = new List<RegionSignature>(),
                                Cache = new ToolControlSystem.Wcf.PocketDetectionCache(targetRegion.PocketID.Value)
                                {
                                    Tolerance = isValid ? (targetTolerance ?? -99) : -99
                                }
                            },
                            Status = status
                        };
                        mModernSigsByDrawer[drawerIndex].Add(modernPocketSignature);
                    }
                    modernPocketSignature.Signature.Regions.Add(signature);
                    // Merges this region's missing-set flags into the pocket's status, so a pocket
                    // is flagged if any of its regions is.
                    modernPocketSignature.Status |= status;
                } 
                catch(Exception e)
                {
                    Log.Write(e);
                }
            }
        }

        /// <summary>
        /// The checks run in order, and the first failure logs its reason and rejects the region.
        /// </summary>
        private bool LegacyToolRegionIsValid(ToolRegion legacyRegion, int regionId)
        {
            if(legacyRegion == null)
            {
                Log.Write(Log.Type.Error, $"Could not find matching toolregion for id {regionId}");
                return false;
            }
            // Only 0-based cameras 0 to 5 are accepted.
            if(legacyRegion.Camera == null || legacyRegion.Camera < 0 || legacyRegion.Camera > 5)
            {
                Log.Write(Log.Type.Error, "ToolRegion invalid camera number (0 indexed) (" + legacyRegion.LogInfo() + ")");
                return false;
            }
            if(legacyRegion.PixelCount == null || legacyRegion.PixelCount == 0)
            {
                Log.Write(Log.Type.Error, "ToolRegion invalid pixel count (" + legacyRegion.LogInfo() + ")");
                return false;
            }
            if(legacyRegion.PocketID == null)
            {
                Log.Write(Log.Type.Error, "ToolRegion null pocketID (" + legacyRegion.LogInfo() + ")");
                return false;
            }
            return true;
        }

        private bool AddIfIsValidColorSet(RegionSignature signature, List<Color> colorSearchSpace, ColorSignatureTypes sigType, ToolRegion legacyRegion)
        {
            // Legacy colors store their signature type as an int, so the enum is cast for the
            // comparison.
            ColorSignature sig = LegacyToModernColorSignature(colorSearchSpace.Where(c => c.Type == (int)sigType));
            // A set is accepted only with exactly ten colors; the log includes the percent total
            // to help diagnose short or oversized sets.
            if (sig.Colors.Count != 10)
            {
                Log.Write(Log.Type.Error, $"{legacyRegion.LogInfo()} {sigType} color signature count was {sig.Colors.Count} %sum {sig.Colors.Sum(c => c.Percent)}.  Should be {10}.");
                return false;
            }
            signature.StoredSignatures.Add(sig);
            return true;
        }

        private static ColorData LegacyToModernColor(Color legacy)
        {
            // The nullable components are unwrapped with Value, which throws on null; the caller's
            // catch then drops the region.
            return new ColorData((byte)legacy.Hue.Value, (byte)legacy.Saturation.Value, (byte)legacy.Intensity.Value, (byte)legacy.Amount.Value);
        }

        private static ColorSignature LegacyToModernColorSignature(IEnumerable<Color> legacyColors)
        {
            return new ColorSignature
            {
                Colors = legacyColors.Select(lc => LegacyToModernColor(lc)).OrderByDescending(c => c.Percent).ToList()
            };
        }
    }
}

/*
 * Decides from Windows registry values whether the relevant disks have their write cache disabled
 * and marked as power protected. It first asks WMI for the Caption and MediaType of each disk
 * drive and prefers those reported as fixed hard disk media. It then walks the SCSI device entries
 * in the 64-bit local machine registry two levels deep and matches each entry's FriendlyName
 * against those captions. For matched entries it reads UserWriteCacheSetting and
 * CacheIsPowerProtected under Device Parameters\Disk. Every decision, skip and mismatch is logged,
 * and the outcome is a single pass or fail.
 */
using Common;
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;
using System.Management;

namespace ToolControlDevice.ITNetworking
{
    public static class HardDiskCacheChecker
    {
        /// <summary>
        /// Returns true only when at least one checked entry has UserWriteCacheSetting 0, at least
        /// one has CacheIsPowerProtected 0, and no checked entry holds another value or lacks one.
        /// Example: with two matched entries, one having both values 0 and one having
        /// UserWriteCacheSetting 1, both found flags and the mismatch flag are set, so the result
        /// is false. If every entry is skipped, neither found flag is set and the result is also
        /// false.
        /// </summary>
        public static bool CheckForCorrectHardDiskWriteCacheSettings()
        {
            // These three flags accumulate over every registry entry and are never reset, so a
            // single mismatch on any checked entry decides the result.
            bool foundDisablingRegistryEntryKeyForDrive = false;
            bool foundProtectedFlagForDrive = false;
            bool foundAnyMismatches = false;
            // Collects FriendlyNames of registry entries that matched no selected drive; they are
            // only reported in the finally block.
            var unmatchedDrives = new List<string>();

            var scsiRegistryKey = @"SYSTEM\CurrentControlSet\Enum\SCSI";
            var deviceParameterSubKeyName = "Device Parameters";
            var targetKeyName = "Disk";
            var friendlyNameKey = "FriendlyName";
            var cacheDisabledSetting = "UserWriteCacheSetting";
            var powerIsProtectedKey = "CacheIsPowerProtected";

            // This is cleared only when WMI reports no drives at all. In that case every SCSI
            // entry with a FriendlyName is checked instead of only the matched ones.
            bool useMediaTypeForDriveSelection = true;
            var detectedDrives = GetActiveDiskDriveInfo();
            Log.Write("Active drives detected:\n" + String.Join("\n", detectedDrives.Select(ad => ad.Item1 + " (" + ad.Item2 + ")")));
            // Item1 is the WMI Caption and Item2 the MediaType; only captions are kept, for an
            // exact, case-sensitive comparison with FriendlyName.
            var drives = detectedDrives.Where(ad => ad.Item2 == "Fixed hard disk media").Select(ad => ad.Item1).ToList();
            if (drives.Count == 0)
            {
                Log.Write(Log.Type.Warning, "Did not find any active drives with MediaType = 'Fixed hard disk media'.  Using all detected drives.");
                // Falls back to every detected drive, whatever its media type, before giving up on
                // drive matching altogether.
                drives = detectedDrives.Select(ad => ad.Item1).ToList();
            }
            if (drives.Count == 0)
            {
                useMediaTypeForDriveSelection = false;
                Log.Write(Log.Type.Warning, "Did not find any active drives at all.  Will check all existing registry entries for cache settings.");
            }
            try
            {
                // All keys below are opened read-only from the 64-bit view of HKLM, and each is
                // disposed by its using block.
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey scsiKey = localKey.OpenSubKey(scsiRegistryKey, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (scsiKey == null)
                        {
                            Log.Write(Log.Type.Error, "Expected registry key " + scsiRegistryKey + " not found");
                            // A missing SCSI root key fails the check outright, while the finally
                            // block still runs.
                            return false;
                        }
                        string[] subKeyNames1 = scsiKey.GetSubKeyNames();

                        // Two levels are walked: each child of the SCSI key, then each of that
                        // child's children, where the per-device values live.
                        foreach (string name in subKeyNames1)
                        {
                            using (RegistryKey targetSubKey1 = scsiKey.OpenSubKey(name, RegistryKeyPermissionCheck.ReadSubTree))
                            {
                                if (targetSubKey1 == null)
                                {
                                    Log.Write(Log.Type.Warning, "Could not open registry sub key " + name);
                                    continue;
                                }
                                string[] subKeyNames = targetSubKey1.GetSubKeyNames();
                                foreach (string subName in subKeyNames)
                                {
                                    using (RegistryKey targetKey = targetSubKey1.OpenSubKey(subName, RegistryKeyPermissionCheck.ReadSubTree))
                                    {
                                        if (targetKey == null)
                                        {
                                            Log.Write(Log.Type.Warning, "Could not open " + subName + " key in " + name +
                                                "\nAssuming permissions issue or unexpected/malformed entry and skipping check");
                                            continue;
                                        }
                                        else
                                        {
                                            var val = targetKey.GetValue(friendlyNameKey);
                                            if (val == null)
                                            {
                                                Log.Write(Log.Type.Warning, "Expected " + friendlyNameKey + " key not found in " + name + "/" + subName +
                                                    "\nAssuming stale registry entry or external device and skipping check");
                                                continue;
                                            }
                                            if (useMediaTypeForDriveSelection)
                                            {
                                                var friendlyName = val.ToString();
                                                // FirstOrDefault gives null when nothing matches.
                                                // Such an entry is recorded and skipped without
                                                // touching any flag.
                                                if (drives.FirstOrDefault(td => td == friendlyName) == null)
                                                {
                                                    unmatchedDrives.Add(friendlyName);
                                                    continue;
                                                }
                                            }
                                        }
                                        // Reached only with a non-null targetKey that passed the
                                        // FriendlyName checks above.
                                        using (RegistryKey deviceParameterSubKey = targetKey.OpenSubKey(deviceParameterSubKeyName, RegistryKeyPermissionCheck.ReadSubTree))
                                        {
                                            if (deviceParameterSubKey == null)
                                            {
                                                Log.Write(Log.Type.Warning, "Expected " + deviceParameterSubKeyName + " key not found in " + name + "/" + subName);
                                                continue;
                                            }
                                            using (RegistryKey targetKey1 = deviceParameterSubKey.OpenSubKey(targetKeyName, RegistryKeyPermissionCheck.ReadSubTree))
                                            {
                                                // A missing Disk key is logged and skipped; it
                                                // neither sets a found flag nor counts as a
                                                // mismatch.
                                                if (targetKey1 == null)
                                                {
                                                    Log.Write(Log.Type.Warning, "Assuming hard drive disk caching has not been disabled.\n"
                                                        + "Missing '" + targetKeyName + "' sub key under " + scsiRegistryKey + "/" + name + "/" + subName + "/" + deviceParameterSubKeyName);
                                                    continue;
                                                }
                                                else
                                                {
                                                    // GetValue returns null for an absent value, and the
                                                    // nullable cast keeps it null. Null is not equal to
                                                    // 0, so it counts as a mismatch. A value stored as
                                                    // something other than an int makes the cast throw,
                                                    // and that exception leaves the method after the
                                                    // finally block runs.
                                                    var cacheSetting = (int?)targetKey1.GetValue(cacheDisabledSetting);
                                                    if (cacheSetting == 0)
                                                    {
                                                        foundDisablingRegistryEntryKeyForDrive = true;
                                                        Log.Write("Confirmed hard drive disk caching is DISABLED for " + name + "/" + subName);
                                                    }
                                                    else
                                                    {
                                                        foundAnyMismatches = true;
                                                        Log.Write(Log.Type.Warning, "Hard drive disk caching is unexpectedly ENABLED for " + name + "/" + subName +
                                                            ".  Expected " + cacheDisabledSetting + " key value setting of 0");
                                                    };
                                                    // Checked independently of the cache value, so one
                                                    // entry can confirm one setting and fail the other.
                                                    var powerSetting = (int?)targetKey1.GetValue(powerIsProtectedKey);
                                                    if (powerSetting == 0)
                                                    {
                                                        foundProtectedFlagForDrive = true;
                                                        Log.Write("Confirmed hard drive disk caching power option for " + name + "/" + subName);
                                                    }
                                                    else
                                                    {
                                                        foundAnyMismatches = true;
                                                        Log.Write(Log.Type.Warning, "Hard drive disk caching power option is unexpected value for " + name + "/" + subName +
                                                            ".  Expected " + powerIsProtectedKey + " key value setting of 0");
                                                    };
                                                }
                                            }
                                        }
                                    }
                                }
                            };
                        }
                    };
                }
            }
            finally
            {
                // Runs on every exit path, including the early return and any exception, so
                // skipped entries are still reported.
                if (unmatchedDrives.Count > 0)
                {
                    Log.Write("Assuming stale registry entry or external drive and skipping check for entries with no active drive match:\n" + String.Join(",", unmatchedDrives));
                }
            }
            // Both settings must have been confirmed on some entry before the mismatch flag is
            // consulted; otherwise the check fails.
            if (foundDisablingRegistryEntryKeyForDrive == true && foundProtectedFlagForDrive == true)
            {
                return !foundAnyMismatches;
            }
            return false;
        }
        /// <summary>
        /// Queries WMI for each disk drive's Caption and MediaType. Any exception, including a null
        /// property whose ToString call fails, is logged and ends the loop. The drives collected up
        /// to that point are still returned, possibly none.
        /// </summary>
        private static List<(string,string)> GetActiveDiskDriveInfo()
        {
            var techDrives = new List<(string,string)>();
            try
            {
                var searcher = new ManagementObjectSearcher("Select Caption, MediaType from Win32_DiskDrive");
                foreach (var drive in searcher.Get().Cast<ManagementObject>())
                {
                    techDrives.Add((drive["Caption"].ToString(), drive["MediaType"].ToString()));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return techDrives;
        }
    }
}

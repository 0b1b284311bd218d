/*
 * Implements IFileGetter for two uses of FileGetter.ExecuteGetter. LicenseGetter reads a license
 * lazily: the first LicenseInfo access runs the getter, ProcessStream deserializes the XML and
 * keeps it only when its signature verifies, and ForceGetFromService reruns with a forced
 * download. UpdateFileGetter always downloads a software update, choosing the service call by file
 * type, and only saves it. CheckForUpdateCompatibility separately compares two version strings.
 */
using System.IO;
using System.Xml.Serialization;
using Common;
using GuiShared.ServiceInterface;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.FileManagement
{
    public class LicenseGetter : IFileGetter
    {
        public IStreamingInfo StreamInfo { get; }
        public WcfFileTransferRequest FileInfo { get; internal set; }
        public bool ExtractFromZip { get; }
        public bool ForceServiceUpdate { get; private set; }

        public bool LocalSaveOverride { get; }
        /// <summary>
        /// Tells whether the most recent license read or forced fetch went to the service.
        /// </summary>
        public bool DownloadedFromService { get; private set; } = false;

        private LicenseInfo mLicenseInfo;
        public LicenseInfo LicenseInfo
        {
            get
            {
                // Reset on each read, so a cached answer reports false. A license that failed
                // verification stays null, so the next read runs the getter again.
                DownloadedFromService = false;
                if (mLicenseInfo == null)
                {
                    DownloadedFromService = FileGetter.ExecuteGetter(this);
                }
                return mLicenseInfo;
            }
        }

        /// <summary>
        /// Will force the settings to be pulled from service (ensuing this is engineering mode, otherwise will throw exception for unauthorized)
        /// </summary>
        public LicenseInfo ForceGetFromService()
        {
            bool origForce = ForceServiceUpdate;
            // The flag is restored after the fetch, so later LicenseInfo reads keep the behaviour
            // chosen in the constructor.
            ForceServiceUpdate = true;
            DownloadedFromService = FileGetter.ExecuteGetter(this);
            ForceServiceUpdate = origForce;
            return mLicenseInfo;
        }

        public LicenseGetter(IStreamingInfo streamInfo, GuiTypes guiType)
        {
            StreamInfo = streamInfo;
            switch (guiType)
            {
                // The admin client always downloads and never writes the license to disk; the
                // device-style clients try the local copy first and save what they download.
                case GuiTypes.AdminClient:
                    ForceServiceUpdate = true;
                    LocalSaveOverride = true;
                    break;
                case GuiTypes.Device:
                case GuiTypes.ToolCrib:
                case GuiTypes.LockerHub:
                case GuiTypes.Portal:
                case GuiTypes.RotaryTambour:
                case GuiTypes.KeylessEntry:
                    ForceServiceUpdate = false;
                    LocalSaveOverride = false;
                    break;
                case GuiTypes.ServiceConfig:
                    // ServiceConfig is refused, and any value not listed throws
                    // NotImplementedException.
                    throw new System.NotSupportedException(guiType.ToString());
                default:
                    throw new System.NotImplementedException();
            }

            FileInfo = new WcfFileTransferRequest() 
            {
                Type = FileTypes.LicenseFile
            };
        }

        /// <summary>
        /// Returning null makes ExecuteGetter fall back to StreamInfo.PullFileFromService with
        /// FileInfo.
        /// </summary>
        public Stream GetStream()
        {
            
            return null;  // We wouldn't have overwritten license settings from service.
        }

        public void ProcessStream(Stream theStream)
        {
            // Rewinds so deserializing starts at the first byte, whatever position the caller
            // left.
            theStream.Seek(0, SeekOrigin.Begin);

            XmlSerializer serializer = new XmlSerializer(typeof(LicenseInfo));
            LicenseInfo licenseInfo = (LicenseInfo)serializer.Deserialize(theStream);
            // An unverified license is dropped, which leaves LicenseInfo null instead of throwing.
            if (LicensingHelper.VerifyLicenseSignature(licenseInfo))
            {
                mLicenseInfo = licenseInfo;
            }
            else
            {
                Log.Write("Invalid license");
                mLicenseInfo = null;
            }
        }

        public void Cleanup()
        {
            // Nothing to do since ProcessStream didn't save anything
        }
    }

    public class UpdateFileGetter : IFileGetter
    {
        public IStreamingInfo StreamInfo { get; }
        public WcfFileTransferRequest FileInfo { get; internal set; }
        public bool ExtractFromZip { get; }
        public bool ForceServiceUpdate { get; } = true;
        public bool LocalSaveOverride { get; }

        /// <summary>
        /// Checks that the version strings are well formed, that the major version is not downgraded and that the minimum supported version is met.
        /// </summary>
        public static ConditionInfo CheckForUpdateCompatibility(string oldVersion, string newVersion, IDisplayManagerBase info)
        {
            string GetDetailsBase()
            {
                return oldVersion + " => " + newVersion;
            }

            // Both versions need exactly four dot-separated parts, and the first three of each
            // must parse as integers. A parse failure is caught below and reported as
            // ExceptionEncountered.
            try
            {
                string[] oldParts = oldVersion.Split('.');
                string[] newParts = newVersion.Split('.');

                if (oldParts.Length != newParts.Length || oldParts.Length != 4)
                {
                    return new ConditionInfo(ConditionCodes.VersionStringNotFormattedCorrectly, ConditionLocations.UpdateToFileVersionString, GetDetailsBase());
                }

                int oldMajor = int.Parse(oldParts[0]);
                // This way major version changes can also include minor and build version changes
                int.Parse(oldParts[1]);
                int.Parse(oldParts[2]);
                int newMajor = int.Parse(newParts[0]);
                int newMinor = int.Parse(newParts[1]);
                int newBuild = int.Parse(newParts[2]);
                if (oldMajor > newMajor)
                {
                    return new ConditionInfo(ConditionCodes.DowngradePreviousMajorVersion, ConditionLocations.UpdateToFileMajorVersion, $"{GetDetailsBase()}\nCannot downgrade major version");
                }

                // The minimum applies only to the LockerHub application type when the GUI is not
                // the LockerHub GUI.
                if (info.ApplicationType == ApplicationTypes.LockerHub)
                {
                    if (info.GuiType != GuiTypes.LockerHub)
                    {
                        // Minimum of v9.15.1
                        bool isValid = true;
                        // Traced on the new version: 9.15.0 fails on the build, 9.14.9 fails on
                        // the minor, 8.x fails on the major, and 9.15.1, 9.16.0 and 10.0.0 pass.
                        if (newMajor == 9)
                        {
                            if (newMinor == 15)
                            {
                                if (newBuild < 1)
                                {
                                    isValid = false;
                                }
                            }
                            else if (newMinor < 15)
                            {
                                isValid = false;
                            }
                        }
                        else if (newMajor < 9)
                        {
                            isValid = false;
                        }

                        if (!isValid)
                        {
                            return new ConditionInfo(ConditionCodes.DowngradePreviousMajorVersion, ConditionLocations.UpdateToFileMinimumVersion, $"{GetDetailsBase()}\nUnified app minimum supported version: 9.15.1.");
                        }
                    }
                }

                return new ConditionInfo(ConditionCodes.Success, ConditionLocations.UpdateToFileVersionString);
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                return new ConditionInfo(ConditionCodes.ExceptionEncountered, ConditionLocations.UpdateToFileVersionString, GetDetailsBase());
            }
        }

        public UpdateFileGetter(FileTypes type, IStreamingInfo streamInfo)
        {
            // Only types accepted by IsValidSoftwareUpdateType are allowed; GetStream then maps
            // each type to a download call.
            if (!type.IsValidSoftwareUpdateType())
            {
                throw new System.NotSupportedException();
            }
            StreamInfo = streamInfo;
            FileInfo = new WcfFileTransferRequest()
            {
                Type = type
            };
        }

        public void Execute()
        {
            Log.Write($"Retrieving update file type {FileInfo.Type}");
            // The returned flag is ignored. With ForceServiceUpdate true, the local file is
            // skipped and the download path is taken.
            FileGetter.ExecuteGetter(this);
        }

        public Stream GetStream()
        {
            // Because this getter supplies its own stream, PullFileFromService is not used for
            // updates.
            switch (FileInfo.Type)
            {
                case FileTypes.UpdateAdminClient:
                    return StreamInfo.StreamInterface.DownloadAdminUpdate();
                case FileTypes.UpdateAdminClientLocalUser:
                    return StreamInfo.StreamInterface.DownloadAdminUpdateLocalUser();
                case FileTypes.UpdateDevice:
                    return StreamInfo.StreamInterface.DownloadDeviceUpdate();
                case FileTypes.UpdateToolCrib:
                    return StreamInfo.StreamInterface.DownloadToolCribUpdate();
                case FileTypes.UpdateLockerHub:
                    return StreamInfo.StreamInterface.DownloadKioskUpdate();
                case FileTypes.UpdatePortal:
                    return StreamInfo.StreamInterface.DownloadPortalUpdate();
                case FileTypes.UpdateKeylessEntry:
                    return StreamInfo.StreamInterface.DownloadKeylessEntryUpdate();
                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// No processing is done; the downloaded bytes are only saved, since LocalSaveOverride is
        /// false.
        /// </summary>
        public void ProcessStream(Stream theStream)
        {
        }
        public void Cleanup()
        {
        }
    }
}

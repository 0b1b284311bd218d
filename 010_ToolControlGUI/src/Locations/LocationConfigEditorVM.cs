/*
 * Holds the settings of one location's configuration for editing, and turns them back into a
 * WcfConfig to save. ChangeSelection or CreateNew opens a database connection and calls
 * RefreshDisplay. RefreshDisplay decides whether the location has its own config or inherits one,
 * then RefreshProperties copies that config into backing fields and raises one all-properties
 * notification. Each bound setter calls SetChanged, which sets IsChanged and raises Changed once
 * per load. GetUpdateData reads IsChanged and the current field values, so it gives meaningful
 * data only after a selection has been loaded. Text fields are checked one by one in
 * ValidateProperty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Database;
using Database.Getters;
using Database.Validators;
using GuiShared;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations
{
	/// <summary>
	/// Loaded state lives in the backing fields rather than in a kept WcfConfig. The two kept
	/// configs are only used to swap the display when ConfigIsInherited is toggled.
	/// </summary>
	public class LocationConfigEditorVM
		: AbstractDataErrorInfoProvider, IObjectEditorSubUI, IDisposable, ILocationChildEditor
	{
		/// <summary>
		/// Id a location has before it is first saved (as in LocationInfoEditorVM).
		/// </summary>
		private const int NewRecordId = -1;

		/// <summary>
		/// Supplies the connection string for every database connection this editor opens.
		/// </summary>
		private readonly IDisplayManagerInfo mInfo;
		/// <summary>
		/// Id of the location being edited, or NewRecordId for an unsaved one. It is written into
		/// the saved config and into every ValidationError.
		/// </summary>
		private int mSelectedLocationId = -1;
		/// <summary>
		/// Id of the "(Off)" entry that RebootDayTimeSetup adds to RebootDayOptions.
		/// RefreshProperties maps a null reboot day to this entry.
		/// </summary>
		private const int mRebootOffDayId = -1;
		#region Config Properties

		/// <summary>
		/// Raised only on the first change after a load, because SetChanged checks IsChanged first.
		/// </summary>
		public event Action Changed;
		public event Action ConflictingUpdate;

		/// <summary>
		/// RebootDayOptions must be filled before any RefreshProperties call, since that method
		/// looks up the reboot day with First. The scan source filter gets SetChanged, so edits
		/// made in it also mark this editor as changed.
		/// </summary>
		public LocationConfigEditorVM(IDisplayManagerInfo info)
		{
			mInfo = info;
			RebootDayTimeSetup();
			UserScanSourcesFilter = new UserScanSourcesFilterVM(info, SetChanged, new List<UserScanSources>() { UserScanSources.RfIdeasBadgeReader });
		}

		/// <summary>
		/// RefreshDisplay resets this to false on every load, without raising Changed.
		/// </summary>
		public bool IsChanged { get; set; }

		public void Dispose()
		{
		}

		/// <summary>
		/// Returns null when nothing changed. It throws when validation errors exist, and returns a
		/// record with only LocationId and Delete set when the config is inherited. Otherwise it
		/// builds a full config from the fields. The text fields go through int.Parse, and the
		/// admin timeout is converted from minutes to seconds (for example, "15" becomes 900).
		/// LocalFileServerId, LockAtDrawerOpenTimeout and VerifyRequires2ndBadge are always written
		/// as fixed values, whatever was loaded.
		/// </summary>
		public WcfConfig GetUpdateData()
		{
			WcfConfig retVal = null;
			if (IsChanged)
			{
				if (HasValidationErrors())
				{
					throw new ToolControlValidationException(ConditionLocations.ConfigID, GetValidationErrors());
				}


				// When the location uses the inherited config, only a delete request for this
				// location's own config is sent.
				if (mConfigIsInherited)
				{
					retVal = new WcfConfig() { LocationId = mSelectedLocationId, Delete = true };
				}
				else
				{
					// The serialized options carry only the badge scan sources that the filter has
					// selected for exclusion.
					var options = new ConfigOptions() { ExcludedFromEmployeeBadgeScan = UserScanSourcesFilter.GetSelectedSources() };
					var serializedOptions = WcfConfig.SerializeOptions(options);

					retVal = new WcfConfig()
					{
						Delete = false,
						LocationId = mSelectedLocationId,
						OptionsSerialized = serializedOptions,
						Language = mDefaultLanguage,
						InactivityTimeoutSeconds = int.Parse(mInactivityTimeoutText),
						KeylessEntryInactivityTimeoutSeconds = int.Parse(mKeylessEntryInactivityTimeoutText),
						DrawerOpenTimeoutSeconds = int.Parse(mDrawerOpenTimeoutText),
						CribSessionTimeoutSeconds = int.Parse(mCribSessionTimeoutText),
						AdminSessionTimeoutSeconds = int.Parse(mAdminSessionTimeoutText_Minutes) * 60,
						PortalSessionTimeoutSeconds = int.Parse(mPortalSessionTimeoutText),
						ReturnOthersToolPrompt = mReturnOthersToolPrompt,
						CompleteDrawerOpenForce = mCompleteDrawerOpenForce,
						WorkOrderEntryEnabled = mWorkOrderEntryEnabled,
						ArchiveImageQuality = int.Parse(mArchiveImageQuality),
						ArchiveImageOpenSaved = mArchiveImageOpenSaved,
						ArchiveImageCloseSaved = mArchiveImageCloseSaved,
						AudioAlertLevel = SelectedAudioAlertLevel,

						LocalFileServerId = null,
						LockAtDrawerOpenTimeout = false,
						LogOutAlertWarning = LogoutAlertWarning ? 1 : 0,
						VerifyRequires2ndBadge = false,
						RequireEmployeeSignature = mRequireEmployeeSignature,
						IssuedToolLockOut = mSelectedIssuedToolLockOut,
						CompleteCribSessionOnBadgeScan = mCompleteCribSessionOnBadgeScan,
						RequireKitLocationInspection = mRequireKitLocationInspection,
						WorkLocationPromptOptions = mSelectedWorkLocationPromptOption,
						ToolCribNoAttendantSessions = mToolCribNoAttendantSessions,
						LockerHubAllowMultiSelectReturn = mLockerHubAllowMultiSelectReturn,
						ToolScanActions = mToolScanActionOptions,
						ToolConfirms = mToolConfirmOptions,
						RebootDayTimeMinutes = RebootDayTimeMinutes,
						WorkOrderUiOption = mSelectedWorkOrderUiOption,
						ZoomIdEnabled = mZoomIdEnabled,
						TambourImage = TambourImageModesHelpers.GenerateTambourImageMode(mRotaryTambourBeforeSingle, mRotaryTambourAfterSingle),
					};
				}
			}
			return retVal;
		}

		/// <summary>
		/// The device types are derived from every device's serial number. They are probed only
		/// while mShowRotaryTambourOptions is still null, which means once per instance.
		/// NewRecordId is passed as the home location because an existing location never uses it.
		/// If no location has this id, RefreshDisplay does nothing and the previous display stays.
		/// </summary>
		public void ChangeSelection(int id, bool[] permissions)
		{
			using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				conn.Open();
				if (mShowRotaryTambourOptions == null)
				{
					List<LocationTypes> deviceTypes = new WcfDeviceGetter(conn).GetAll().Select(d => SerialNumberValidator.GetDeviceInfoFromSerialNumber(d.SerialNumber).Type).Distinct().ToList();
					ShowRotaryTambourOptions = deviceTypes.Any(dt => dt == LocationTypes.RotaryTambour);
					ShowKeylessEntryOptions = deviceTypes.Any(dt => dt == LocationTypes.KeylessEntry);
				}

				WcfLocation selected = new WcfLocationGetter(conn).GetByPrimaryKey(id);
				RefreshDisplay(selected, conn, permissions, NewRecordId);
			}
		}

		#endregion Config Properties

		#region UI Bound Methods

		/// <summary>
		/// Only the change from false to true raises Changed, so listeners hear once per loaded
		/// selection.
		/// </summary>
		private void SetChanged()
		{
			if (!IsChanged)
			{
				IsChanged = true;
				Changed?.Invoke();
			}
		}

		#endregion
		#region IObjectStackSubUI Implementation

		/// <summary>
		/// This overload is not supported because a new location here needs a type. Use the
		/// overload that takes LocationTypes.
		/// </summary>
		public void CreateNew(int homeLocationId, bool[] permissions)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Builds an unsaved location with Id NewRecordId and shows the config that applies to
		/// homeLocationId. Because that config's LocationId differs from NewRecordId, the editor
		/// starts in inherited mode.
		/// </summary>
		public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
		{
			using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				conn.Open();
				WcfLocation loc = new WcfLocation(type) { Id = NewRecordId };
				RefreshDisplay(loc, conn, permissions, homeLocationId);
			}
		}

		#endregion

		#region UI Bound Properties
		#region Inherit Sub-Menu

		private bool mConfigIsInherited = false;
		/// <summary>
		/// Toggling this swaps the displayed fields between the inherited config and the location's
		/// own one. When the location has no own config (mInitialConfig is null), turning
		/// inheritance off keeps the inherited values as a starting point. CanEditInfo is notified
		/// too, because it depends on this flag.
		/// </summary>
		public bool ConfigIsInherited
		{
			get { return mConfigIsInherited; }
			set
			{
				if (mConfigIsInherited != value)
				{
					mConfigIsInherited = value;
					SetChanged();
					if (value) //'true' => new selection should be "Use Inherited - Yes".  Load to UI controls the inherited config
					{
						if (mInheritedConfig != null)
						{
							RefreshProperties(mInheritedConfig);
						}
					}
					else //'false' => the user is asking to make a choice.  Load to UI controls the config entered for the location
					{
						if (mInitialConfig != null)
						{
							RefreshProperties(mInitialConfig);
						}
					}
					OnPropertyChanged(nameof(ConfigIsInherited));
					OnPropertyChanged(nameof(CanEditInfo));
				}
			}
		}

		/// <summary>
		/// Set in RefreshDisplay before RefreshProperties. It therefore reaches the UI through the
		/// all-properties notification rather than its own.
		/// </summary>
		public string InheritedFromLocationName { get; set; }

		#endregion

		public bool CanEditInfo
		{
			get { return (mHasEditPermissions && !mConfigIsInherited); }
		}

		/// <summary>
		/// RefreshDisplay sets this through SetPermissions. It is false for the root location and
		/// for users without edit permission.
		/// </summary>
		public bool CanRemoveConfig
		{
			get { return mCanRemoveConfig; }
			set
			{
				mCanRemoveConfig = value;
				OnPropertyChanged(nameof(CanRemoveConfig));
			}
		}

		public UserScanSourcesFilterVM UserScanSourcesFilter { get; }

		private bool mHasEditPermissions = false;

		/// <summary>
		/// Maps a location type to the permission whose entry in the permissions array allows
		/// editing its config. Any type not listed throws, so a new LocationTypes value must be
		/// added here before such a location can be loaded.
		/// </summary>
		public static Permissions GetHasEditPermissions(LocationTypes locType)
		{
			switch (locType)
			{
				case LocationTypes.OrgLocation:
					return Permissions.EditCompanyConfiguration;
				case LocationTypes.OpticalToolBox:
				case LocationTypes.KeylessEntry:
				case LocationTypes.RotaryTambour:
				case LocationTypes.WorkLocation:
				case LocationTypes.LockerHub:
				case LocationTypes.Portal:
				case LocationTypes.RfidCabinet:
				case LocationTypes.ToolCribSub:
					return Permissions.EditWorkArea;
				case LocationTypes.ToolCrib:
					return Permissions.EditToolCrib;
				default:
					throw new NotImplementedException($"Location type {locType} not implemented");
			}
		}

		private void SetPermissions(WcfLocation location, bool[] permissions)
		{
			// The permissions array is indexed by the Permissions enum value. It must therefore be
			// long enough for the largest permission returned above.
			mHasEditPermissions = permissions[(int)GetHasEditPermissions(location.LocationType)];
            CanRemoveConfig = location.Id != EventLog.ROOT_LOCATION_ID && mHasEditPermissions;
		}

		private bool mCanRemoveConfig = false;
		#endregion
		#region Refresh Implementation

		/// <summary>
		/// The location's own config, or null when its config is inherited.
		/// </summary>
		private WcfConfig mInitialConfig = null;
		/// <summary>
		/// The config that applies when the location has no own config. It is null when none is
		/// found.
		/// </summary>
		private WcfConfig mInheritedConfig = null;

		private Languages mDefaultLanguage;
		private AudioAlertLevel mSelectedAudioAlertLevel;
		private string mInactivityTimeoutText;
		private string mKeylessEntryInactivityTimeoutText;
		private bool mInactivityTimeoutEnabled;
		/// <summary>
		/// Text restored when the timeout is re-enabled. Starting at the validator's minimum means
		/// that enabling a timeout loaded as 0 gives the minimum instead of 0.
		/// </summary>
		private string mPreviousInactivityTimeoutText = WcfConfigValidator.MIN_INACTIVITY_TIMEOUT_SECONDS.ToString();
		private bool mKeylessEntryInactivityTimeoutEnabled;
		private string mPreviousKeylessEntryInactivityTimeoutText = WcfConfigValidator.MIN_INACTIVITY_TIMEOUT_SECONDS.ToString();
		private string mDrawerOpenTimeoutText;
		private string mCribSessionTimeoutText;
		/// <summary>
		/// Kept in minutes, while the config stores seconds. See RefreshProperties and
		/// GetUpdateData.
		/// </summary>
		private string mAdminSessionTimeoutText_Minutes;
		private string mPortalSessionTimeoutText;
		private string mArchiveImageQuality;
		private bool mReturnOthersToolPrompt;
		private bool mRequireEmployeeSignature;
		private bool mCompleteDrawerOpenForce;
		private bool mWorkOrderEntryEnabled;
		private bool mArchiveImageOpenSaved, mArchiveImageCloseSaved, mLogoutAlertWarning;
		private IssuedToolLockOutMode mSelectedIssuedToolLockOut;
		private bool mCompleteCribSessionOnBadgeScan;
		private bool mRequireKitLocationInspection;
		private WorkLocationPromptOptions mSelectedWorkLocationPromptOption;
		private NameId mRebootDay;
		private TimeSpan mRebootTime;
		private bool mToolCribNoAttendantSessions;
		private bool mLockerHubAllowMultiSelectReturn;
		private ToolScanActionOptions mToolScanActionOptions;
		private ToolConfirmOptions mToolConfirmOptions;
		private WorkOrderUiOptions mSelectedWorkOrderUiOption;
		private bool mZoomIdEnabled;

		/// <summary>
		/// refreshLocation picks whose applied config to read. For an unsaved location under home
		/// location 12, the config applied to 12 is read. The config counts as inherited when its
		/// LocationId differs from the location's Id. For a location with its own config, the
		/// config applied to its parent is also read, so that switching to inherited can display
		/// it. When no parent is found, NewRecordId is queried, and a null result makes the name
		/// fall back to the location's own name.
		/// </summary>
		private void RefreshDisplay(WcfLocation location, DbConnection dbConnection, bool[] permissions, int homeLocationId)
		{
			if (location != null)
			{
				SetPermissions(location, permissions);
				WcfLocationGetter locationGetter = new WcfLocationGetter(dbConnection);
				WcfConfigGetter configGetter = new WcfConfigGetter(dbConnection);

				int refreshLocation = (location.Id == NewRecordId) 
					? homeLocationId : location.Id;

				// mConfigIsInherited is assigned to its field below rather than through the
				// property, so loading neither calls SetChanged nor swaps configs.
				IsChanged = false;
				mSelectedLocationId = location.Id;

				WcfConfig config = configGetter.GetAppliedConfigForLocationId(refreshLocation);

				if (config == null)
				{
					// When nothing applies, a default WcfConfig still gives every field a value.
					config = new WcfConfig();
				}

				mConfigIsInherited = (config.LocationId != location.Id);
				if (mConfigIsInherited)
				{
					InheritedFromLocationName = locationGetter.GetByPrimaryKey(config.LocationId)?.DisplayName;
					mInitialConfig = null;
					mInheritedConfig = config;
				}
				else
				{
					mInitialConfig = config;
					int inheritedConfigLocation = locationGetter.GetByChildLocationId(config.LocationId)?.Id ?? NewRecordId;
					mInheritedConfig = configGetter.GetAppliedConfigForLocationId(inheritedConfigLocation);
					if (mInheritedConfig != null)
					{ 
                        InheritedFromLocationName = locationGetter.GetByPrimaryKey(mInheritedConfig.LocationId)?.DisplayName
                            ??  location.DisplayName; 
                    }
                    else
                    {
                        InheritedFromLocationName = location.DisplayName;
                    }
                }

				RefreshProperties(config);
                // Clears errors left from the previous selection, so they do not block saving the
                // new one.
                ClearValidationErrors();
            }
		}
        /// <summary>
        /// Writes the backing fields directly instead of using the setters, so loading does not
        /// mark the editor changed. A null argument leaves everything as it was.
        /// </summary>
        private void RefreshProperties(WcfConfig newSelection)
		{
			if (newSelection != null)
			{
                // Null options or a null source list give an empty preselection.
                UserScanSourcesFilter.Preselect(newSelection.Options?.ExcludedFromEmployeeBadgeScan?.Select(src => (int)src).ToList()
                                            ?? new List<int>(0));

                mDefaultLanguage = newSelection.Language;
				mInactivityTimeoutText = newSelection.InactivityTimeoutSeconds.ToString();
				mKeylessEntryInactivityTimeoutText = newSelection.KeylessEntryInactivityTimeoutSeconds.ToString();
				// A stored timeout of 0 means the timeout is disabled.
				mInactivityTimeoutEnabled = newSelection.InactivityTimeoutSeconds != 0;
				mKeylessEntryInactivityTimeoutEnabled = newSelection.KeylessEntryInactivityTimeoutSeconds != 0;
				mDrawerOpenTimeoutText = newSelection.DrawerOpenTimeoutSeconds.ToString();
				mCribSessionTimeoutText = newSelection.CribSessionTimeoutSeconds.ToString();
				// Seconds are shown as whole minutes, rounded down. For example, 150 seconds shows
				// as "2", and a later save writes 120.
				mAdminSessionTimeoutText_Minutes = Math.Floor((decimal)newSelection.AdminSessionTimeoutSeconds / 60).ToString();
				mPortalSessionTimeoutText = newSelection.PortalSessionTimeoutSeconds.ToString();
				mReturnOthersToolPrompt = newSelection.ReturnOthersToolPrompt;
				mCompleteDrawerOpenForce = newSelection.CompleteDrawerOpenForce;
				mWorkOrderEntryEnabled = newSelection.WorkOrderEntryEnabled;
				mArchiveImageQuality = newSelection.ArchiveImageQuality.ToString();
				mArchiveImageOpenSaved = newSelection.ArchiveImageOpenSaved;
				mArchiveImageCloseSaved = newSelection.ArchiveImageCloseSaved;
				mLogoutAlertWarning = newSelection.LogOutAlertWarning != 0;
				mSelectedAudioAlertLevel = newSelection.AudioAlertLevel;
				mRequireEmployeeSignature = newSelection.RequireEmployeeSignature;
				mSelectedIssuedToolLockOut = newSelection.IssuedToolLockOut;
				mCompleteCribSessionOnBadgeScan = newSelection.CompleteCribSessionOnBadgeScan;
				mRequireKitLocationInspection = newSelection.RequireKitLocationInspection;
				mSelectedWorkLocationPromptOption = newSelection.WorkLocationPromptOptions;
				mToolCribNoAttendantSessions = newSelection.ToolCribNoAttendantSessions;
				mLockerHubAllowMultiSelectReturn = newSelection.LockerHubAllowMultiSelectReturn;
				mToolScanActionOptions = newSelection.ToolScanActions;
				mToolConfirmOptions = newSelection.ToolConfirms;
                mSelectedWorkOrderUiOption = newSelection.WorkOrderUiOption;
				mZoomIdEnabled = newSelection.ZoomIdEnabled;

				(int? dayOfWeek, TimeSpan time) = WcfConfig.RebootMinutesToDayTime(newSelection.RebootDayTimeMinutes);
				// First throws if the decoded day is neither one of the seven day ids nor the Off
				// id.
				mRebootDay = RebootDayOptions.First(d => d.Id == (dayOfWeek ?? mRebootOffDayId));
				mRebootTime = time;

				(bool before, bool after) = TambourImageModesHelpers.DeconstructTamboutImageMode(newSelection.TambourImage);
				mRotaryTambourBeforeSingle = before;
				mRotaryTambourAfterSingle = after;

				// An empty property name tells listeners that all properties changed, which covers
				// every field set above.
				OnPropertyChanged(String.Empty);
			}
		}
		#region UI Properties
		#region General
		/// <summary>
		/// Like most setters below, this one ignores an unchanged value, so re-selecting the same
		/// value does not mark the editor changed.
		/// </summary>
		public Languages DefaultLanguage
		{
			get { return mDefaultLanguage; }
			set
			{
				if (mDefaultLanguage != value)
				{
					mDefaultLanguage = value;
					SetChanged();
					OnPropertyChanged(nameof(DefaultLanguage));
				}
			}
		}

		public AudioAlertLevel SelectedAudioAlertLevel
		{
			get { return mSelectedAudioAlertLevel; }
			set
			{
				if (mSelectedAudioAlertLevel != value)
				{
					mSelectedAudioAlertLevel = value;
					SetChanged();
					OnPropertyChanged(nameof(SelectedAudioAlertLevel));
				}
			}
		}

		public string InactivityTimeoutText
		{
			get { return mInactivityTimeoutText; }
			set
			{
				if (mInactivityTimeoutText != value)
				{
					mInactivityTimeoutText = value;
					SetChanged();
					OnPropertyChanged(nameof(InactivityTimeoutText));
				}
			}
		}

		public string KeylessEntryInactivityTimeoutText
		{
			get { return mKeylessEntryInactivityTimeoutText; }
			set
			{
				if (mKeylessEntryInactivityTimeoutText != value)
				{
					mKeylessEntryInactivityTimeoutText = value;
					SetChanged();
					OnPropertyChanged(nameof(KeylessEntryInactivityTimeoutText));
				}
			}
		}

		/// <summary>
		/// Disabling stores the current text and sets the text to "0". Enabling restores the stored
		/// text. For example, "120" disabled gives "0" with "120" remembered, and enabling again
		/// gives "120". The text is set through its property, so that field also notifies and marks
		/// the editor changed.
		/// </summary>
		public bool InactivityTimeoutEnabled
		{
			get
			{
				return mInactivityTimeoutEnabled;
			}
			set
			{
				if (mInactivityTimeoutEnabled != value)
				{
					mInactivityTimeoutEnabled = value;
					if (value)
					{
						InactivityTimeoutText = mPreviousInactivityTimeoutText;
					}
					else
					{
						mPreviousInactivityTimeoutText = mInactivityTimeoutText;
						InactivityTimeoutText = 0.ToString();
					}
					SetChanged();
					OnPropertyChanged(nameof(InactivityTimeoutEnabled));
				}
			}
		}

		/// <summary>
		/// Works the same way as InactivityTimeoutEnabled, for the keyless entry timeout and its
		/// own remembered text.
		/// </summary>
		public bool KeylessEntryInactivityTimeoutEnabled
		{
			get
			{
				return mKeylessEntryInactivityTimeoutEnabled;
			}
			set
			{
				if (mKeylessEntryInactivityTimeoutEnabled != value)
				{
					mKeylessEntryInactivityTimeoutEnabled = value;
					if (value)
					{
						KeylessEntryInactivityTimeoutText = mPreviousKeylessEntryInactivityTimeoutText;
					}
					else
					{
						mPreviousKeylessEntryInactivityTimeoutText = mKeylessEntryInactivityTimeoutText;
						KeylessEntryInactivityTimeoutText = 0.ToString();
					}
					SetChanged();
					OnPropertyChanged(nameof(KeylessEntryInactivityTimeoutEnabled));
				}
			}
		}

		public string DrawerOpenTimeoutText
		{
			get { return mDrawerOpenTimeoutText; }
			set
			{
				if (mDrawerOpenTimeoutText != value)
				{
					mDrawerOpenTimeoutText = value;
					SetChanged();
					OnPropertyChanged(nameof(DrawerOpenTimeoutText));
				}
			}
		}

		public string CribSessionTimeoutText
		{
			get { return mCribSessionTimeoutText; }
			set
			{
				if (mCribSessionTimeoutText != value)
				{
					mCribSessionTimeoutText = value;
					SetChanged();
					OnPropertyChanged(nameof(CribSessionTimeoutText));
				}
			}
		}

		public string AdminSessionTimeoutText_Minutes
		{
			get { return mAdminSessionTimeoutText_Minutes; }
			set
			{
				if (mAdminSessionTimeoutText_Minutes != value)
				{
					mAdminSessionTimeoutText_Minutes = value;
					SetChanged();
					OnPropertyChanged(nameof(AdminSessionTimeoutText_Minutes));
				}
			}
		}

		public string PortalSessionTimeoutText
		{
			get { return mPortalSessionTimeoutText; }
			set
			{
				if (mPortalSessionTimeoutText != value)
				{
					mPortalSessionTimeoutText = value;
					SetChanged();
					OnPropertyChanged(nameof(PortalSessionTimeoutText));
				}
			}
		}

		public string ArchiveImageQuality
		{
			get { return mArchiveImageQuality; }
			set
			{
				if (mArchiveImageQuality != value)
				{
					mArchiveImageQuality = value;
					SetChanged();
					OnPropertyChanged(nameof(ArchiveImageQuality));
				}
			}
		}

		public bool ReturnOthersToolPrompt
		{
			get { return mReturnOthersToolPrompt; }
			set
			{
				if (mReturnOthersToolPrompt != value)
				{
					mReturnOthersToolPrompt = value;
					SetChanged();
					OnPropertyChanged(nameof(ReturnOthersToolPrompt));
				}
			}
		}

		public bool RequireEmployeeSignature
		{
			get { return mRequireEmployeeSignature; }
			set
			{
				if (mRequireEmployeeSignature != value)
				{
					mRequireEmployeeSignature = value;
					SetChanged();
					OnPropertyChanged(nameof(RequireEmployeeSignature));
				}
			}
		}

		public bool CompleteDrawerOpenForce
		{
			get { return mCompleteDrawerOpenForce; }
			set
			{
				if (mCompleteDrawerOpenForce != value)
				{
					mCompleteDrawerOpenForce = value;
					SetChanged();
					OnPropertyChanged(nameof(CompleteDrawerOpenForce));
				}
			}
		}

		public bool WorkOrderEntryEnabled
		{
			get { return mWorkOrderEntryEnabled; }
			set
			{
				if (mWorkOrderEntryEnabled != value)
				{
					mWorkOrderEntryEnabled = value;
					SetChanged();
					OnPropertyChanged(nameof(WorkOrderEntryEnabled));
				}
			}
		}

		public bool ArchiveImageOpenSaved
		{
			get { return mArchiveImageOpenSaved; }
			set
			{
				if (mArchiveImageOpenSaved != value)
				{
					mArchiveImageOpenSaved = value;
					SetChanged();
					OnPropertyChanged(nameof(ArchiveImageOpenSaved));
				}
			}
		}

		public bool ArchiveImageCloseSaved
		{
			get { return mArchiveImageCloseSaved; }
			set
			{
				if (mArchiveImageCloseSaved != value)
				{
					mArchiveImageCloseSaved = value;
					SetChanged();
					OnPropertyChanged(nameof(ArchiveImageCloseSaved));
				}
			}
		}

		public bool LogoutAlertWarning
		{
			get { return mLogoutAlertWarning; }
			set
			{
				if (mLogoutAlertWarning != value)
				{
					mLogoutAlertWarning = value;
					SetChanged();
					OnPropertyChanged(nameof(LogoutAlertWarning));
				}
			}
		}

		public IssuedToolLockOutMode SelectedIssuedToolLockOut
		{
			get { return mSelectedIssuedToolLockOut; }
			set
			{
				if (mSelectedIssuedToolLockOut != value)
				{
					mSelectedIssuedToolLockOut = value;
					SetChanged();
					OnPropertyChanged(nameof(SelectedIssuedToolLockOut));
				}
			}
		}

		public bool CompleteCribSessionOnBadgeScan
		{
			get { return mCompleteCribSessionOnBadgeScan; }
			set
			{
				if (mCompleteCribSessionOnBadgeScan != value)
				{
					mCompleteCribSessionOnBadgeScan = value;
					SetChanged();
					OnPropertyChanged(nameof(CompleteCribSessionOnBadgeScan));
				}
			}
		}

		public bool RequireKitLocationInspection
		{
			get { return mRequireKitLocationInspection; }
			set
			{
				if (mRequireKitLocationInspection != value)
				{
					mRequireKitLocationInspection = value;
					SetChanged();
					OnPropertyChanged(nameof(RequireKitLocationInspection));
				}
			}
		}

		public WorkLocationPromptOptions SelectedWorkLocationPromptOption
		{
			get { return mSelectedWorkLocationPromptOption; }
			set
			{
				if (mSelectedWorkLocationPromptOption != value)
				{
					mSelectedWorkLocationPromptOption = value;
					SetChanged();
					OnPropertyChanged(nameof(SelectedWorkLocationPromptOption));
				}
			}
		}

		

		/// <summary>
		/// The seven days are rotated to start at the culture's first day of the week, and each
		/// keeps its DayOfWeek number as its id. For example, with Monday first (1), the ids run
		/// 1,2,3,4,5,6,0. Names come from AbbreviatedDayNames, which is indexed Sunday-first, so it
		/// matches those ids. "(Off)" is appended last.
		/// </summary>
		private void RebootDayTimeSetup()
		{
			List<NameId> days = Enumerable.Range(0, 7)
				.Select(x => (x + (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek) % 7)
				.Select(d => new NameId(d, CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[d])).ToList();
			days.Add(new NameId(mRebootOffDayId, $"({GUIStrings.Off})"));
			RebootDayOptions = days;
		}

		public List<NameId> RebootDayOptions { get; private set; }

		/// <summary>
		/// There is no equality check here, so assigning the current day still marks the editor
		/// changed. RebootDayTimeMinutes is notified because it is derived from this value.
		/// </summary>
		public NameId RebootDay
		{
			get { return mRebootDay; }
			set
			{
				mRebootDay = value;
				OnPropertyChanged(nameof(RebootDay));
				OnPropertyChanged(nameof(RebootDayTimeMinutes));
				SetChanged();
			}
		}

		/// <summary>
		/// Like RebootDay, this marks the editor changed on every assignment and refreshes the
		/// derived RebootDayTimeMinutes.
		/// </summary>
		public TimeSpan RebootTime
		{
			get { return mRebootTime; }
			set
			{
				mRebootTime = value;
				OnPropertyChanged(nameof(RebootTime));
				OnPropertyChanged(nameof(RebootDayTimeMinutes));
				SetChanged();
			}
		}

		/// <summary>
		/// Combines the selected day id (the Off id included) and the time. GetUpdateData saves
		/// this value.
		/// </summary>
		public int? RebootDayTimeMinutes => WcfConfig.RebootDayTimeToMinutes(RebootDay.Id, RebootTime);

		public bool ToolCribNoAttendantSessions
		{
			get { return mToolCribNoAttendantSessions; }
			set
			{
				if (mToolCribNoAttendantSessions != value)
				{
					mToolCribNoAttendantSessions = value;
					SetChanged();
					OnPropertyChanged(nameof(ToolCribNoAttendantSessions));
				}
			}
		}

		public bool LockerHubAllowMultiSelectReturn
		{
			get { return mLockerHubAllowMultiSelectReturn; }
			set
			{
				if (mLockerHubAllowMultiSelectReturn != value)
				{
					mLockerHubAllowMultiSelectReturn = value;
					SetChanged();
					OnPropertyChanged(nameof(LockerHubAllowMultiSelectReturn));
				}
			}
		}

		/// <summary>
		/// Each flag property sets or clears one bit and leaves the other bits as they are. The
		/// setter marks the editor changed even if the bit already had that state.
		/// </summary>
		public bool ToolScanAction_ToolCrib_TransferTool
		{
			get => mToolScanActionOptions.HasFlag(ToolScanActionOptions.ToolCrib_TransferTool);
			set
			{
				if (value == true)
				{
					mToolScanActionOptions |= ToolScanActionOptions.ToolCrib_TransferTool;
				}
				else
				{
					mToolScanActionOptions &= ~ToolScanActionOptions.ToolCrib_TransferTool;
				}
				SetChanged();
				OnPropertyChanged(nameof(ToolScanAction_ToolCrib_TransferTool));
			}
		}
		public bool ToolScanAction_LockerHub_TransferTool
		{
			get => mToolScanActionOptions.HasFlag(ToolScanActionOptions.LockerHub_TransferTool);
			set
			{
				if (value == true)
				{
					mToolScanActionOptions |= ToolScanActionOptions.LockerHub_TransferTool;
				}
				else
				{
					mToolScanActionOptions &= ~ToolScanActionOptions.LockerHub_TransferTool;
				}
				SetChanged();
				OnPropertyChanged(nameof(ToolScanAction_LockerHub_TransferTool));
			}
		}

		public bool ToolScanAction_LockerHub_ReturnTool
		{
			get => mToolScanActionOptions.HasFlag(ToolScanActionOptions.LockerHub_ReturnTool);
			set
			{
				if (value == true)
				{
					mToolScanActionOptions |= ToolScanActionOptions.LockerHub_ReturnTool;
				}
				else
				{
					mToolScanActionOptions &= ~ToolScanActionOptions.LockerHub_ReturnTool;
				}
				SetChanged();
				OnPropertyChanged(nameof(ToolScanAction_LockerHub_ReturnTool));
			}
		}

		public bool ToolScanAction_LockerHub_IssueTool
		{
			get => mToolScanActionOptions.HasFlag(ToolScanActionOptions.LockerHub_IssueTool);
			set
			{
				if (value == true)
				{
					mToolScanActionOptions |= ToolScanActionOptions.LockerHub_IssueTool;
				}
				else
				{
					mToolScanActionOptions &= ~ToolScanActionOptions.LockerHub_IssueTool;
				}
				SetChanged();
				OnPropertyChanged(nameof(ToolScanAction_LockerHub_IssueTool));
			}
		}

		/// <summary>
		/// The confirm option flags follow the same set-or-clear pattern, on mToolConfirmOptions.
		/// </summary>
		public bool ToolConfirmOptions_LockerHub_ReturnTagScan
		{
			get => mToolConfirmOptions.HasFlag(ToolConfirmOptions.LockerHub_ReturnTagScan);
			set
			{
				if (value == true)
				{
					mToolConfirmOptions |= ToolConfirmOptions.LockerHub_ReturnTagScan;
				}
				else
				{
					mToolConfirmOptions &= ~ToolConfirmOptions.LockerHub_ReturnTagScan;
				}
				SetChanged();
				OnPropertyChanged(nameof(ToolConfirmOptions_LockerHub_ReturnTagScan));
			}
		}

		public bool ToolConfirmOptions_LockerHub_IssueTagScan
		{
			get => mToolConfirmOptions.HasFlag(ToolConfirmOptions.LockerHub_IssueTagScan);
			set
			{
				if (value == true)
				{
					mToolConfirmOptions |= ToolConfirmOptions.LockerHub_IssueTagScan;
				}
				else
				{
					mToolConfirmOptions &= ~ToolConfirmOptions.LockerHub_IssueTagScan;
				}
				SetChanged();
				OnPropertyChanged(nameof(ToolConfirmOptions_LockerHub_IssueTagScan));
			}
		}

		public WorkOrderUiOptions SelectedWorkOrderUiOption
		{
			get { return mSelectedWorkOrderUiOption; }
			set
			{
				if (mSelectedWorkOrderUiOption != value)
				{
					mSelectedWorkOrderUiOption = value;
					SetChanged();
					OnPropertyChanged(nameof(SelectedWorkOrderUiOption));
				}
			}
		}

		public bool ZoomIdEnabled
		{
			get { return mZoomIdEnabled; }
			set
			{
				if (mZoomIdEnabled != value)
				{
					mZoomIdEnabled = value;
					SetChanged();
					OnPropertyChanged(nameof(ZoomIdEnabled));
				}
			}
		}

		/// <summary>
		/// Null means the devices have not been probed yet, and ChangeSelection uses that as its
		/// trigger. The getter reports false until then.
		/// </summary>
		private bool? mShowRotaryTambourOptions = null;
		public bool ShowRotaryTambourOptions
		{
			get { return mShowRotaryTambourOptions ?? false; }
			set
			{
				if (mShowRotaryTambourOptions != value)
				{
					mShowRotaryTambourOptions = value;
					OnPropertyChanged(nameof(ShowRotaryTambourOptions));
				}
			}
		}

		/// <summary>
		/// Set together with mShowRotaryTambourOptions during the same probe in ChangeSelection.
		/// </summary>
		private bool? mShowKeylessEntryOptions = null;
		public bool ShowKeylessEntryOptions
		{
			get { return mShowKeylessEntryOptions ?? false; }
			set
			{
				if (mShowKeylessEntryOptions != value)
				{
					mShowKeylessEntryOptions = value;
					OnPropertyChanged(nameof(ShowKeylessEntryOptions));
				}
			}
		}

		/// <summary>
		/// The before and after flags are combined into one TambourImage value on save, and split
		/// again by RefreshProperties on load.
		/// </summary>
		private bool mRotaryTambourBeforeSingle;
		public bool RotaryTambourBeforeSingle
		{
			get { return mRotaryTambourBeforeSingle; }
			set
			{
				if (mRotaryTambourBeforeSingle != value)
				{
					mRotaryTambourBeforeSingle = value;
					SetChanged();
					OnPropertyChanged(nameof(RotaryTambourBeforeSingle));
				}
			}
		}

		private bool mRotaryTambourAfterSingle;
		public bool RotaryTambourAfterSingle
		{
			get { return mRotaryTambourAfterSingle; }
			set
			{
				if (mRotaryTambourAfterSingle != value)
				{
					mRotaryTambourAfterSingle = value;
					SetChanged();
					OnPropertyChanged(nameof(RotaryTambourAfterSingle));
				}
			}
		}

		#endregion
		#endregion Refresh Implementation

		/// <summary>
		/// Only the text fields listed here are validated. Any other property name yields no error.
		/// A field that parses as an int gets a range check (the keyless entry timeout only a
		/// format check), and one that does not gets an InvalidFormat error.
		/// </summary>
		protected override ValidationError ValidateProperty(string propertyName)
		{
			ValidationError retVal = null;
			switch (propertyName)
			{
				case nameof(InactivityTimeoutText):
					if (int.TryParse(InactivityTimeoutText, out int InactivityTimeout))
					{
						// The validator gives retVal an error only when the value is out of
						// range. Otherwise it is null.
						WcfConfigValidator.ValidateInactivityTimeout(InactivityTimeout, mSelectedLocationId, out retVal);
					}
					else
					{
						retVal = new ValidationError(mSelectedLocationId, ValidationErrorTypes.InvalidFormat,
							FieldTypes.InactivityTimeout, InactivityTimeoutText);
					}
					break;
				// Only the format is checked here, so any integer, negative ones included, passes
				// at this point.
				case nameof(KeylessEntryInactivityTimeoutText):
					if (!int.TryParse(KeylessEntryInactivityTimeoutText, out _))
					{
						retVal = new ValidationError(mSelectedLocationId, ValidationErrorTypes.InvalidFormat,
							FieldTypes.InactivityTimeout, KeylessEntryInactivityTimeoutText);
					}
					break;
				case nameof(DrawerOpenTimeoutText):
					if (int.TryParse(DrawerOpenTimeoutText, out int DrawerOpenTimeout))
					{
						WcfConfigValidator.ValidateDrawerOpenTimeout(DrawerOpenTimeout, mSelectedLocationId, out retVal);
					}
					else
					{
						retVal = new ValidationError(mSelectedLocationId, ValidationErrorTypes.InvalidFormat,
							FieldTypes.DrawerOpenTimeout, DrawerOpenTimeoutText);
					}
					break;
				case nameof(CribSessionTimeoutText):
					if (int.TryParse(CribSessionTimeoutText, out int CribSessionTimeout))
					{
						WcfConfigValidator.ValidateCribSessionTimeout(CribSessionTimeout, mSelectedLocationId, out retVal);
					}
					else
					{
						retVal = new ValidationError(mSelectedLocationId, ValidationErrorTypes.InvalidFormat,
							FieldTypes.CribSessionTimeout, CribSessionTimeoutText);
					}
					break;
				case nameof(AdminSessionTimeoutText_Minutes):
					if (int.TryParse(AdminSessionTimeoutText_Minutes, out int AdminSessionTimeout))
					{
						// The validator receives minutes, matching how this field is shown and
						// stored.
						WcfConfigValidator.ValidateAdminSessionTimeout_Minutes(AdminSessionTimeout, mSelectedLocationId, out retVal);
					}
					else
					{
						retVal = new ValidationError(mSelectedLocationId, ValidationErrorTypes.InvalidFormat,
							FieldTypes.AdminSessionTimeout, AdminSessionTimeoutText_Minutes);
					}
					break;
				case nameof(PortalSessionTimeoutText):
					if (int.TryParse(PortalSessionTimeoutText, out int PortalSessionTimeout))
					{
						WcfConfigValidator.ValidatePortalSessionTimeout(PortalSessionTimeout, mSelectedLocationId, out retVal);
					}
					else
					{
						retVal = new ValidationError(mSelectedLocationId, ValidationErrorTypes.InvalidFormat,
							FieldTypes.PortalSessionTimeout, PortalSessionTimeoutText);
					}
					break;
				case nameof(ArchiveImageQuality):
					if (int.TryParse(ArchiveImageQuality, out int ArchiveImageQualityInt))
					{
						WcfConfigValidator.ValidateArchiveImageQuality(ArchiveImageQualityInt, mSelectedLocationId, out retVal);
					}
					else
					{
						retVal = new ValidationError(mSelectedLocationId, ValidationErrorTypes.InvalidFormat,
							FieldTypes.ArchiveImageQuality, ArchiveImageQuality);
					}
					break;
			}
			// Null means no error, and is also the result for any property not listed above.
			return retVal;
		}
		#endregion
	}
}

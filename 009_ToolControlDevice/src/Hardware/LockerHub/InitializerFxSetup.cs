using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Database;
using Database.Getters;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub
{
            internal class InitializerFxSetup : IHardwareInitializerExpanded
        {


            /// <summary>
            /// Constructor is set up to reload setup info from the database
            /// Alternate constructors can be defined that doesn't require a database query
            /// </summary>
            /// <param name="deviceInfo"></param>
            /// <param name="hw"></param>
            /// <param name="lockerHubPreferences"></param>
            public InitializerFxSetup(IDeviceInfo deviceInfo, ILockerHubMainHw hw, LockerHubPreferences lockerHubPreferences)
            {
                this.mDeviceInfo = deviceInfo;
                this.mHw = hw;
                this.mPreLoadedPrefs = lockerHubPreferences;        
                
            }

            #region Members

            readonly           ILockerHubMainHw mHw;
            readonly           IDeviceInfo mDeviceInfo;
            readonly           LockerHubPreferences mPreLoadedPrefs;                        

            #endregion

            #region Events
            public event Action<string> StatusUpdated;
            #endregion

            #region Properties

            public List<ConditionInfo> AdditionalConditions { get; } = new();

            #endregion



            #region Functions

            public void Start(Action<ConditionInfo> callback)
            {                
                // Prefs passed to the constructor take priority. Otherwise setup is read from the
                // file keyed by the serial number.
                ConditionInfo firstError = mPreLoadedPrefs == null ? InitializerFxSetup.ReloadFromFile(mDeviceInfo.Device.SerialNumber, mDeviceInfo, mHw)
                    : InitializerFxSetup.LoadFromParameter(mDeviceInfo, mHw, mPreLoadedPrefs);

                // A setup error is recorded in AdditionalConditions rather than failing
                // initialization.
                if (firstError.Condition != ConditionCodes.Success)
                {
                    AdditionalConditions.Add(firstError);
                }
                // This always reports Success, so callers must check AdditionalConditions for
                // problems.
                callback?.Invoke(new ConditionInfo(ConditionCodes.Success, ConditionLocations.FxSetupInitializer));
            }
                                    
            public static ConditionInfo LoadFromParameter(IDeviceInfo deviceInfo, ILockerHubMainHw hardware, LockerHubPreferences preferences)
            {
                try
                {
                    Log.Write(preferences.LogInfo());
                    var errors = FxSetupInfo.Validate(preferences.FxConfig);
                    if (errors.Count > 0)
                    {
                        Log.Write(Log.Type.Error, "Deserialized module items had validation error");
                        Log.Write(string.Join("\n", errors.Select(ve => ve.LogInfo())));
                        // Invalid module items are dropped, but the config is still applied below
                        // and the call returns FxSetupFormatError.
                        preferences.FxConfig.ModuleItems = null;
                    }

                    // The null checks here come after preferences has already been dereferenced
                    // above.
                    if (preferences?.FxConfig != null)
                    {
                        List<WcfCompartment> compartments;
                        // Compartments are read from the database so the setup display can join
                        // module items with their tool data.
                        using (DbConnection connection = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
                        {
                            connection.Open();
                            compartments = new WcfCompartmentGetter(connection).GetAll();
                        }                        

                        hardware.FxSetup = new ToolControlDevice.Hardware.LockerHub.Configuration.FxSetupDisplay(preferences.FxConfig, compartments);
                    }                  
                    return errors.Count > 0 ? new ConditionInfo(ConditionCodes.FxSetupFormatError, ConditionLocations.FxInitializer) 
                        : new ConditionInfo(ConditionCodes.Success, ConditionLocations.FxInitializer);
                }
                catch (ToolControlException tcEx)
                {
                    Log.Write(tcEx);
                    return tcEx.Condition;
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return new ConditionInfo(ConditionCodes.ErrorHW, ConditionLocations.FxInitializer);
                }
            }

            public static ConditionInfo ReloadFromFile(string deviceSerialNumber, IDeviceInfo deviceInfo, ILockerHubMainHw hardware)
            {                
                try
                {
                    Log.Write("Loading LockerHub Preferences from file");                    
                    // With no serial number there is no file to load, so this reports
                    // FileNotFound.
                    return deviceSerialNumber != null
                        ? LoadFromParameter(deviceInfo, hardware, LockerHubPreferences.LoadFromFile(deviceSerialNumber))
                        : new ConditionInfo(ConditionCodes.FileNotFound, ConditionLocations.FxPreferencesInitializer);
                }
                catch (ToolControlException tcEx)
                {
                    Log.Write(tcEx);
                    return tcEx.Condition;
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return new ConditionInfo(ConditionCodes.ErrorHW, ConditionLocations.FxPreferencesInitializer);
                }
            }


            #endregion



        }
}

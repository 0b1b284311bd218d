/*
 * Resolves, for each imported tool row, a home location id and an optional location-generic id
 * from one slash-separated path column, creating missing locations under the device's location as
 * it goes. The constructor loads the device location, its location tree list, the tool
 * parent-child location generics and two permission flags once. Restart must run before rows are
 * read, since it finds the mapped column and resets the create-all choice. GetHomeLocationId walks
 * the path through the cached tree and appends new locations to it, and GetLocationGenericId reads
 * that cache through IsSameLocationPath to tell whether the path only names the home location.
 */
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.GuiUpdaters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Importer
{
    internal class ToolLocationGetter : AbstractToolImporterGetter
    {
        private readonly int mDeviceLocationId;
        private readonly WcfLocation mDeviceLocation;
        /// <summary>
        /// Looked up by parent id and name; locations created during the import are appended, so
        /// later rows and path checks find them without reloading.
        /// </summary>
        private readonly List<LocationTreeDisplay> mDeviceLocationChildren;
        private readonly bool mCanAddLocations;
        /// <summary>
        /// Set by an "all" answer to a create prompt; shared by location and location-generic
        /// prompts.
        /// </summary>
        private bool mCreateAllLocations;
        /// <summary>
        /// Negative when the column is not mapped; both public getters read this same column.
        /// </summary>
        private int mColumnIndex;

        private readonly bool mCanAddLocationGenerics;
        private readonly List<WcfLocationGeneric> mLocationGenerics;

        public ToolLocationGetter( IDisplayManagerInfo info, DbConnection dbConnectionCtorOnly, int deviceLocationId, bool createWithoutPrompts = false )
            : base( info, createWithoutPrompts )
        {
            mDeviceLocationId = deviceLocationId;
            mDeviceLocation = new WcfLocationGetter( dbConnectionCtorOnly, null, null ).GetByPrimaryKey( mDeviceLocationId );
            var locationTreeDb = new LocationTreeDb( dbConnectionCtorOnly );
            mDeviceLocationChildren = locationTreeDb.GetLocationTreeDisplay( mDeviceLocationId, false );
            mLocationGenerics = new LocationGenericDb( dbConnectionCtorOnly, false ).GetListOfAll( LocationGenericTypes.ToolParentChild );
            // Creating without prompts skips the permission check entirely.
            mCanAddLocations = createWithoutPrompts 
                            || locationTreeDb.PermissionCheck( info.CurrentEmployee.Id, mDeviceLocationId, Permissions.CreateLocation | Permissions.TransferBetweenAssignedLocations | Permissions.EditLocation );                            
            mCanAddLocationGenerics = createWithoutPrompts 
                                    || locationTreeDb.PermissionCheck( info.CurrentEmployee.Id, mDeviceLocationId, Permissions.CreateLocationGeneric | Permissions.EditLocationGeneric );
        }

        public void Restart( NameId[] mappedColumns )
        {
            mCreateAllLocations = mCreateWithoutPrompts;
            // Resolved once per import run; a negative result makes every row fall back to the
            // device location.
            mColumnIndex = FindMappedColumn( 10, mappedColumns );
        }

        /// <summary>
        /// Matches each path element, in order, against the children of the previously matched
        /// location, starting at the device location. For "Crib/Shelf A/Bin 3" with a device named
        /// "Crib", "Crib" is dropped, "Shelf A" is found under the device, then "Bin 3" under
        /// "Shelf A", and the id of the last element is returned.
        /// </summary>
        public int GetHomeLocationId( DataRow row )
        {
            if( mColumnIndex < 0 )
                return mDeviceLocationId;

            var homePath = row.GetString( mColumnIndex );
            if( string.IsNullOrWhiteSpace( homePath ) )
                return mDeviceLocationId;

            var locationNames = GetPathElements( homePath );
            // The path is not blank here, so the split always yields a first element to compare.
            if( mDeviceLocation.Name.Equals( locationNames[ 0 ], StringComparison.InvariantCultureIgnoreCase ) )
                locationNames.RemoveAt( 0 ); //the device's location is already in a column on the UI

            bool createThisLocation = false;
            var homeLocationId = mDeviceLocationId;
            foreach( var subPath in locationNames )
            {
                var existing = mDeviceLocationChildren.FirstOrDefault(
                                          c => c.ParentId == homeLocationId && subPath.Equals( c.Name, StringComparison.InvariantCultureIgnoreCase ) );
                if( existing == null )
                {
                    // Asked at most once per row unless create-all was already chosen; the
                    // callbacks set one of the two flags.
                    if( !createThisLocation && !mCreateAllLocations )
                        CreatePromptAllOrSingle( LocalizedText.GUIStrings.Location, homePath, () => mCreateAllLocations = true, () => createThisLocation = true, ConditionLocations.Errors_Import_Record_Add_Locations_Separate );

                    // An answer to the prompt does not bypass permissions: without them the row
                    // fails with a validation exception.
                    if( mCanAddLocations )
                    {
                        var locationUpdate = new WcfLocationUpdate() { ParentId = homeLocationId, Location = new WcfLocation( LocationTypes.ToolCribSub ) { Name = subPath } };
                        var guiUpdater = new LocationGuiUpdater( locationUpdate, false, mInfo.UserDefinedFieldCache, -2 );
                        guiUpdater.Execute( mInfo );

                        // Caching the new location lets the next element in this path, and later
                        // rows, attach under it instead of creating duplicates.
                        mDeviceLocationChildren.Add( new LocationTreeDisplay( guiUpdater.Update.Location, guiUpdater.Update.ParentId.Value ) );
                        homeLocationId = guiUpdater.Update.Location.Id;
                    }
                    else
                    {
                        throw new ToolControlValidationException( ConditionLocations.Errors_Import_Record_Add_Locations_Separate
                                , new List<ValidationError>() { 
                                    new ValidationError( -1, ValidationErrorTypes.InvalidPermission, FieldTypes.FormOrOperation, mDeviceLocationId.ToString(), LocalizedText.GUIStrings.Create + ": " + homePath )
                                } );
                    }
                }
                else
                {
                    homeLocationId = existing.Id;
                }
            }

            return homeLocationId;
        }

        /// <summary>
        /// Returns null when the column is empty or merely repeats the home location's path;
        /// otherwise finds or creates a matching location generic.
        /// </summary>
        public int? GetLocationGenericId( DataRow row, int parentHomeLocationId )
        {
            var locationGenericPath = GetOptionalStringField( row, mColumnIndex, null );
            if( string.IsNullOrEmpty( locationGenericPath ) || IsSameLocationPath( parentHomeLocationId, locationGenericPath ) )
                return null;

            return GetWithCreatePrompt<WcfLocationGeneric>( row, mColumnIndex, mLocationGenerics, mCreateAllLocations
                    , LocalizedText.GUIStrings.Location, () => mCreateAllLocations = true, mCanAddLocationGenerics
                    , ( item ) =>
                        {
                            var guiUpdater = new LocationGenericGuiUpdater( new WcfLocationGeneric( -1, item, LocationGenericTypes.ToolParentChild ) );
                            guiUpdater.Execute( mInfo );
                            return guiUpdater.Update;
                        }, ConditionLocations.Errors_Import_Record_Add_LocationGenericse_Separate );
        }

        /// <summary>
        /// Compares the path's elements from last to first against the chain of A's ancestors. With
        /// A = "Bin 3" under "Shelf A" under the device, "Shelf A/Bin 3" matches and ends on the
        /// device id, so true; "Bin 3" alone ends on "Shelf A", so false.
        /// </summary>
        private bool IsSameLocationPath( int locationA_Id, string locationB_Path )
        {
            var locationB_Names = GetPathElements( locationB_Path );

            int? locationA_CurrentElementId = locationA_Id;
            for( var iB = locationB_Names.Count - 1; iB >= 0; iB-- )
            {
                string aElementName;
                if( locationA_CurrentElementId == mDeviceLocationId )
                {
                    // The device is compared by DisplayName here, whereas GetHomeLocationId
                    // compares its Name.
                    aElementName = mDeviceLocation.DisplayName;
                    locationA_CurrentElementId = null;
                }
                else
                {
                    var aElement = mDeviceLocationChildren.FirstOrDefault( lc => lc.Id == locationA_CurrentElementId );
                    aElementName = aElement?.DisplayName;
                    locationA_CurrentElementId = aElement?.ParentId;
                }

                // A location absent from the cache yields a null name, which counts as a mismatch.
                if( aElementName?.Equals( locationB_Names[ iB ], StringComparison.OrdinalIgnoreCase ) != true )
                    return false;
            }

            // True only when the path reached the device location or went past it.
            return (locationA_CurrentElementId == null || locationA_CurrentElementId == mDeviceLocationId);
        }

        /// <summary>
        /// Empty segments are kept, so "A//B" gives three elements with an empty middle one.
        /// </summary>
        private List<string> GetPathElements( string path )
        {
            return path.Split( '/' ).Select( l => l.Trim() ).ToList();
        }
    }
}

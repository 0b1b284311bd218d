/*
 * Holds the built-in protected user profiles and the default permissions each one starts with.
 * Five named profiles are registered in ProtectedNameCreators, each pairing a name with a method
 * that builds a fresh WcfProfile and with the protected profile names it lists as grantable; a
 * sixth, No Access, is kept apart in NoAccessProfile and denies every permission. SuperUser and No
 * Access are derived from the whole Permissions enum, while SuperViewer, Administrator,
 * Maintenance and System User spell out each permission by hand. The static fields refer to one
 * another, so their textual order matters. Each generator call returns new objects, so callers can
 * edit a profile without changing the defaults.
 */
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Constants
{
    /// <summary>
    /// The default permissions for the profiles of each user.
    /// </summary>

    public class ProfileDefaults
    {
        /// <summary>
        /// The five protected profile names are held once here so the grantable lists,
        /// ProtectedNameCreators, DefaultProfilesPriorityOrder and each generator's Name all use
        /// the very same string. They must stay above every field that uses them: static field
        /// initializers run in textual order, so a list declared above a name field would capture
        /// null for that name instead of the text.
        /// </summary>
        private static readonly string SuperUserName = "SuperUser";
        /// <summary>
        /// Used as the Name of the profile built by SuperViewerDefault. Among the grantable lists
        /// below, only SuperUserGrantableProfiles contains it.
        /// </summary>
        private static readonly string SuperViewerName = "SuperViewer";
        /// <summary>
        /// Used as the Name of the profile built by AdministratorDefault. Among the grantable lists
        /// below, only SuperUserGrantableProfiles contains it, so Administrator does not list
        /// itself as grantable.
        /// </summary>
        private static readonly string AdministratorName = "Administrator";
        /// <summary>
        /// Used as the Name of the profile built by MaintenanceDefault. It appears in the SuperUser
        /// and Administrator grantable lists but not in Maintenance's own.
        /// </summary>
        private static readonly string MaintenanceName = "Maintenance";
        /// <summary>
        /// This name contains a space, so any lookup that matches profiles by name must use "System
        /// User" exactly. It is the only name that appears in three grantable lists (SuperUser,
        /// Administrator and Maintenance), and System User's own list is empty.
        /// </summary>
        private static readonly string SystemUserName = "System User";

        /// <summary>
        /// SuperUser lists all five protected names, including its own. The lists form a chain of
        /// subsets: Administrator's two names are both here, Maintenance's one name is in
        /// Administrator's list, and System User's list is empty, so each step down lists fewer
        /// profiles. The same list object is later handed to ProtectedProfileInfo, so it is
        /// reachable through GrantableProtectedProfileNames as well.
        /// </summary>
        private static readonly System.Collections.Generic.List<string> SuperUserGrantableProfiles = new System.Collections.Generic.List<string> { SuperUserName, SuperViewerName, AdministratorName, MaintenanceName, SystemUserName };
        /// <summary>
        /// An empty list built with capacity 0: SuperViewer lists no grantable profiles at all. It
        /// is a separate list object from SystemUserGrantableProfiles, so adding a name to one of
        /// them would not change the other.
        /// </summary>
        private static readonly System.Collections.Generic.List<string> SuperViewerGrantableProfiles = new System.Collections.Generic.List<string>(0);
        /// <summary>
        /// Administrator lists Maintenance and System User only, so neither its own name nor
        /// SuperUser or SuperViewer appear here.
        /// </summary>
        private static readonly System.Collections.Generic.List<string> AdministratorGrantableProfiles = new System.Collections.Generic.List<string> { MaintenanceName, SystemUserName };
        /// <summary>
        /// Maintenance lists only System User, the single name below it in the chain described
        /// above.
        /// </summary>
        private static readonly System.Collections.Generic.List<string> MaintenanceGrantableProfiles = new System.Collections.Generic.List<string> { SystemUserName };
        /// <summary>
        /// Empty like SuperViewer's list: System User, the last link of the chain, lists nothing it
        /// can grant.
        /// </summary>
        private static readonly System.Collections.Generic.List<string> SystemUserGrantableProfiles = new System.Collections.Generic.List<string>(0);


        /// <summary>
        /// The registry of the five protected profiles, in the order SuperUser, SuperViewer,
        /// Administrator, Maintenance, System User; ProtectedNames returns names in this same
        /// order. Each generator is a method group turned into a Func delegate, so no profile is
        /// built while this list is initialized, only when Generator is later invoked. This field
        /// must stay below the name fields and the five grantable lists, because static
        /// initializers run top to bottom and earlier placement would store null lists. No Access
        /// is not in this list.
        /// </summary>
        public static System.Collections.Generic.List<ProtectedProfileInfo> ProtectedNameCreators = new System.Collections.Generic.List<ProtectedProfileInfo>
        {
            new ProtectedProfileInfo(SuperUserName, SuperUserDefault, SuperUserGrantableProfiles),
            new ProtectedProfileInfo(SuperViewerName, SuperViewerDefault, SuperViewerGrantableProfiles),
            new ProtectedProfileInfo(AdministratorName, AdministratorDefault, AdministratorGrantableProfiles),
            new ProtectedProfileInfo(MaintenanceName, MaintenanceDefault, MaintenanceGrantableProfiles),
            new ProtectedProfileInfo(SystemUserName, SystemUserDefault, SystemUserGrantableProfiles)
        };
        /// <summary>
        /// Rebuilds a new list from ProtectedNameCreators on every access, so each call costs a
        /// pass over the registry and changes made to the returned list never reach the registry.
        /// With the registry as written it yields SuperUser, SuperViewer, Administrator,
        /// Maintenance and System User; "No Access" is not included because NoAccessProfile is not
        /// in ProtectedNameCreators.
        /// </summary>
        public static System.Collections.Generic.List<string> ProtectedNames => ProtectedNameCreators.Select(pn => pn.Name).ToList();

        /// <summary>
        /// Bundles one protected profile's name, the method that builds its default WcfProfile and
        /// the names it lists as grantable. The properties are get-only, so an instance always
        /// keeps the objects it was built with, but the list it holds can still have entries added
        /// or removed through it.
        /// </summary>
        public class ProtectedProfileInfo
        {
            /// <summary>
            /// For every entry in ProtectedNameCreators this equals the Name of the profile its
            /// Generator builds, because both come from the same name field. NoAccessProfile
            /// instead repeats the text "No Access" in two places, so those two must be changed
            /// together.
            /// </summary>
            public string Name { get; }
            /// <summary>
            /// Invoking this runs one of the generator methods below; each call creates a new
            /// WcfProfile with its own new permission array, so two calls never share permission
            /// objects.
            /// </summary>
            public System.Func<WcfProfile> Generator { get; }
            /// <summary>
            /// Holds the protected profile names that this profile lists as grantable; for the five
            /// registered profiles these are the static lists declared near the top of the class.
            /// </summary>
            public System.Collections.Generic.List<string> GrantableProtectedProfileNames { get; }
            /// <summary>
            /// Stores the three arguments exactly as given, with no null checks and no copying.
            /// </summary>
            public ProtectedProfileInfo(string name, System.Func<WcfProfile> generator, System.Collections.Generic.List<string> grantableProtectedNames)
            {
                Name = name;
                // The delegate is stored without being called, so creating an instance does no
                // profile building.
                Generator = generator;
                // Only the reference is stored, not a copy, so this property and the static list
                // it came from are the same object; a change through either one is visible through
                // the other.
                GrantableProtectedProfileNames = grantableProtectedNames;
            }
        }

        /// <summary>
        /// Holds the same five protected names as ProtectedNameCreators but in reverse order: index
        /// 0 is System User and index 4 is SuperUser, with SuperViewer at index 3 between
        /// Administrator and SuperUser. "No Access" is not part of it. Because it is declared after
        /// the name fields, all five entries hold their text rather than null.
        /// </summary>
        public static System.Collections.Generic.List<string> DefaultProfilesPriorityOrder = new System.Collections.Generic.List<string>
        {
            SystemUserName,
            MaintenanceName,
            AdministratorName,
            SuperViewerName,
            SuperUserName
        };

        //Used when we need an empty profile to fall back onto
        public static ProtectedProfileInfo NoAccessProfile = new ProtectedProfileInfo
        (
            "No Access",
            NoAccessDefault,
            new System.Collections.Generic.List<string>(0)
        );

        #region Profile definitions
        /// <summary>
        /// Returns a new profile with all special permissions granted.
        /// </summary>
        /// <returns></returns>
        public static WcfProfile SuperUserDefault()
        {
            // SuperUser starts from every value of the Permissions enum, each allowed, and then
            // switches off a fixed set of 49 entries below. Because the array comes from the enum
            // rather than a written list, a permission newly added to the enum is allowed for
            // SuperUser without any edit here. Each First call scans the array for the matching
            // Task; it finds a match for every member named below, since the array covers every
            // enum value. The array follows the order Enum.GetValues returns, which is the enum's
            // value order, not the order of the hand-written profiles.
            var permissions = System.Enum.GetValues(typeof(Permissions))
                .Cast<Permissions>()
                .Select(p => new WcfPermission(p, true))
                .ToArray();

            //Create Area
            permissions.First(p => p.Task == Permissions.MDICreateArea).Allowed = false;
            //Delete Area
            permissions.First(p => p.Task == Permissions.MDIDeleteArea).Allowed = false;
            //Create Segment
            permissions.First(p => p.Task == Permissions.MDICreateSegment).Allowed = false;
            //Delete Segment
            permissions.First(p => p.Task == Permissions.MDIDeleteSegment).Allowed = false;
            //Create Unit
            permissions.First(p => p.Task == Permissions.MDICreateUnit).Allowed = false;
            //Delete Unit
            permissions.First(p => p.Task == Permissions.MDIDeleteUnit).Allowed = false;
            //Create Group
            permissions.First(p => p.Task == Permissions.MDICreateGroup).Allowed = false;
            //Delete Group
            permissions.First(p => p.Task == Permissions.MDIDeleteGroup).Allowed = false;
            //Create children in recipe
            permissions.First(p => p.Task == Permissions.MDICreateChildrenInRecipe).Allowed = false;
            //Create Input
            permissions.First(p => p.Task == Permissions.MDICreateInput).Allowed = false;
            //Delete Input
            permissions.First(p => p.Task == Permissions.MDIDeleteInput).Allowed = false;
            //Create Whole Number Input
            permissions.First(p => p.Task == Permissions.MDICreateWholeNumberInput).Allowed = false;
            //Delete Whole Number Input
            permissions.First(p => p.Task == Permissions.MDIDeleteWholeNumberInput).Allowed = false;
            //Create enumerated Input
            permissions.First(p => p.Task == Permissions.MDICreateEnumeratedInput).Allowed = false;
            //Delete enumerated Input
            permissions.First(p => p.Task == Permissions.MDIDeleteEnumeratedInput).Allowed = false;
            //Create checkuncheck
            permissions.First(p => p.Task == Permissions.MDICreateCheckUncheck).Allowed = false;
            //Delete checkuncheck
            permissions.First(p => p.Task == Permissions.MDIDeleteCheckUncheck).Allowed = false;
            //Create Step
            permissions.First(p => p.Task == Permissions.MDICreateStep).Allowed = false;
            //Delete Step
            permissions.First(p => p.Task == Permissions.MDIDeleteStep).Allowed = false;
            //Assign Input To step
            permissions.First(p => p.Task == Permissions.MDIAssignInputToStep).Allowed = false;
            //Trigger Input In String
            permissions.First(p => p.Task == Permissions.MDITriggerInput).Allowed = false;
            //Use Steps in string
            permissions.First(p => p.Task == Permissions.MDIUseSteps).Allowed = false;
            //Has a permitted user
            permissions.First(p => p.Task == Permissions.MDIHasAPermittedUser).Allowed = false;
            //Add user to owner list
            permissions.First(p => p.Task == Permissions.MDIAddUserToOwnerList).Allowed = false;
            //Remove user from owner list
            permissions.First(p => p.Task == Permissions.MDIRemoveUserFromOwnerList).Allowed = false;
            //Define String
            permissions.First(p => p.Task == Permissions.MDIDefineString).Allowed = false;
            //Copy target string
            permissions.First(p => p.Task == Permissions.MDICopyTargetString).Allowed = false;
            //Delete target string
            permissions.First(p => p.Task == Permissions.MDIDeleteTargetString).Allowed = false;
            //View string definition
            permissions.First(p => p.Task == Permissions.MDIViewStringDefinition).Allowed = false;
            //Edit strings on toolpart
            permissions.First(p => p.Task == Permissions.MDIDefineToolpartStrings).Allowed = false;
            //Copy flags only
            permissions.First(p => p.Task == Permissions.MDICopyFlagsOnly).Allowed = false;
            //Cancel command
            permissions.First(p => p.Task == Permissions.MDICancelCommand).Allowed = false;
            //Delete command
            permissions.First(p => p.Task == Permissions.MDIDeleteCommand).Allowed = false;
            //Add command to gui
            permissions.First(p => p.Task == Permissions.MDIAddCommandToGUI).Allowed = false;
            //Remove command from gui
            permissions.First(p => p.Task == Permissions.MDIRemoveCommandFromGUI).Allowed = false;
            //Create command
            permissions.First(p => p.Task == Permissions.MDICreateCommand).Allowed = false;
            //Create parameter to command
            permissions.First(p => p.Task == Permissions.MDICreateParameterToCommand).Allowed = false;
            //Remove parameter from command
            permissions.First(p => p.Task == Permissions.MDIRemoveParameterFromCommand).Allowed = false;
            //Edit flag states in command
            permissions.First(p => p.Task == Permissions.MDIEditFlagStatesInCommand).Allowed = false;
            //Set command as default
            permissions.First(p => p.Task == Permissions.MDISetCommandAsDefault).Allowed = false;
            //Send command
            permissions.First(p => p.Task == Permissions.MDISendCommand).Allowed = false;
            //Combine commands into one command
            permissions.First(p => p.Task == Permissions.MDICombineCommands).Allowed = false;
            //Deactivate Components
            permissions.First(p => p.Task == Permissions.MDIDeactivateComponents).Allowed = false;
            //Deactivate features
            permissions.First(p => p.Task == Permissions.MDIDeactivateFeatures).Allowed = false;
            //Cancel undefine
            permissions.First(p => p.Task == Permissions.MDIUndefineCancel).Allowed = false;
            //Action Outside Unit
            permissions.First(p => p.Task == Permissions.MDIActionOutsideUnit).Allowed = false;
            //Activate features
            permissions.First(p => p.Task == Permissions.MDIActivateFeatures).Allowed = false;
            //Undefine string
            permissions.First(p => p.Task == Permissions.MDIUndefineString).Allowed = false;
            //Manual compile
            permissions.First(p => p.Task == Permissions.MDIManualCompile).Allowed = false;

            // The identity fields match those of the other generators: Delete false, Id -1,
            // Protected true and no ReplacementProfileId, with Name taken from SuperUserName.
            // Compared with AdministratorDefault, this profile still allows DeleteUser, the
            // profile management permissions, database import and export and EditSystemSettings,
            // because none of those are in the list switched off above.
            return new WcfProfile
            {
                Name = SuperUserName,
                Delete = false,
                Id = -1,
                Protected = true,
                ReplacementProfileId = null,
                Permissions = permissions
            };
        }

        /// <summary>
        /// Returns a new profile with all read permissions granted.
        /// </summary>
        /// <returns></returns>
        public static WcfProfile SuperViewerDefault()
        {
            // The identity fields are set first and the permission array is attached afterwards;
            // the same pattern is used by AdministratorDefault, MaintenanceDefault and
            // SystemUserDefault.
            var profile = new WcfProfile
            {
                Name = SuperViewerName,
                Delete = false,
                Id = -1,
                Protected = true,
                ReplacementProfileId = null
            };

            // Unlike SuperUserDefault this array is written by hand, so it contains only the
            // permissions named here; a permission added to the enum later has no entry in this
            // profile until a line is added. Only ten entries are allowed: LineHost, TreeView,
            // Tree, FilterTree, ImportTree, ViewAlarms, ViewLog, ViewToolHistory, PrintToolReport
            // and ViewReports. Every other entry, including the area, string and status view
            // permissions, is denied, and ExportConfiguration is denied as well.
            var permissions = new[]
            {
                new WcfPermission(Permissions.MDILineHost, true),
                new WcfPermission(Permissions.MDIRefresh, false),
                new WcfPermission(Permissions.MDIOnLineIndicator, false),
                new WcfPermission(Permissions.MDIMaximizeDefinitionViewWhenItIsDisplayed, false),
                new WcfPermission(Permissions.MDITreeView, true),
                new WcfPermission(Permissions.MDIDefinitionView, false),
                new WcfPermission(Permissions.MDIManageManualCompilePermissions, false),
                new WcfPermission(Permissions.MDIShowHistory, false),
                new WcfPermission(Permissions.MDIShowDiagnostics, false),

                new WcfPermission(Permissions.MDITree, true),
                new WcfPermission(Permissions.MDIAssignmentStuff, false),
                new WcfPermission(Permissions.MDIOwnerList, false),
                new WcfPermission(Permissions.MDIStrings, false),
                new WcfPermission(Permissions.MDICommands, false),
                new WcfPermission(Permissions.MDIAdvancedOptions, false),
                new WcfPermission(Permissions.MDIRenameNode, false),
                new WcfPermission(Permissions.MDIMoveNode, false),
                new WcfPermission(Permissions.MDISearchTree, false),
                new WcfPermission(Permissions.MDIFilterTree, true),
                new WcfPermission(Permissions.MDIExportTree, false),
                new WcfPermission(Permissions.MDIImportTree, true),

                new WcfPermission(Permissions.MDIViewAlarms, true),
                new WcfPermission(Permissions.MDIAcknowledgeAlarms, false),
                new WcfPermission(Permissions.MDIClearAlarms, false),
                new WcfPermission(Permissions.MDIConfigureAlarms, false),

                new WcfPermission(Permissions.MDIViewUsers, false),
                new WcfPermission(Permissions.MDICreateUser, false),
                new WcfPermission(Permissions.MDIEditUser, false),
                new WcfPermission(Permissions.MDIDeleteUser, false),
                new WcfPermission(Permissions.MDICreateProfile, false),
                new WcfPermission(Permissions.MDIEditProfile, false),
                new WcfPermission(Permissions.MDIDeleteProfile, false),
                new WcfPermission(Permissions.MDIAssignProfile, false),
                new WcfPermission(Permissions.MDIManageProtectedProfiles, false),

                new WcfPermission(Permissions.MDIImportDatabase, false),
                new WcfPermission(Permissions.MDIExportDatabase, false),
                new WcfPermission(Permissions.MDIViewLog, true),
                new WcfPermission(Permissions.MDIExportLog, false),

                new WcfPermission(Permissions.MDIEditSystemSettings, false),
                new WcfPermission(Permissions.MDIViewSystemSettings, false),

                new WcfPermission(Permissions.MDIViewTools, false),
                new WcfPermission(Permissions.MDICreateTool, false),
                new WcfPermission(Permissions.MDIViewToolDetails, false),
                new WcfPermission(Permissions.MDISearchTools, false),
                new WcfPermission(Permissions.MDIEditTool, false),
                new WcfPermission(Permissions.MDIDeleteTool, false),
                new WcfPermission(Permissions.MDIImportTools, false),
                new WcfPermission(Permissions.MDIExportTools, false),
                new WcfPermission(Permissions.MDICalibrateTool, false),
                new WcfPermission(Permissions.MDIRetireTool, false),
                new WcfPermission(Permissions.MDIRestoreTool, false),
                new WcfPermission(Permissions.MDIViewToolHistory, true),
                new WcfPermission(Permissions.MDIPrintToolReport, true),
                new WcfPermission(Permissions.MDIEditToolLimits, false),
                new WcfPermission(Permissions.MDIResetToolCounter, false),
                new WcfPermission(Permissions.MDIAdjustToolCounter, false),
                new WcfPermission(Permissions.MDIOverrideToolLock, false),

                new WcfPermission(Permissions.MDIViewReports, true),
                new WcfPermission(Permissions.MDICreateReport, false),
                new WcfPermission(Permissions.MDIEditReport, false),
                new WcfPermission(Permissions.MDIDeleteReport, false),
                new WcfPermission(Permissions.MDIScheduleReport, false),
                new WcfPermission(Permissions.MDIEditReportTemplates, false),

                new WcfPermission(Permissions.MDIViewArea, false),
                new WcfPermission(Permissions.MDIViewSegment, false),
                new WcfPermission(Permissions.MDIViewUnit, false),
                new WcfPermission(Permissions.MDIRenameArea, false),
                new WcfPermission(Permissions.MDIViewGroup, false),
                new WcfPermission(Permissions.MDIViewInput, false),
                new WcfPermission(Permissions.MDIViewStep, false),
                new WcfPermission(Permissions.MDIRenameSegment, false),
                new WcfPermission(Permissions.MDICreateArea, false),
                new WcfPermission(Permissions.MDIDeleteArea, false),
                new WcfPermission(Permissions.MDICreateSegment, false),
                new WcfPermission(Permissions.MDIRenameUnit, false),
                new WcfPermission(Permissions.MDIViewRecipe, false),
                new WcfPermission(Permissions.MDIViewChildrenInRecipe, false),
                new WcfPermission(Permissions.MDIDeleteSegment, false),
                new WcfPermission(Permissions.MDICreateUnit, false),
                new WcfPermission(Permissions.MDIDeleteUnit, false),
                new WcfPermission(Permissions.MDICreateGroup, false),
                new WcfPermission(Permissions.MDIDeleteGroup, false),
                new WcfPermission(Permissions.MDICreateChildrenInRecipe, false),
                new WcfPermission(Permissions.MDICreateInput, false),
                new WcfPermission(Permissions.MDIDeleteInput, false),
                new WcfPermission(Permissions.MDICreateWholeNumberInput, false),
                new WcfPermission(Permissions.MDIDeleteWholeNumberInput, false),
                new WcfPermission(Permissions.MDICreateEnumeratedInput, false),
                new WcfPermission(Permissions.MDIDeleteEnumeratedInput, false),
                new WcfPermission(Permissions.MDICreateCheckUncheck, false),
                new WcfPermission(Permissions.MDIDeleteCheckUncheck, false),
                new WcfPermission(Permissions.MDICreateStep, false),
                new WcfPermission(Permissions.MDIDeleteStep, false),
                new WcfPermission(Permissions.MDIAssignInputToStep, false),
                new WcfPermission(Permissions.MDITriggerInput, false),
                new WcfPermission(Permissions.MDIUseSteps, false),
                new WcfPermission(Permissions.MDIHasAPermittedUser, false),
                new WcfPermission(Permissions.MDIAddUserToOwnerList, false),
                new WcfPermission(Permissions.MDIRemoveUserFromOwnerList, false),
                new WcfPermission(Permissions.MDIEditInput, false),
                new WcfPermission(Permissions.MDIViewOwnerList, false),
                new WcfPermission(Permissions.MDIViewStrings, false),
                new WcfPermission(Permissions.MDIViewCommands, false),
                new WcfPermission(Permissions.MDIViewCommandParameters, false),
                new WcfPermission(Permissions.MDIViewFlagStates, false),
                new WcfPermission(Permissions.MDIViewCommandHistory, false),
                new WcfPermission(Permissions.MDIViewCommandStatus, false),
                new WcfPermission(Permissions.MDIViewComponents, false),
                new WcfPermission(Permissions.MDIViewFeatures, false),
                new WcfPermission(Permissions.MDIDefineString, false),

                new WcfPermission(Permissions.MDIViewStringDetails, false),
                new WcfPermission(Permissions.MDIViewTargetStrings, false),
                new WcfPermission(Permissions.MDIViewToolpartStrings, false),
                new WcfPermission(Permissions.MDIEditString, false),
                new WcfPermission(Permissions.MDIViewStringFlags, false),
                new WcfPermission(Permissions.MDIViewStringHistory, false),
                new WcfPermission(Permissions.MDIViewStringStatus, false),
                new WcfPermission(Permissions.MDIEditStringFlags, false),
                new WcfPermission(Permissions.MDICopyTargetString, false),
                new WcfPermission(Permissions.MDIDeleteTargetString, false),
                new WcfPermission(Permissions.MDIViewStringDefinition, false),
                new WcfPermission(Permissions.MDIRenameString, false),
                new WcfPermission(Permissions.MDISearchStrings, false),
                new WcfPermission(Permissions.MDIFilterStrings, false),
                new WcfPermission(Permissions.MDIDefineToolpartStrings, false),
                new WcfPermission(Permissions.MDIRenameCommand, false),
                new WcfPermission(Permissions.MDICopyFlagsOnly, false),
                new WcfPermission(Permissions.MDICancelCommand, false),
                new WcfPermission(Permissions.MDIDeleteCommand, false),
                new WcfPermission(Permissions.MDIAddCommandToGUI, false),
                new WcfPermission(Permissions.MDIRemoveCommandFromGUI, false),
                new WcfPermission(Permissions.MDICreateCommand, false),
                new WcfPermission(Permissions.MDICreateParameterToCommand, false),
                new WcfPermission(Permissions.MDIRemoveParameterFromCommand, false),
                new WcfPermission(Permissions.MDIEditFlagStatesInCommand, false),
                new WcfPermission(Permissions.MDISetCommandAsDefault, false),
                new WcfPermission(Permissions.MDISendCommand, false),
                new WcfPermission(Permissions.MDICombineCommands, false),
                new WcfPermission(Permissions.MDIEditCommand, false),
                new WcfPermission(Permissions.MDIDeactivateComponents, false),
                new WcfPermission(Permissions.MDIActivateComponents, false),
                new WcfPermission(Permissions.MDIDeactivateFeatures, false),
                new WcfPermission(Permissions.MDIUndefineCancel, false),
                new WcfPermission(Permissions.MDIActionOutsideUnit, false),
                new WcfPermission(Permissions.MDIActivateFeatures, false),
                new WcfPermission(Permissions.MDIUndefineString, false),
                new WcfPermission(Permissions.MDIViewDeactivatedComponents, false),
                new WcfPermission(Permissions.MDIViewDeactivatedFeatures, false),
                new WcfPermission(Permissions.MDIViewUnitStatus, false),
                new WcfPermission(Permissions.MDIViewAreaStatus, false),
                new WcfPermission(Permissions.MDIViewSegmentStatus, false),
                new WcfPermission(Permissions.MDIViewGroupStatus, false),
                new WcfPermission(Permissions.MDIViewInputStatus, false),
                new WcfPermission(Permissions.MDIViewStepStatus, false),
                new WcfPermission(Permissions.MDIViewCompileStatus, false),
                new WcfPermission(Permissions.MDIViewConnectionStatus, false),
                new WcfPermission(Permissions.MDIManualCompile, false),

                new WcfPermission(Permissions.MDIExportConfiguration, false)
            };

            // The array is attached as it is; nothing checks it for duplicate or missing
            // permissions, so the lines above are the only record of what this profile holds.
            profile.Permissions = permissions;

            // A new profile and a new array are created on each call, so changes a caller makes to
            // the result do not carry over to the next call or to other profiles.
            return profile;
        }

        /// <summary>
        /// Returns a new profile with most permissions granted.
        /// </summary>
        /// <returns></returns>
        public static WcfProfile AdministratorDefault()
        {
            // Identity fields as in the other generators, with Name taken from AdministratorName
            // so it matches the Administrator entry in ProtectedNameCreators.
            var profile = new WcfProfile
            {
                Name = AdministratorName,
                Delete = false,
                Id = -1,
                Protected = true,
                ReplacementProfileId = null
            };

            // Hand-written like SuperViewer's array, grouped in the same blocks, so permissions
            // added to the enum need a line here too. The first block, the tree block, the alarm
            // block and every tool and report permission are allowed. In the user block only
            // ViewUsers, CreateUser and EditUser are allowed; DeleteUser, every profile permission
            // and ManageProtectedProfiles are denied. Database import and export and
            // EditSystemSettings are denied while ViewLog, ExportLog and ViewSystemSettings are
            // allowed. Every one of the 49 permissions that SuperUserDefault switches off is
            // denied here too.
            var permissions = new[]
            {
                new WcfPermission(Permissions.MDILineHost, true),
                new WcfPermission(Permissions.MDIRefresh, true),
                new WcfPermission(Permissions.MDIOnLineIndicator, true),
                new WcfPermission(Permissions.MDIMaximizeDefinitionViewWhenItIsDisplayed, true),
                new WcfPermission(Permissions.MDITreeView, true),
                new WcfPermission(Permissions.MDIDefinitionView, true),
                new WcfPermission(Permissions.MDIManageManualCompilePermissions, true),
                new WcfPermission(Permissions.MDIShowHistory, true),
                new WcfPermission(Permissions.MDIShowDiagnostics, true),

                new WcfPermission(Permissions.MDITree, true),
                new WcfPermission(Permissions.MDIAssignmentStuff, true),
                new WcfPermission(Permissions.MDIOwnerList, true),
                new WcfPermission(Permissions.MDIStrings, true),
                new WcfPermission(Permissions.MDICommands, true),
                new WcfPermission(Permissions.MDIAdvancedOptions, true),
                new WcfPermission(Permissions.MDIRenameNode, true),
                new WcfPermission(Permissions.MDIMoveNode, true),
                new WcfPermission(Permissions.MDISearchTree, true),
                new WcfPermission(Permissions.MDIFilterTree, true),
                new WcfPermission(Permissions.MDIExportTree, true),
                new WcfPermission(Permissions.MDIImportTree, true),

                new WcfPermission(Permissions.MDIViewAlarms, true),
                new WcfPermission(Permissions.MDIAcknowledgeAlarms, true),
                new WcfPermission(Permissions.MDIClearAlarms, true),
                new WcfPermission(Permissions.MDIConfigureAlarms, true),

                new WcfPermission(Permissions.MDIViewUsers, true),
                new WcfPermission(Permissions.MDICreateUser, true),
                new WcfPermission(Permissions.MDIEditUser, true),
                new WcfPermission(Permissions.MDIDeleteUser, false),
                new WcfPermission(Permissions.MDICreateProfile, false),
                new WcfPermission(Permissions.MDIEditProfile, false),
                new WcfPermission(Permissions.MDIDeleteProfile, false),
                new WcfPermission(Permissions.MDIAssignProfile, false),
                new WcfPermission(Permissions.MDIManageProtectedProfiles, false),

                new WcfPermission(Permissions.MDIImportDatabase, false),
                new WcfPermission(Permissions.MDIExportDatabase, false),
                new WcfPermission(Permissions.MDIViewLog, true),
                new WcfPermission(Permissions.MDIExportLog, true),

                new WcfPermission(Permissions.MDIEditSystemSettings, false),
                new WcfPermission(Permissions.MDIViewSystemSettings, true),

                new WcfPermission(Permissions.MDIViewTools, true),
                new WcfPermission(Permissions.MDICreateTool, true),
                new WcfPermission(Permissions.MDIViewToolDetails, true),
                new WcfPermission(Permissions.MDISearchTools, true),
                new WcfPermission(Permissions.MDIEditTool, true),
                new WcfPermission(Permissions.MDIDeleteTool, true),
                new WcfPermission(Permissions.MDIImportTools, true),
                new WcfPermission(Permissions.MDIExportTools, true),
                new WcfPermission(Permissions.MDICalibrateTool, true),
                new WcfPermission(Permissions.MDIRetireTool, true),
                new WcfPermission(Permissions.MDIRestoreTool, true),
                new WcfPermission(Permissions.MDIViewToolHistory, true),
                new WcfPermission(Permissions.MDIPrintToolReport, true),
                new WcfPermission(Permissions.MDIEditToolLimits, true),
                new WcfPermission(Permissions.MDIResetToolCounter, true),
                new WcfPermission(Permissions.MDIAdjustToolCounter, true),
                new WcfPermission(Permissions.MDIOverrideToolLock, true),

                new WcfPermission(Permissions.MDIViewReports, true),
                new WcfPermission(Permissions.MDICreateReport, true),
                new WcfPermission(Permissions.MDIEditReport, true),
                new WcfPermission(Permissions.MDIDeleteReport, true),
                new WcfPermission(Permissions.MDIScheduleReport, true),
                new WcfPermission(Permissions.MDIEditReportTemplates, true),

                new WcfPermission(Permissions.MDIViewArea, true),
                new WcfPermission(Permissions.MDIViewSegment, true),
                new WcfPermission(Permissions.MDIViewUnit, true),
                new WcfPermission(Permissions.MDIRenameArea, true),
                new WcfPermission(Permissions.MDIViewGroup, true),
                new WcfPermission(Permissions.MDIViewInput, true),
                new WcfPermission(Permissions.MDIViewStep, true),
                new WcfPermission(Permissions.MDIRenameSegment, true),
                new WcfPermission(Permissions.MDICreateArea, false),
                new WcfPermission(Permissions.MDIDeleteArea, false),
                new WcfPermission(Permissions.MDICreateSegment, false),
                new WcfPermission(Permissions.MDIRenameUnit, true),
                new WcfPermission(Permissions.MDIViewRecipe, true),
                new WcfPermission(Permissions.MDIViewChildrenInRecipe, true),
                new WcfPermission(Permissions.MDIDeleteSegment, false),
                new WcfPermission(Permissions.MDICreateUnit, false),
                new WcfPermission(Permissions.MDIDeleteUnit, false),
                new WcfPermission(Permissions.MDICreateGroup, false),
                new WcfPermission(Permissions.MDIDeleteGroup, false),
                new WcfPermission(Permissions.MDICreateChildrenInRecipe, false),
                new WcfPermission(Permissions.MDICreateInput, false),
                new WcfPermission(Permissions.MDIDeleteInput, false),
                new WcfPermission(Permissions.MDICreateWholeNumberInput, false),
                new WcfPermission(Permissions.MDIDeleteWholeNumberInput, false),
                new WcfPermission(Permissions.MDICreateEnumeratedInput, false),
                new WcfPermission(Permissions.MDIDeleteEnumeratedInput, false),
                new WcfPermission(Permissions.MDICreateCheckUncheck, false),
                new WcfPermission(Permissions.MDIDeleteCheckUncheck, false),
                new WcfPermission(Permissions.MDICreateStep, false),
                new WcfPermission(Permissions.MDIDeleteStep, false),
                new WcfPermission(Permissions.MDIAssignInputToStep, false),
                new WcfPermission(Permissions.MDITriggerInput, false),
                new WcfPermission(Permissions.MDIUseSteps, false),
                new WcfPermission(Permissions.MDIHasAPermittedUser, false),
                new WcfPermission(Permissions.MDIAddUserToOwnerList, false),
                new WcfPermission(Permissions.MDIRemoveUserFromOwnerList, false),
                new WcfPermission(Permissions.MDIEditInput, true),
                new WcfPermission(Permissions.MDIViewOwnerList, true),
                new WcfPermission(Permissions.MDIViewStrings, true),
                new WcfPermission(Permissions.MDIViewCommands, true),
                new WcfPermission(Permissions.MDIViewCommandParameters, true),
                new WcfPermission(Permissions.MDIViewFlagStates, true),
                new WcfPermission(Permissions.MDIViewCommandHistory, true),
                new WcfPermission(Permissions.MDIViewCommandStatus, true),
                new WcfPermission(Permissions.MDIViewComponents, true),
                new WcfPermission(Permissions.MDIViewFeatures, true),
                new WcfPermission(Permissions.MDIDefineString, false),

                new WcfPermission(Permissions.MDIViewStringDetails, true),
                new WcfPermission(Permissions.MDIViewTargetStrings, true),
                new WcfPermission(Permissions.MDIViewToolpartStrings, true),
                new WcfPermission(Permissions.MDIEditString, true),
                new WcfPermission(Permissions.MDIViewStringFlags, true),
                new WcfPermission(Permissions.MDIViewStringHistory, true),
                new WcfPermission(Permissions.MDIViewStringStatus, true),
                new WcfPermission(Permissions.MDIEditStringFlags, true),
                new WcfPermission(Permissions.MDICopyTargetString, false),
                new WcfPermission(Permissions.MDIDeleteTargetString, false),
                new WcfPermission(Permissions.MDIViewStringDefinition, false),
                new WcfPermission(Permissions.MDIRenameString, true),
                new WcfPermission(Permissions.MDISearchStrings, true),
                new WcfPermission(Permissions.MDIFilterStrings, true),
                new WcfPermission(Permissions.MDIDefineToolpartStrings, false),
                new WcfPermission(Permissions.MDIRenameCommand, true),
                new WcfPermission(Permissions.MDICopyFlagsOnly, false),
                new WcfPermission(Permissions.MDICancelCommand, false),
                new WcfPermission(Permissions.MDIDeleteCommand, false),
                new WcfPermission(Permissions.MDIAddCommandToGUI, false),
                new WcfPermission(Permissions.MDIRemoveCommandFromGUI, false),
                new WcfPermission(Permissions.MDICreateCommand, false),
                new WcfPermission(Permissions.MDICreateParameterToCommand, false),
                new WcfPermission(Permissions.MDIRemoveParameterFromCommand, false),
                new WcfPermission(Permissions.MDIEditFlagStatesInCommand, false),
                new WcfPermission(Permissions.MDISetCommandAsDefault, false),
                new WcfPermission(Permissions.MDISendCommand, false),
                new WcfPermission(Permissions.MDICombineCommands, false),
                new WcfPermission(Permissions.MDIEditCommand, true),
                new WcfPermission(Permissions.MDIDeactivateComponents, false),
                new WcfPermission(Permissions.MDIActivateComponents, true),
                new WcfPermission(Permissions.MDIDeactivateFeatures, false),
                new WcfPermission(Permissions.MDIUndefineCancel, false),
                new WcfPermission(Permissions.MDIActionOutsideUnit, false),
                new WcfPermission(Permissions.MDIActivateFeatures, false),
                new WcfPermission(Permissions.MDIUndefineString, false),
                new WcfPermission(Permissions.MDIViewDeactivatedComponents, true),
                new WcfPermission(Permissions.MDIViewDeactivatedFeatures, true),
                new WcfPermission(Permissions.MDIViewUnitStatus, true),
                new WcfPermission(Permissions.MDIViewAreaStatus, true),
                new WcfPermission(Permissions.MDIViewSegmentStatus, true),
                new WcfPermission(Permissions.MDIViewGroupStatus, true),
                new WcfPermission(Permissions.MDIViewInputStatus, true),
                new WcfPermission(Permissions.MDIViewStepStatus, true),
                new WcfPermission(Permissions.MDIViewCompileStatus, true),
                new WcfPermission(Permissions.MDIViewConnectionStatus, true),
                new WcfPermission(Permissions.MDIManualCompile, false),

                new WcfPermission(Permissions.MDIExportConfiguration, true)
            };

            // As with the other hand-written profiles, the array is attached unchanged, and its
            // entries decide everything this default allows or denies.
            profile.Permissions = permissions;

            // Each call returns a fresh object, so the Administrator default can be edited by a
            // caller without affecting later calls.
            return profile;
        }

        /// <summary>
        /// Returns a new profile with some permissions granted.
        /// </summary>
        /// <returns></returns>
        public static WcfProfile MaintenanceDefault()
        {
            // Identity fields as in the other generators, with Name taken from MaintenanceName so
            // it matches the Maintenance entry in ProtectedNameCreators.
            var profile = new WcfProfile
            {
                Name = MaintenanceName,
                Delete = false,
                Id = -1,
                Protected = true,
                ReplacementProfileId = null
            };

            // Hand-written and grouped like the other arrays. Compared with AdministratorDefault,
            // the whole first block (LineHost through ShowDiagnostics) is denied, and the tree
            // block drops OwnerList, AdvancedOptions, SearchTree and ExportTree. All user,
            // profile, database and settings permissions are denied, and of the alarm block only
            // ViewAlarms remains. Tools keep viewing, creating, editing, calibrating and counter
            // reset and adjust but lose delete, import, export, retire, restore, limits and lock
            // override. Reports keep view, create and schedule. In the later view, string and
            // status blocks the one change from Administrator is that ActivateComponents is
            // denied.
            var permissions = new[]
            {
                new WcfPermission(Permissions.MDILineHost, false),
                new WcfPermission(Permissions.MDIRefresh, false),
                new WcfPermission(Permissions.MDIOnLineIndicator, false),
                new WcfPermission(Permissions.MDIMaximizeDefinitionViewWhenItIsDisplayed, false),
                new WcfPermission(Permissions.MDITreeView, false),
                new WcfPermission(Permissions.MDIDefinitionView, false),
                new WcfPermission(Permissions.MDIManageManualCompilePermissions, false),
                new WcfPermission(Permissions.MDIShowHistory, false),
                new WcfPermission(Permissions.MDIShowDiagnostics, false),

                new WcfPermission(Permissions.MDITree, true),
                new WcfPermission(Permissions.MDIAssignmentStuff, true),
                new WcfPermission(Permissions.MDIOwnerList, false),
                new WcfPermission(Permissions.MDIStrings, true),
                new WcfPermission(Permissions.MDICommands, true),
                new WcfPermission(Permissions.MDIAdvancedOptions, false),
                new WcfPermission(Permissions.MDIRenameNode, true),
                new WcfPermission(Permissions.MDIMoveNode, true),
                new WcfPermission(Permissions.MDISearchTree, false),
                new WcfPermission(Permissions.MDIFilterTree, true),
                new WcfPermission(Permissions.MDIExportTree, false),
                new WcfPermission(Permissions.MDIImportTree, true),

                new WcfPermission(Permissions.MDIViewAlarms, true),
                new WcfPermission(Permissions.MDIAcknowledgeAlarms, false),
                new WcfPermission(Permissions.MDIClearAlarms, false),
                new WcfPermission(Permissions.MDIConfigureAlarms, false),

                new WcfPermission(Permissions.MDIViewUsers, false),
                new WcfPermission(Permissions.MDICreateUser, false),
                new WcfPermission(Permissions.MDIEditUser, false),
                new WcfPermission(Permissions.MDIDeleteUser, false),
                new WcfPermission(Permissions.MDICreateProfile, false),
                new WcfPermission(Permissions.MDIEditProfile, false),
                new WcfPermission(Permissions.MDIDeleteProfile, false),
                new WcfPermission(Permissions.MDIAssignProfile, false),
                new WcfPermission(Permissions.MDIManageProtectedProfiles, false),

                new WcfPermission(Permissions.MDIImportDatabase, false),
                new WcfPermission(Permissions.MDIExportDatabase, false),
                new WcfPermission(Permissions.MDIViewLog, true),
                new WcfPermission(Permissions.MDIExportLog, false),

                new WcfPermission(Permissions.MDIEditSystemSettings, false),
                new WcfPermission(Permissions.MDIViewSystemSettings, false),

                new WcfPermission(Permissions.MDIViewTools, true),
                new WcfPermission(Permissions.MDICreateTool, true),
                new WcfPermission(Permissions.MDIViewToolDetails, true),
                new WcfPermission(Permissions.MDISearchTools, true),
                new WcfPermission(Permissions.MDIEditTool, true),
                new WcfPermission(Permissions.MDIDeleteTool, false),
                new WcfPermission(Permissions.MDIImportTools, false),
                new WcfPermission(Permissions.MDIExportTools, false),
                new WcfPermission(Permissions.MDICalibrateTool, true),
                new WcfPermission(Permissions.MDIRetireTool, false),
                new WcfPermission(Permissions.MDIRestoreTool, false),
                new WcfPermission(Permissions.MDIViewToolHistory, true),
                new WcfPermission(Permissions.MDIPrintToolReport, true),
                new WcfPermission(Permissions.MDIEditToolLimits, false),
                new WcfPermission(Permissions.MDIResetToolCounter, true),
                new WcfPermission(Permissions.MDIAdjustToolCounter, true),
                new WcfPermission(Permissions.MDIOverrideToolLock, false),

                new WcfPermission(Permissions.MDIViewReports, true),
                new WcfPermission(Permissions.MDICreateReport, true),
                new WcfPermission(Permissions.MDIEditReport, false),
                new WcfPermission(Permissions.MDIDeleteReport, false),
                new WcfPermission(Permissions.MDIScheduleReport, true),
                new WcfPermission(Permissions.MDIEditReportTemplates, false),

                new WcfPermission(Permissions.MDIViewArea, true),
                new WcfPermission(Permissions.MDIViewSegment, true),
                new WcfPermission(Permissions.MDIViewUnit, true),
                new WcfPermission(Permissions.MDIRenameArea, true),
                new WcfPermission(Permissions.MDIViewGroup, true),
                new WcfPermission(Permissions.MDIViewInput, true),
                new WcfPermission(Permissions.MDIViewStep, true),
                new WcfPermission(Permissions.MDIRenameSegment, true),
                new WcfPermission(Permissions.MDICreateArea, false),
                new WcfPermission(Permissions.MDIDeleteArea, false),
                new WcfPermission(Permissions.MDICreateSegment, false),
                new WcfPermission(Permissions.MDIRenameUnit, true),
                new WcfPermission(Permissions.MDIViewRecipe, true),
                new WcfPermission(Permissions.MDIViewChildrenInRecipe, true),
                new WcfPermission(Permissions.MDIDeleteSegment, false),
                new WcfPermission(Permissions.MDICreateUnit, false),
                new WcfPermission(Permissions.MDIDeleteUnit, false),
                new WcfPermission(Permissions.MDICreateGroup, false),
                new WcfPermission(Permissions.MDIDeleteGroup, false),
                new WcfPermission(Permissions.MDICreateChildrenInRecipe, false),
                new WcfPermission(Permissions.MDICreateInput, false),
                new WcfPermission(Permissions.MDIDeleteInput, false),
                new WcfPermission(Permissions.MDICreateWholeNumberInput, false),
                new WcfPermission(Permissions.MDIDeleteWholeNumberInput, false),
                new WcfPermission(Permissions.MDICreateEnumeratedInput, false),
                new WcfPermission(Permissions.MDIDeleteEnumeratedInput, false),
                new WcfPermission(Permissions.MDICreateCheckUncheck, false),
                new WcfPermission(Permissions.MDIDeleteCheckUncheck, false),
                new WcfPermission(Permissions.MDICreateStep, false),
                new WcfPermission(Permissions.MDIDeleteStep, false),
                new WcfPermission(Permissions.MDIAssignInputToStep, false),
                new WcfPermission(Permissions.MDITriggerInput, false),
                new WcfPermission(Permissions.MDIUseSteps, false),
                new WcfPermission(Permissions.MDIHasAPermittedUser, false),
                new WcfPermission(Permissions.MDIAddUserToOwnerList, false),
                new WcfPermission(Permissions.MDIRemoveUserFromOwnerList, false),
                new WcfPermission(Permissions.MDIEditInput, true),
                new WcfPermission(Permissions.MDIViewOwnerList, true),
                new WcfPermission(Permissions.MDIViewStrings, true),
                new WcfPermission(Permissions.MDIViewCommands, true),
                new WcfPermission(Permissions.MDIViewCommandParameters, true),
                new WcfPermission(Permissions.MDIViewFlagStates, true),
                new WcfPermission(Permissions.MDIViewCommandHistory, true),
                new WcfPermission(Permissions.MDIViewCommandStatus, true),
                new WcfPermission(Permissions.MDIViewComponents, true),
                new WcfPermission(Permissions.MDIViewFeatures, true),
                new WcfPermission(Permissions.MDIDefineString, false),

                new WcfPermission(Permissions.MDIViewStringDetails, true),
                new WcfPermission(Permissions.MDIViewTargetStrings, true),
                new WcfPermission(Permissions.MDIViewToolpartStrings, true),
                new WcfPermission(Permissions.MDIEditString, true),
                new WcfPermission(Permissions.MDIViewStringFlags, true),
                new WcfPermission(Permissions.MDIViewStringHistory, true),
                new WcfPermission(Permissions.MDIViewStringStatus, true),
                new WcfPermission(Permissions.MDIEditStringFlags, true),
                new WcfPermission(Permissions.MDICopyTargetString, false),
                new WcfPermission(Permissions.MDIDeleteTargetString, false),
                new WcfPermission(Permissions.MDIViewStringDefinition, false),
                new WcfPermission(Permissions.MDIRenameString, true),
                new WcfPermission(Permissions.MDISearchStrings, true),
                new WcfPermission(Permissions.MDIFilterStrings, true),
                new WcfPermission(Permissions.MDIDefineToolpartStrings, false),
                new WcfPermission(Permissions.MDIRenameCommand, true),
                new WcfPermission(Permissions.MDICopyFlagsOnly, false),
                new WcfPermission(Permissions.MDICancelCommand, false),
                new WcfPermission(Permissions.MDIDeleteCommand, false),
                new WcfPermission(Permissions.MDIAddCommandToGUI, false),
                new WcfPermission(Permissions.MDIRemoveCommandFromGUI, false),
                new WcfPermission(Permissions.MDICreateCommand, false),
                new WcfPermission(Permissions.MDICreateParameterToCommand, false),
                new WcfPermission(Permissions.MDIRemoveParameterFromCommand, false),
                new WcfPermission(Permissions.MDIEditFlagStatesInCommand, false),
                new WcfPermission(Permissions.MDISetCommandAsDefault, false),
                new WcfPermission(Permissions.MDISendCommand, false),
                new WcfPermission(Permissions.MDICombineCommands, false),
                new WcfPermission(Permissions.MDIEditCommand, true),
                new WcfPermission(Permissions.MDIDeactivateComponents, false),
                new WcfPermission(Permissions.MDIActivateComponents, false),
                new WcfPermission(Permissions.MDIDeactivateFeatures, false),
                new WcfPermission(Permissions.MDIUndefineCancel, false),
                new WcfPermission(Permissions.MDIActionOutsideUnit, false),
                new WcfPermission(Permissions.MDIActivateFeatures, false),
                new WcfPermission(Permissions.MDIUndefineString, false),
                new WcfPermission(Permissions.MDIViewDeactivatedComponents, true),
                new WcfPermission(Permissions.MDIViewDeactivatedFeatures, true),
                new WcfPermission(Permissions.MDIViewUnitStatus, true),
                new WcfPermission(Permissions.MDIViewAreaStatus, true),
                new WcfPermission(Permissions.MDIViewSegmentStatus, true),
                new WcfPermission(Permissions.MDIViewGroupStatus, true),
                new WcfPermission(Permissions.MDIViewInputStatus, true),
                new WcfPermission(Permissions.MDIViewStepStatus, true),
                new WcfPermission(Permissions.MDIViewCompileStatus, true),
                new WcfPermission(Permissions.MDIViewConnectionStatus, true),
                new WcfPermission(Permissions.MDIManualCompile, false),

                new WcfPermission(Permissions.MDIExportConfiguration, true)
            };

            // The array is attached unchanged; the allowed entries above are the full extent of
            // this profile.
            profile.Permissions = permissions;

            // Each call returns a fresh object, so later calls are unaffected by edits to this
            // one.
            return profile;
        }

        /// <summary>
        /// Returns a new profile with few permission granted.
        /// </summary>
        /// <returns></returns>
        public static WcfProfile SystemUserDefault()
        {
            // Identity fields as in the other generators, with Name taken from SystemUserName,
            // whose text includes a space.
            var profile = new WcfProfile
            {
                Name = SystemUserName,
                Delete = false,
                Id = -1,
                Protected = true,
                ReplacementProfileId = null
            };

            // Hand-written like the others and the narrowest of the four hand-written sets. In the
            // tree block only Tree, Strings and MoveNode are allowed; ViewAlarms is the only alarm
            // permission, and ViewLog is denied. Tools allow ViewToolDetails, SearchTools,
            // ViewToolHistory and PrintToolReport while ViewTools itself is denied, and reports
            // allow only ViewReports. Area, recipe, string and status viewing are mostly allowed,
            // but every rename, edit, create and delete entry is denied, ViewDeactivatedComponents
            // is denied while ViewDeactivatedFeatures is allowed, and ExportConfiguration is
            // denied.
            var permissions = new[]
            {
                new WcfPermission(Permissions.MDILineHost, false),
                new WcfPermission(Permissions.MDIRefresh, false),
                new WcfPermission(Permissions.MDIOnLineIndicator, false),
                new WcfPermission(Permissions.MDIMaximizeDefinitionViewWhenItIsDisplayed, false),
                new WcfPermission(Permissions.MDITreeView, false),
                new WcfPermission(Permissions.MDIDefinitionView, false),
                new WcfPermission(Permissions.MDIManageManualCompilePermissions, false),
                new WcfPermission(Permissions.MDIShowHistory, false),
                new WcfPermission(Permissions.MDIShowDiagnostics, false),

                new WcfPermission(Permissions.MDITree, true),
                new WcfPermission(Permissions.MDIAssignmentStuff, false),
                new WcfPermission(Permissions.MDIOwnerList, false),
                new WcfPermission(Permissions.MDIStrings, true),
                new WcfPermission(Permissions.MDICommands, false),
                new WcfPermission(Permissions.MDIAdvancedOptions, false),
                new WcfPermission(Permissions.MDIRenameNode, false),
                new WcfPermission(Permissions.MDIMoveNode, true),
                new WcfPermission(Permissions.MDISearchTree, false),
                new WcfPermission(Permissions.MDIFilterTree, false),
                new WcfPermission(Permissions.MDIExportTree, false),
                new WcfPermission(Permissions.MDIImportTree, false),

                new WcfPermission(Permissions.MDIViewAlarms, true),
                new WcfPermission(Permissions.MDIAcknowledgeAlarms, false),
                new WcfPermission(Permissions.MDIClearAlarms, false),
                new WcfPermission(Permissions.MDIConfigureAlarms, false),

                new WcfPermission(Permissions.MDIViewUsers, false),
                new WcfPermission(Permissions.MDICreateUser, false),
                new WcfPermission(Permissions.MDIEditUser, false),
                new WcfPermission(Permissions.MDIDeleteUser, false),
                new WcfPermission(Permissions.MDICreateProfile, false),
                new WcfPermission(Permissions.MDIEditProfile, false),
                new WcfPermission(Permissions.MDIDeleteProfile, false),
                new WcfPermission(Permissions.MDIAssignProfile, false),
                new WcfPermission(Permissions.MDIManageProtectedProfiles, false),

                new WcfPermission(Permissions.MDIImportDatabase, false),
                new WcfPermission(Permissions.MDIExportDatabase, false),
                new WcfPermission(Permissions.MDIViewLog, false),
                new WcfPermission(Permissions.MDIExportLog, false),

                new WcfPermission(Permissions.MDIEditSystemSettings, false),
                new WcfPermission(Permissions.MDIViewSystemSettings, false),

                new WcfPermission(Permissions.MDIViewTools, false),
                new WcfPermission(Permissions.MDICreateTool, false),
                new WcfPermission(Permissions.MDIViewToolDetails, true),
                new WcfPermission(Permissions.MDISearchTools, true),
                new WcfPermission(Permissions.MDIEditTool, false),
                new WcfPermission(Permissions.MDIDeleteTool, false),
                new WcfPermission(Permissions.MDIImportTools, false),
                new WcfPermission(Permissions.MDIExportTools, false),
                new WcfPermission(Permissions.MDICalibrateTool, false),
                new WcfPermission(Permissions.MDIRetireTool, false),
                new WcfPermission(Permissions.MDIRestoreTool, false),
                new WcfPermission(Permissions.MDIViewToolHistory, true),
                new WcfPermission(Permissions.MDIPrintToolReport, true),
                new WcfPermission(Permissions.MDIEditToolLimits, false),
                new WcfPermission(Permissions.MDIResetToolCounter, false),
                new WcfPermission(Permissions.MDIAdjustToolCounter, false),
                new WcfPermission(Permissions.MDIOverrideToolLock, false),

                new WcfPermission(Permissions.MDIViewReports, true),
                new WcfPermission(Permissions.MDICreateReport, false),
                new WcfPermission(Permissions.MDIEditReport, false),
                new WcfPermission(Permissions.MDIDeleteReport, false),
                new WcfPermission(Permissions.MDIScheduleReport, false),
                new WcfPermission(Permissions.MDIEditReportTemplates, false),

                new WcfPermission(Permissions.MDIViewArea, true),
                new WcfPermission(Permissions.MDIViewSegment, true),
                new WcfPermission(Permissions.MDIViewUnit, true),
                new WcfPermission(Permissions.MDIRenameArea, false),
                new WcfPermission(Permissions.MDIViewGroup, true),
                new WcfPermission(Permissions.MDIViewInput, true),
                new WcfPermission(Permissions.MDIViewStep, true),
                new WcfPermission(Permissions.MDIRenameSegment, false),
                new WcfPermission(Permissions.MDICreateArea, false),
                new WcfPermission(Permissions.MDIDeleteArea, false),
                new WcfPermission(Permissions.MDICreateSegment, false),
                new WcfPermission(Permissions.MDIRenameUnit, false),
                new WcfPermission(Permissions.MDIViewRecipe, true),
                new WcfPermission(Permissions.MDIViewChildrenInRecipe, true),
                new WcfPermission(Permissions.MDIDeleteSegment, false),
                new WcfPermission(Permissions.MDICreateUnit, false),
                new WcfPermission(Permissions.MDIDeleteUnit, false),
                new WcfPermission(Permissions.MDICreateGroup, false),
                new WcfPermission(Permissions.MDIDeleteGroup, false),
                new WcfPermission(Permissions.MDICreateChildrenInRecipe, false),
                new WcfPermission(Permissions.MDICreateInput, false),
                new WcfPermission(Permissions.MDIDeleteInput, false),
                new WcfPermission(Permissions.MDICreateWholeNumberInput, false),
                new WcfPermission(Permissions.MDIDeleteWholeNumberInput, false),
                new WcfPermission(Permissions.MDICreateEnumeratedInput, false),
                new WcfPermission(Permissions.MDIDeleteEnumeratedInput, false),
                new WcfPermission(Permissions.MDICreateCheckUncheck, false),
                new WcfPermission(Permissions.MDIDeleteCheckUncheck, false),
                new WcfPermission(Permissions.MDICreateStep, false),
                new WcfPermission(Permissions.MDIDeleteStep, false),
                new WcfPermission(Permissions.MDIAssignInputToStep, false),
                new WcfPermission(Permissions.MDITriggerInput, false),
                new WcfPermission(Permissions.MDIUseSteps, false),
                new WcfPermission(Permissions.MDIHasAPermittedUser, false),
                new WcfPermission(Permissions.MDIAddUserToOwnerList, false),
                new WcfPermission(Permissions.MDIRemoveUserFromOwnerList, false),
                new WcfPermission(Permissions.MDIEditInput, false),
                new WcfPermission(Permissions.MDIViewOwnerList, true),
                new WcfPermission(Permissions.MDIViewStrings, true),
                new WcfPermission(Permissions.MDIViewCommands, true),
                new WcfPermission(Permissions.MDIViewCommandParameters, true),
                new WcfPermission(Permissions.MDIViewFlagStates, true),
                new WcfPermission(Permissions.MDIViewCommandHistory, true),
                new WcfPermission(Permissions.MDIViewCommandStatus, true),
                new WcfPermission(Permissions.MDIViewComponents, true),
                new WcfPermission(Permissions.MDIViewFeatures, true),
                new WcfPermission(Permissions.MDIDefineString, false),

                new WcfPermission(Permissions.MDIViewStringDetails, true),
                new WcfPermission(Permissions.MDIViewTargetStrings, true),
                new WcfPermission(Permissions.MDIViewToolpartStrings, true),
                new WcfPermission(Permissions.MDIEditString, false),
                new WcfPermission(Permissions.MDIViewStringFlags, true),
                new WcfPermission(Permissions.MDIViewStringHistory, true),
                new WcfPermission(Permissions.MDIViewStringStatus, true),
                new WcfPermission(Permissions.MDIEditStringFlags, false),
                new WcfPermission(Permissions.MDICopyTargetString, false),
                new WcfPermission(Permissions.MDIDeleteTargetString, false),
                new WcfPermission(Permissions.MDIViewStringDefinition, false),
                new WcfPermission(Permissions.MDIRenameString, false),
                new WcfPermission(Permissions.MDISearchStrings, true),
                new WcfPermission(Permissions.MDIFilterStrings, true),
                new WcfPermission(Permissions.MDIDefineToolpartStrings, false),
                new WcfPermission(Permissions.MDIRenameCommand, false),
                new WcfPermission(Permissions.MDICopyFlagsOnly, false),
                new WcfPermission(Permissions.MDICancelCommand, false),
                new WcfPermission(Permissions.MDIDeleteCommand, false),
                new WcfPermission(Permissions.MDIAddCommandToGUI, false),
                new WcfPermission(Permissions.MDIRemoveCommandFromGUI, false),
                new WcfPermission(Permissions.MDICreateCommand, false),
                new WcfPermission(Permissions.MDICreateParameterToCommand, false),
                new WcfPermission(Permissions.MDIRemoveParameterFromCommand, false),
                new WcfPermission(Permissions.MDIEditFlagStatesInCommand, false),
                new WcfPermission(Permissions.MDISetCommandAsDefault, false),
                new WcfPermission(Permissions.MDISendCommand, false),
                new WcfPermission(Permissions.MDICombineCommands, false),
                new WcfPermission(Permissions.MDIEditCommand, false),
                new WcfPermission(Permissions.MDIDeactivateComponents, false),
                new WcfPermission(Permissions.MDIActivateComponents, false),
                new WcfPermission(Permissions.MDIDeactivateFeatures, false),
                new WcfPermission(Permissions.MDIUndefineCancel, false),
                new WcfPermission(Permissions.MDIActionOutsideUnit, false),
                new WcfPermission(Permissions.MDIActivateFeatures, false),
                new WcfPermission(Permissions.MDIUndefineString, false),
                new WcfPermission(Permissions.MDIViewDeactivatedComponents, false),
                new WcfPermission(Permissions.MDIViewDeactivatedFeatures, true),
                new WcfPermission(Permissions.MDIViewUnitStatus, true),
                new WcfPermission(Permissions.MDIViewAreaStatus, true),
                new WcfPermission(Permissions.MDIViewSegmentStatus, true),
                new WcfPermission(Permissions.MDIViewGroupStatus, true),
                new WcfPermission(Permissions.MDIViewInputStatus, true),
                new WcfPermission(Permissions.MDIViewStepStatus, true),
                new WcfPermission(Permissions.MDIViewCompileStatus, true),
                new WcfPermission(Permissions.MDIViewConnectionStatus, true),
                new WcfPermission(Permissions.MDIManualCompile, false),

                new WcfPermission(Permissions.MDIExportConfiguration, false)
            };

            // Attached unchanged, so the entries above are the whole of this profile.
            profile.Permissions = permissions;

            // Returns a new profile on every call, so callers cannot change the System User
            // default through this object.
            return profile;
        }

        /// <summary>
        /// Private, yet still callable from outside through NoAccessProfile.Generator, which holds
        /// this method as a delegate. Its Name is the literal "No Access" rather than a shared
        /// field, so it must be kept equal to the name given to NoAccessProfile.
        /// </summary>
        private static WcfProfile NoAccessDefault()
        {
            // Built from the enum like SuperUserDefault, but with every value denied and nothing
            // switched back on, so any permission added to the enum is denied here automatically.
            // Each call makes new WcfPermission objects, so the fallback profile handed out by one
            // call does not share any permission objects with another.
            return new WcfProfile
            {
                Name = "No Access",
                Delete = false,
                Id = -1,
                Protected = true,
                ReplacementProfileId = null,
                Permissions = System.Enum.GetValues(typeof(Permissions)).Cast<Permissions>().Select(p => new WcfPermission(p, false)).ToArray()
            };
        }
        #endregion
    }
}

/*
 * Maps the text in an import's Units column to unit ids. When it is built, it caches every unit
 * and whether the current employee may add units at the root location. Restart must be called
 * before each import: it resets the create-all choice, finds the Units column and warns when that
 * column is mapped. GetUnitsId defers to the shared GetWithCreatePrompt, passing a creator that
 * saves a new unit through UnitsGuiUpdater.
 */
using System.Collections.Generic;
using System.Data;
using Database.Getters;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer
{
    /// <summary>
    /// Manages converting values from the import file into Units IDs
    /// </summary>
    internal class UnitsGetter : AbstractToolImporterGetter
    {
        // Cached from db
        private readonly List<WcfUnit> mUnits;

        /// <summary>
        /// Checked once, at construction, against the root location rather than any particular
        /// device location.
        /// </summary>
        private readonly bool mCanAddUnits;
        /// <summary>
        /// Records a "create all" answer. Each import resets it to the no-prompt setting, and the
        /// callback in GetUnitsId sets it to true.
        /// </summary>
        private bool mCreateAllUnits;
        /// <summary>
        /// A negative value means the Units column is unmapped, which also suppresses the warning.
        /// </summary>
        private int mColumnIndex;

        public UnitsGetter(IDisplayManagerInfo info, System.Data.Common.DbConnection dbConnectionCtorOnly, bool createWithoutPrompts = false)
            : base(info, createWithoutPrompts)
        {
            mUnits = new WcfUnitGetter(dbConnectionCtorOnly).GetAll();
            mCanAddUnits = new Database.Update.LocationTreeDb(dbConnectionCtorOnly).PermissionCheck(info.CurrentEmployee.Id,
                EventLog.ROOT_LOCATION_ID,
                Permissions.Add_Units);
        }

        /// <summary>
        /// Called before each import to init fields from last time and determine column header indices
        /// </summary>
        public void Restart(NameId[] mappedColumns)
        {
            mCreateAllUnits = mCreateWithoutPrompts;

            mColumnIndex = FindMappedColumn((int)ToolImportMappableFields.Units, mappedColumns);

            ShowUnitsWarning();
        }

        private void ShowUnitsWarning()
        {
            // The warning appears only when the column is mapped and prompts are allowed, and it
            // waits until the user closes it.
            if(mColumnIndex >= 0 && !mCreateWithoutPrompts)
            {
                MessageOverlayVM.LaunchInOverlayAndWait(mInfo, $"{GUIStrings.Warning}: {GUIStrings.ImportedUnitsWarning}");
            }
        }

        /// <summary>
        /// Prompts with Units Create if needed and necessary
        /// </summary>
        public int? GetUnitsId(DataRow row)
        {
            // mCreateAllUnits is passed by value, so the setter lambda is what carries a "create
            // all" answer forward to later rows.
            return GetWithCreatePrompt(
                row,
                mColumnIndex,
                mUnits,
                mCreateAllUnits,
                GUIStrings.Units,
                () => mCreateAllUnits = true,
                mCanAddUnits,
                item => // Create tool system Unit
                {
                    // A new unit gets an Id of -1 and the file's text as its custom text; the
                    // updater's resulting Update is what the caller receives.
                    UnitsGuiUpdater updater = new UnitsGuiUpdater(new WcfUnit
                    {
                        Id = -1,
                        CustomText = new WcfCustomText(item)
                    });
                    updater.Execute(mInfo);
                    return updater.Update;
                },
                ConditionLocations.ImporterCreateUnit
                );
        }
    }
}

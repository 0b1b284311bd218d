/*
 * Edits units of measure, whose only editable content is custom text. GetCustomText opens its own
 * connection from the connection string, and the using block disposes it even when the lookup
 * throws. Saving and deleting both build a WcfUnit from the selected id and the info editor's
 * custom text and differ only in the Delete flag.
 */
using Database;
using Database.Getters;
using GuiShared.GuiUpdaters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Units
{
    public class UnitsMainEditorVM : BaseObjectMainEditor
    {
        public UnitsMainEditorVM(IDisplayManagerInfo info) : base(info, Permissions.Add_Edit_Units)
        { }
        
        protected override WcfCustomText GetCustomText(int id)
        {
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                // The null-conditional returns null custom text when no unit has this id.
                return new WcfUnitGetter(dbConnection).GetByPrimaryKey(id)?.CustomText;
            }
        }

        /// <summary>
        /// Delete is set to true here, while GetUpdate below sends the same unit with Delete false.
        /// </summary>
        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore) => 
            new UnitsGuiUpdater(new WcfUnit() { Id = mSelectedId, CustomText = InfoEditor.GetCustomTextUpdate(), Delete = true});

        public override void GetUpdate(System.Action<IGuiUpdaterManager> callback) => 
            callback(new UnitsGuiUpdater(new WcfUnit() { Id = mSelectedId, CustomText = InfoEditor.GetCustomTextUpdate(), Delete = false }));
    }
}

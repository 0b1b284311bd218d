/*
 * Abstract mass-edit target for one category, always tied to the root location, which subclasses
 * turn into a category update.
 */
using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Categories
{
    public abstract class AbstractCategoryMassEditTarget : BaseObjectTarget
    {
        public AbstractCategoryMassEditTarget(WcfCategory category)
            : base(category.Id, EventLog.ROOT_LOCATION_ID)
        { }

        public abstract WcfCategoryUpdate GetCategoryUpdate();
    }
}

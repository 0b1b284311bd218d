/*
 * An ID card that selects a work location by ID, optional generic ID and work order.
 */
using ToolControlSystem.Interfaces;

namespace GuiShared
{
    public interface IWorkLocationIdCard : IAbstractIdCard
    {
        void ChangeSelection(int locationId, int? genericId, string workOrder);
    }
}

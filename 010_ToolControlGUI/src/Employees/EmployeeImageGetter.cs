/*
 * Builds the request for an employee's picture, keyed by employee id and image timestamp. FileInfo
 * is left unset when there is no employee, or when there is no image and no override path.
 * DefaultImage supplies the application's Employee_Image resource.
 */
using ToolControlGUI.Shared.Images;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
    public class EmployeeImageGetter : AbstractImageGetter
    {
        protected override ImageSource DefaultImage => System.Windows.Application.Current.FindResource("Employee_Image") as BitmapImage;

        public EmployeeImageGetter(WcfEmployee employee, IStreamingInfo streamInfo, string filePathOverride = null)
            : base(streamInfo, filePathOverride, 0)
        {
            if (employee == null)
            {
                return;
            }
            if (employee.ImageUpdated == null && filePathOverride == null)
            {
                return;
            }

            // With an override path but no ImageUpdated, the timestamp ticks are 0.
            FileInfo = new WcfFileTransferRequest
            {
                Type = FileTypes.EmployeeImage,
                TypeIndex = employee.Id,
                TimeStampTicks = employee.ImageUpdated?.Ticks ?? 0
            };
        }
    }
}

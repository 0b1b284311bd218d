/*
 * Saves an attachment pulled from the service to a local file, then shows a success view for that
 * file.
 */
using System.IO;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    public static class WcfAttachmentPullRequestExtensions
    {
        public static void Download(this WcfAttachmentPullRequest request, IDisplayManagerInfo info, string destFilePath)
        {
            // The wrapper turns service faults into ToolControlException, and a null stream is
            // treated as no data.
            Stream fileStream = GuiShared.ServiceInterface.ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => info.PullFileFromService(request));
            if(fileStream != null)
            {
                // Both streams are disposed before the success view opens. FileMode.Create
                // overwrites any existing file at destFilePath.
                using (fileStream)
                using (FileStream outputStream = new FileStream(destFilePath, FileMode.Create))
                {
                    fileStream.CopyTo(outputStream);
                }
                new AttachmentGetSuccessVM(info, new FileInfo(destFilePath)).Launch();
            }
            else
            {
                // No output file is created in this case, and the condition is reported against
                // CloudAccountKitAttachmentsContainer_DataLoading.
                throw new ToolControlException(new ConditionInfo(ConditionCodes.NoDataFound, ConditionLocations.CloudAccountKitAttachmentsContainer_DataLoading), null);
            }
        }
    }
}

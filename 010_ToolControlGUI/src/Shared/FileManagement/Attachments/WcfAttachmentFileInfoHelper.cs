/*
 * Wraps the service's attachment operations for GUI callers: fetching the list for an object,
 * adding a link and deleting an attachment. Each method runs its call through the display
 * manager's service wrapper inside ExceptionWrapper, so callers only receive ToolControlException,
 * tagged with the operation's condition location. Add and Delete are extension methods on
 * WcfAttachmentFileInfo, so code holding an attachment can call attachmentInfo.Add(info, type,
 * id), as the importer does.
 */
using System;
using System.Collections.Generic;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    public static class WcfAttachmentFileInfoHelper
    {
        public static List<WcfAttachmentFileInfo> Get(IDisplayManagerInfo info, WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId)
        {
            // This is assigned inside the lambda because ExceptionWrapper takes an Action and
            // returns nothing. If the call throws, the exception propagates and this value is
            // never returned.
            List<WcfAttachmentFileInfo> result = null;
            ExceptionWrapper(
                ConditionLocations.AttachmentFileInfoHelper_Get,
                () => {
                    result = info.ServiceWrapper.TryServiceOp_Exception(
                        ConditionLocations.AttachmentFileInfoHelper_Get,
                        () => info.ServiceInterface.GetAttachmentInfo(objectType, objectId)
                    );
                }
            );

            return result;
        }        

        public static void Add(this WcfAttachmentFileInfo attachmentInfo, IDisplayManagerInfo info, WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId)
        {
            ExceptionWrapper(
                ConditionLocations.AttachmentFileInfoHelper_Add,
                () => {
                    info.ServiceWrapper.TryServiceOp_Exception(
                        ConditionLocations.AttachmentFileInfoHelper_Add,
                        () => info.ServiceInterface.AddAttachmentLink(objectType, objectId, attachmentInfo)
                    );
                }
            );
        }

        public static void Delete(this WcfAttachmentFileInfo attachmentInfo, IDisplayManagerInfo info, WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId)
        {
            ExceptionWrapper(
                ConditionLocations.AttachmentFileInfoHelper_Remove,
                () => {
                    info.ServiceWrapper.TryServiceOp_Exception(
                        ConditionLocations.AttachmentFileInfoHelper_Remove,
                        () => info.ServiceInterface.DeleteAttachment(objectType, objectId, attachmentInfo)
                    );
                }
            );
        }

        /// <summary>
        /// ToolControlException is rethrown unchanged so its existing condition code and details
        /// survive. Any other exception becomes UnexpectedException at the given location, with the
        /// original exception passed along.
        /// </summary>
        private static void ExceptionWrapper(ConditionLocations location, Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (ToolControlException)
            {
                throw;
            }
            catch(Exception ex)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedException, location), ex);
            }
        }
    }
}

using Database;
using Database.Getters;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;
using GuiShared.ViewModels;
using Database.DisplayClasses;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    /// <summary>
    /// Checks certifications and optional PIN confirmation for each tool in one issue session. A
    /// single instance keeps the PIN confirmation, so the prompt is shown at most once per
    /// successful entry.
    /// </summary>
    public class IssuedToolCertificationChecker
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly List<WcfIdRelation> mEmployeeCertifications;
        private readonly WcfEmployeePin mEmployeePin;
        private bool mPinConfirmed;

        /// <summary>
        /// The PIN is loaded only when the employee holds at least one certification. Without
        /// certifications, any tool requiring one fails before the PIN is looked at.
        /// </summary>
        internal IssuedToolCertificationChecker(IDisplayManagerInfo info, int currentEmployeeId)
        {
            mInfo = info;

            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();

                mEmployeeCertifications = new EmployeeCertificationsGetter(conn).FilterByEmployeeId(currentEmployeeId);
                if (mEmployeeCertifications.Count > 0)
                {
                    mEmployeePin = new WcfEmployeePinGetter(conn).GetByPrimaryKey(currentEmployeeId);
                }
            }
        }

        /// <summary>
        /// The callback receives the combined result. For a top parent, the parent and each
        /// distinct-master child must all pass, and the first failure ends the chain with false.
        /// </summary>
        internal void Check(ToolDisplay tool, int inactivityTimeoutSeconds, Action<bool> callback, Func<int, IToolDisplay> toolDisplayGetter = null)
        {
            Queue<WcfTool> topParentChildrenQueue = null;
            Action<bool> resultHandler = null;

            // Assigned after declaration so the delegate can pass itself as the callback for each
            // child check, giving a sequential chain.
            resultHandler = delegate (bool result)
            {
                if (result && tool.IsTopParent())
                {
                    // This part of delegate was getting the child tools. However, the tool display 
                    // might have already queried the children and still be waiting for response from the UI
                    // when we query the children again here and calls Check on them. By not queueing up
                    // dialogs, we're returnin the method and the tool list will close for each child we
                    // verify... which leaves the dialog queued up and still waiting to be answered by the
                    // user...which might be a different section of tools if we messed with the dialog queue. Egads.
                    // Also, since the subsequent check is on a child tool, the child's certification could then
                    // cancel out the whole list of tools. The whole design of this had to be changed. We
                    // need a child tool collection available at this point that is queueing the children.
                    Queue<WcfTool> queue;

                    // The children are loaded only on the first successful result; later calls
                    // drain the same captured queue until it is empty.
                    if (topParentChildrenQueue == null)
                    {
                        List<WcfTool> children;

                        using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            conn.Open();

                            children = new WcfToolGetter(conn).FilterByChildrenOfTopParentRequiringCertification(tool.Id);

                            // When there are multiple tools with the same master tool ID, create only one
                            // check for certification.
                            queue = new Queue<WcfTool>(children.GroupBy(t => t.MasterToolID).Select(grp => grp.First()));
                        }

                        topParentChildrenQueue = queue;
                    }
                    else
                    {
                        queue = topParentChildrenQueue;
                    }

                    if (queue.Count > 0)
                    {
                        // Return without calling callback here; the final child's result reaches
                        // callback through this same handler.
                        Check(queue.Dequeue(), inactivityTimeoutSeconds, resultHandler, toolDisplayGetter);
                        return;
                    }
                }

                // Pass the result on to the original callback delegate
                callback(result);
            };

            // The lookup returns the in-hand display for the top tool and falls back to
            // toolDisplayGetter for children. toolDisplayGetter may be null, and any exception it
            // throws is not caught here.
            Check(
                tool.ToolInfo,
                inactivityTimeoutSeconds,
                resultHandler,
                delegate (int toolId)
                {
                    // The top tool itself is already at hand
                    if (tool.Id == toolId)
                    {
                        return tool;
                    }

                    return toolDisplayGetter(toolId);
                });
        }

        private void Check(WcfTool tool, int inactivityTimeoutSeconds, Action<bool> callback, Func<int, IToolDisplay> toolDisplayGetter = null)
        {
            // A provided display takes priority; a null result falls through to a database load.
            Func<int, IToolDisplay> toolDisplayGetterFunc = delegate (int toolId)
            {
                // If the request came from somewhere else, go ahead and use the provided function to retreive the tool display.
                IToolDisplay providedDisplay = toolDisplayGetter?.Invoke(toolId);
                if (providedDisplay != null)
                {
                    return providedDisplay;
                }

                // Otherwise, we have to retrieve the tool display from the database ourselves.
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();

                    return new ToolDisplayGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(toolId);
                }
            };

            List<WcfCertification> cert;

            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();

                cert = new WcfCertificationGetter(conn).FilterByMasterToolId(tool.MasterToolID);
            }

            // Check whether we have the required certifications. If not, do not allow issue.
            if (cert.Select(rc => rc.Id).Except(mEmployeeCertifications.Select(ec => ec.Id2)).ToList().Count > 0)
            {
                var toolDisplay = toolDisplayGetterFunc(tool.ID);
                new MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.MissingRequiredCertification + Environment.NewLine + toolDisplay.PrimaryGridData + "/" + toolDisplay.ToolDescriptionString, mInfo, () => callback(false), inactivityTimeoutSeconds).Launch();
                return;
            }

            // If we're already confirmed for PIN on this servicing interview, then don't show the prompt again...
            if (mPinConfirmed || cert.All(rc => !rc.PinRequired))
            {
                // Completed on a background task so that success, like the dialog paths, returns
                // before the callback runs.
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => callback(true));
                return;
            }

            // Check whether we need to confirm PINs
            if (mEmployeePin == null)
            {
                // At least one cert here must require a PIN, since the all-not-required case
                // returned above, so index 0 exists. For example, 3 PIN certs give "Name, ...
                // (+2)". certString is not shown to the user.
                var pinCertList = cert.Where(rc => rc.PinRequired).ToList();
                string certString = pinCertList[0].CustomText.ToString();

                if (pinCertList.Count > 1)
                {
                    certString += $", ... (+{pinCertList.Count - 1})";
                }

                var toolDisplay = toolDisplayGetterFunc(tool.ID);
                new MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.RequiredEmployeePinCodeNotSetup + Environment.NewLine + toolDisplay.PrimaryGridData + "/" + toolDisplay.ToolDescriptionString, mInfo, () => callback(false), inactivityTimeoutSeconds).Launch();
                return;
            }

            var tool2 = toolDisplayGetterFunc(tool.ID);
            // A failed confirmation resets mPinConfirmed to false, so the next tool prompts again.
            WcfEmployeePinHelper.PromptForPinConfirmation(mEmployeePin, mInfo, delegate (bool confirmed) { mPinConfirmed = confirmed; callback(confirmed); }, inactivityTimeoutSeconds, tool2.PrimaryGridData + "/" + tool2.ToolDescriptionString);
        }
    }
}

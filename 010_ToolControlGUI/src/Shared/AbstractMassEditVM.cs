/*
 * Runs a mass edit as a flow of user prompts. Execute loads the items through a short-lived
 * database connection and passes them to an optional hook that can stop the run. It then reports
 * the items that cannot be changed and asks the user to confirm the rest. On a yes, the supported
 * items are sent on a background task and the outcome is written to the progress log. Derived
 * classes supply the item lookup, prompt text, sending and failure text, and can use
 * SendMassUpdatesToService and FormatFailureExplanation to send in batches and describe failures.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Database;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using Common;
using Environment = System.Environment;

namespace ToolControlGUI.Shared
{
    public abstract partial class AbstractMassEditVM<T_REQUEST> : AbstractProgressLogVM, ILaunchAndExecute where T_REQUEST : IMassEditRequest
    {

        /// <summary>
        /// Set once by the constructor for derived classes; nothing in this class reads it.
        /// </summary>
        protected T_REQUEST mEditRequest;

        /// <summary>
        /// Execute calls this with a connection it has just opened and disposes right after, so the
        /// returned items must not rely on that connection later.
        /// </summary>
        protected abstract List<IMassEditItem> MassEditItemsGetter(DbConnection dbConnection);

        protected abstract string GetUserPromptToConfirm(int itemCount);

        /// <summary>
        /// Receives only items whose IsUnsupportedRequest is false; a false result makes the
        /// failure path log ReportFailureExplanation instead of showing the success message.
        /// </summary>
        protected abstract bool SendUpdateGroupToService(IEnumerable<IMassEditItem> massUpdates);

        protected abstract List<string> ReportFailureExplanation();

        protected AbstractMassEditVM(T_REQUEST editRequest, string userInstructions, IDisplayManagerInfo info) : base(userInstructions, info)
        {
            mEditRequest = editRequest;
        }

        public virtual void Execute()
        {
            List<IMassEditItem> massEditItems;
            // The connection is used only for the lookup and is disposed before any hook, prompt
            // or service call runs.
            using (var dbConnection = Database.DalFactory.GetDbConnection(this.Info.DbConnectionString))
            {
                dbConnection.Open();
                massEditItems = this.MassEditItemsGetter(dbConnection);
            }

            // The hook may edit the list in place before the prompt counts it; returning false
            // cancels without any prompt.
            if (PerformAdditionalProcessingToListOfUpdates(massEditItems))
            {
                PromptUserToConfirmOperation(massEditItems);
            }
            else
            {
                CancelCommandExecute();
            }
        }

        /// <summary>
        /// Asks the user to confirm the change of the supported items, naming how many are left
        /// out; a yes sends the updates, a no cancels. With no supported item there is nothing to
        /// confirm: the user is told and the operation cancels.
        /// </summary>
        protected virtual void PromptUserToConfirmOperation(List<IMassEditItem> massEditItems)
        {
            // Unsupported items are counted per ErrorType, so 3 items with one reason and 1 with
            // another give two lines such as "3 Items: reason"; the reason text comes from the
            // type converter for ChangeProhibitedReasons.
            int supportedCount = massEditItems.Count(m => !m.IsUnsupportedRequest);
            var unsupported = massEditItems.Where(m => m.IsUnsupportedRequest)
                .GroupBy(m => m.ErrorType)
                .Select(g => $"{g.Count()} {GUIStrings.Items}: {System.ComponentModel.TypeDescriptor.GetConverter(typeof(ChangeProhibitedReasons)).ConvertToString(g.Key)}")
                .ToList();
            unsupported.ForEach(UpdateProgress);

            // With nothing supported the dialog would confirm zero changes, so only the reasons
            // are shown and closing the message cancels.
            if (supportedCount == 0)
            {
                new MessageOverlayVM(string.Join(Environment.NewLine, unsupported), Info, CancelCommandExecute).Launch();
                return;
            }

            string prompt = GetUserPromptToConfirm(supportedCount);
            string additional = GetAdditionalPromptString(supportedCount);
            if (additional != null)
                prompt += Environment.NewLine + additional;
            if (unsupported.Count > 0)
                prompt += Environment.NewLine + string.Join(Environment.NewLine, unsupported);

            // The whole list is passed on, but SendUpdateToService filters out unsupported items
            // again before sending.
            new DialogOverlayVM(prompt, Info, confirmed =>
            {
                if (confirmed)
                    SendUpdateToService(massEditItems);
                else
                    CancelCommandExecute();
            }).Launch();
        }

        protected virtual bool PerformAdditionalProcessingToListOfUpdates(List<IMassEditItem> massEditItems)
        {
            return true;
        }

        protected virtual string GetAdditionalPromptString(int itemCount)
        {
            return null;
        }

        /// <summary>
        /// Null means no limit; when set, each list handed to the send delegate is checked, which
        /// is one batch when batching applies.
        /// </summary>
        protected virtual int? MaxMassItems { get; }

        protected virtual bool SupportBatching(List<IMassEditItem> updates)
        {
            return true;
        }

        private void SendUpdateToService(List<IMassEditItem> massUpdates)
        {
            // The send runs on a background task with its own error display, so the dialog
            // callback returns at once.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.OverlayDialog_ProcessAboveLimitMassUpdates, this.Info, () =>
            {
                UpdateProgress(GUIStrings.PleaseWait + " ");

                if (SendUpdateGroupToService(massUpdates.Where(m => !m.IsUnsupportedRequest)))
                {
                    string updateSuccessString = $"{GUIStrings.Complete}: {GUIStrings.Success}";

                    UpdateProgress(updateSuccessString);
                    // The addendum, when present, follows a blank line, and closing the message
                    // ends the command through CancelCommandExecute.
                    new MessageOverlayVM(string.IsNullOrEmpty(WarningStringAddendum) ? updateSuccessString : $"{updateSuccessString}\n\n{WarningStringAddendum}", this.Info, CancelCommandExecute).Launch();
                }
                else
                {
                    // On failure the explanation is only written to the progress log; no message
                    // overlay is launched on this path.
                    UpdateProgress($"{GUIStrings.FinishedWithErrors} : {Environment.NewLine}{string.Join(Environment.NewLine, ReportFailureExplanation())}");

                    if (!string.IsNullOrEmpty(WarningStringAddendum))
                    {
                        UpdateProgress(WarningStringAddendum);
                    }
                }
            });
        }

        /// <summary>
        /// Sends the list through sendUpdate, in batches of itemsPerBatch when SupportBatching
        /// allows and the list is larger than one batch. A failed batch does not stop later ones;
        /// each failure is returned as (items counted as failed, total items, condition), and an
        /// empty list means every send succeeded.
        /// </summary>
        protected List<(int, int, ConditionInfo)> SendMassUpdatesToService(List<IMassEditItem> massUpdates, Action<List<IMassEditItem>> sendUpdate, string updatePrepend = null, int itemsPerBatch = 250)
        {
            void SendUpdates(List<IMassEditItem> updates)
            {
                try
                {
                    // Exceeding the cap throws before sendUpdate runs, and the throw is caught
                    // below like any other send failure.
                    if (MaxMassItems != null && updates.Count > MaxMassItems)
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.GeneralBadRequest, ConditionLocations.SendMassUpdatesToService)
                        {
                            Details = $"{GUIStrings.ExceededMassEditItems} {MaxMassItems}"
                        });
                    }

                    sendUpdate(updates);
                }
                catch (ToolControlValidationException ex)
                {
                    // Validation errors are appended to the condition details so the caller's
                    // failure text lists them; the same exception is then rethrown.
                    ex.Condition.Details += string.Join(Environment.NewLine, ex.ValidationErrors.Select(r => r.ToDisplayString()));
                    throw;
                }
                catch (ToolControlException)
                {
                    throw;  
                }
                catch (Exception ex)
                {
                    // Any other exception is wrapped as an unexpected-error ToolControlException
                    // so the batch loop below records it instead of letting it escape.
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedError, ConditionLocations.SendMassUpdatesToService, ex.Message), ex);
                }
            }

            void RefreshProgressCount(int count)
            {
                string countProgress = $"({count}/{massUpdates.Count})";

                if (updatePrepend != null)
                {
                    countProgress = updatePrepend + countProgress;
                }

                RefreshProgressBar(countProgress, false);
            }

            var failResponses = new List<(int, int, ConditionInfo)>();

            // A list of exactly itemsPerBatch items or fewer goes in one send.
            if (SupportBatching(massUpdates) && massUpdates.Count > itemsPerBatch)
            {
                // With 600 items and 250 per batch, i runs 0, 1, 2 and sends items 0-249, 250-499
                // and 500-599; the progress shows 0/600, 250/600 and 500/600 before each send.
                for (int i = 0; (i * itemsPerBatch) < massUpdates.Count; i++)
                {
                    var updates = massUpdates.Skip(i * itemsPerBatch).Take(itemsPerBatch).ToList();
                    try
                    {
                        RefreshProgressCount(i * itemsPerBatch);
                        SendUpdates(updates);
                    }
                    catch (ToolControlException ex)
                    {
                        // A failure is counted as every item from this batch to the end, so a
                        // failing second batch of 600 records 350/600 even though the third batch
                        // is still sent.
                        var failCount = massUpdates.Count - (i * itemsPerBatch);
                        ex.Condition.Details += $"{GUIStrings.Items} {GUIStrings.Failed} ({failCount}/{massUpdates.Count})";
                        failResponses.Add((failCount, massUpdates.Count, ex.Condition));
                    }
                }
            }
            else
            {
                try
                {
                    RefreshProgressCount(0);
                    SendUpdates(massUpdates);
                }
                catch (ToolControlException ex)
                {
                    // Without batching a failure counts the whole list as failed.
                    failResponses.Add((massUpdates.Count, massUpdates.Count, ex.Condition));
                }
            }

            // The final count is shown as complete whether or not any send failed.
            RefreshProgressCount(massUpdates.Count);

            return failResponses;
        }

        /// <summary>
        /// Each error becomes one line such as "   Failed - device: 350/600 items: short text
        /// (details)"; tabs and line breaks are stripped so one error stays on one line, and lines
        /// longer than 1024 characters are cut to 1024 and end with " ... ".
        /// </summary>
        protected IEnumerable<string> FormatFailureExplanation(List<(int, int, ConditionInfo)> errors, string itemName, string deviceDisplayName = null)
        {
            return errors.Select(
                     d => "   " + GUIStrings.Failed + " - " + (string.IsNullOrWhiteSpace(deviceDisplayName)? string.Empty : $"{deviceDisplayName}: ")  
                     + $"{d.Item1}/{d.Item2} {itemName}:" + " " + d.Item3.ShortDisplay + " (" + d.Item3.Details + ")")
                 .Select(d => Regex.Replace(d, @"\t|\n|\r", "")) // remove escape characters for tabs and new lines
                 .Select(d => d.Length <= 1024 ? d : d.Substring(0, 1024) + " ... "); //truncate display
        }

        protected virtual string WarningStringAddendum => null;

    }
}

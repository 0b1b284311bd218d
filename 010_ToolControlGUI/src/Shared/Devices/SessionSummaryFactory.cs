namespace ToolControlGUI.Shared.Devices
{
    using Database.DisplayClasses;
    using GuiShared;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ToolControlGUI.Tools.DisplayClasses;
    using ToolControlGUI.Tools.InProcess;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    /// <summary>
    /// Static functions for generating SessionSummaryOverlayVM objects of varying types
    /// </summary>
    public static class SessionSummaryFactory
    {
        /// <summary>
        /// Generates session summary overlay for welcome and logout
        /// </summary>
        /// <param name="theUpdate">User transaction</param>
        /// <param name="info">Device information</param>
        /// <param name="confirmedTools">Tools in the process list being confirmed</param>
        /// <param name="timeoutSeconds">Seconds to display</param>
        /// <param name="callback">Callback to execute on overlay close</param>
        /// <param name="printReceiptCallback">Callback to execute to print receipt</param>
        /// <param name="continueCallback">Callback to execute on continue button click</param>
        /// <param name="showToolCategoryText">Whether to display the tool category totals</param>
        /// <param name="showZeroCountIssueBlock">Whether to display the block, even if zero for this transaction</param>
        /// <param name="showZeroCountReturnBlock">Whether to display the block, even if zero for this transaction</param>
        /// <param name="scanCallback">Callback to execute when a RFID card scan is detected</param>
        /// <param name="customText">Custom display text - overrides the auto-generated display</param>
        /// <param name="customTextBackground">Optional brush for custom text background</param>
        public static SessionSummaryOverlayVM CreateToolIssueSessionSummaryVM(
            List<WcfToolChangeUpdate> theUpdate,
            IDisplayManagerInfo info,
            List<IToolDisplay>? confirmedTools = null,
            int timeoutSeconds = 5,
            Action? callback = null,
            Action? printReceiptCallback = null,
            Func<bool>? continueCallback = null,
            bool showToolCategoryText = true,
            bool showZeroCountIssueBlock = true,
            bool showZeroCountReturnBlock = true,
            Func<UserScanData, bool>? scanCallback = null,
            string? customText = null,
            System.Windows.Media.Brush? customTextBackground = null)
        {
            // An entry whose IssuedToolChange or IssuedTool is null yields a null IsDurable
            // result, and "== true" rejects it, so it never counts as durable. Its quantity
            // comparison is also null, which is false, so it lands in no count at all.
            int issueUpdateCount = theUpdate.Count(t => t.IssuedToolChange?.IssuedTool?.IssueBehavior.IsDurable() == true
                                                        && t.IssuedToolChange?.QuantityToIssue > 0);
            // "!= true" takes everything that is not durable, including a null result, but the
            // quantity check still needs a non-null change. A row with both QuantityToIssue and
            // QuantityToReturn above zero counts once in the issue totals and once in the return
            // totals.
            int issueConsumableCount = theUpdate.Count(t => t.IssuedToolChange?.IssuedTool?.IssueBehavior.IsDurable() != true
                                                            && t.IssuedToolChange?.QuantityToIssue > 0);
            int returnUpdateCount = theUpdate.Count(t => t.IssuedToolChange?.IssuedTool?.IssueBehavior.IsDurable() == true
                                                         && t.IssuedToolChange?.QuantityToReturn > 0);
            int returnConsumableCount = theUpdate.Count(t => t.IssuedToolChange?.IssuedTool?.IssueBehavior.IsDurable() != true
                                                             && t.IssuedToolChange?.QuantityToReturn > 0);

            List<SessionSummaryOverlayVM.SummaryBlockInfo> blocks = new List<SessionSummaryOverlayVM.SummaryBlockInfo>();

            // With both show flags false and nothing issued or returned, no block is added for
            // issue or return. If confirmedTools is also empty, the overlay gets an empty block
            // list.
            if (showZeroCountIssueBlock || issueUpdateCount + issueConsumableCount > 0)
            {
                // The category counts are passed as null, not zero, when showToolCategoryText is
                // false. The block total is still the sum of both counts.
                blocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(
                    GUIStrings.ToolIssue,
                    SoundFiles.ToolIssueAudio,
                    SoundFiles.ToolIssueVisual,
                    issueUpdateCount + issueConsumableCount,
                    showToolCategoryText ? issueUpdateCount : null,
                    showToolCategoryText ? issueConsumableCount : null));
            }

            if (showZeroCountReturnBlock || returnUpdateCount + returnConsumableCount > 0)
            {
                blocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(
                    GUIStrings.ToolReturn,
                    SoundFiles.ToolReturnAudio,
                    SoundFiles.ToolReturnVisual,
                    returnUpdateCount + returnConsumableCount,
                    showToolCategoryText ? returnUpdateCount : null,
                    showToolCategoryText ? returnConsumableCount : null));
            }

            // Confirm counts come from the process list, not from theUpdate, so a tool can show
            // here and also in an issue or return block. Entries that are not ToolDisplay count
            // toward neither tool nor consumable, but can still count as personal. The total adds
            // all three counts, so a personal ToolDisplay is counted twice: one durable personal
            // ToolDisplay gives total 2, tools 1, personal 1.
            if (confirmedTools?.Count > 0)
            {
                int toolCount = confirmedTools.Count(t => t is ToolDisplay td && td.MasterTool.IssueBehavior.IsDurable());
                int consumableCount = confirmedTools.Count(t => t is ToolDisplay td && !td.MasterTool.IssueBehavior.IsDurable());
                int personalToolCount = confirmedTools.Count(t => t.IsPersonalTool);
                blocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(
                    GUIStrings.Confirm,
                    SoundFiles.ToolsConfirmedAudio,
                    SoundFiles.ToolsConfirmedVisual,
                    toolCount + consumableCount + personalToolCount,
                    toolCount,
                    consumableCount,
                    personalToolCount));
            }

            // These lists are flattened across every update, so their sizes add up: two updates
            // with 3 and 1 status changes give 4. A null ToolStatusChanges or
            // ToolMaintenanceChanges list on any update makes SelectMany throw.
            int statusChanges = theUpdate.SelectMany(u => u.ToolStatusChanges).Count();
            int maintenanceCount = theUpdate.SelectMany(u => u.ToolMaintenanceChanges).Count();

            // The continue and logout labels are set only when continueCallback is given. Without
            // one, both labels are null, while the close callback and print callback are still
            // passed through.
            SessionSummaryOverlayVM returnVM = new SessionSummaryOverlayVM(
                blocks,
                info,
                statusChanges,
                maintenanceCount,
                timeoutSeconds,
                callback,
                printReceiptCallback,
                continueCallback != null ? GUIStrings.CONTINUE_ALL_CAPS : null,
                continueCallback,
                continueCallback != null ? GUIStrings.LOGOUT_ALL_CAPS : null,
                scanCallback: scanCallback,
                customText: customText,
                customTextBackground: customTextBackground);
            return returnVM;
        }

        /// <summary>
        /// Generates session summary overlay for drop off tools
        /// </summary>
        /// <param name="tools">Drop off tools</param>
        /// <param name="info">Device information</param>
        /// <param name="timeoutSeconds">Seconds to display</param>
        /// <param name="callback">Callback to execute on overlay close</param>
        /// <param name="printReceiptCallback">Callback to execute to print receipt</param>
        /// <param name="continueCallback">Callback to execute on continue button click</param>
        public static SessionSummaryOverlayVM CreateToolDropOffSessionSummaryVM(
            List<IDropOffToolDisplay> tools,
            IDisplayManagerInfo info,
            Func<bool>? continueCallback,
            Action? printReceiptCallback = null,
            int timeoutSeconds = 10,
            Action? callback = null)
        {
            // Personal tools are counted here and skipped in the loop below. Their status changes
            // never reach statusChangeCount.
            int personalToolCount = tools.Where(x => x.IsPersonalTool).Count();
            int durableToolCount = 0;
            int consumableToolCount = 0;
            int statusChangeCount = 0;

            foreach (IDropOffToolDisplay? x in tools.Where(x => !x.IsPersonalTool))
            {
                // A non-personal entry that is not a DropOffToolDisplay adds to neither count and
                // gives no status changes. It still counts in tools.Count() below, so the block
                // total can exceed durable plus consumable plus personal.
                if (x is DropOffToolDisplay vm)
                {
                    if (vm.MasterTool.IssueBehavior.IsDurable())
                    {
                        ++durableToolCount;
                    }
                    else
                    {
                        ++consumableToolCount;
                    }

                    // Only "IsChanged == true" counts, so entries where IsChanged is false or null
                    // are left out.
                    statusChangeCount += vm.ToolStatusesCollection.Where(x => x.IsChanged == true).Count();
                }
            }

            // The maintenance count is always 0 for drop off. Continue and logout labels are
            // always set, even when continueCallback is null.
            SessionSummaryOverlayVM returnVM = new SessionSummaryOverlayVM(
                new List<SessionSummaryOverlayVM.SummaryBlockInfo>()
                {
                    new SessionSummaryOverlayVM.SummaryBlockInfo(
                    GUIStrings.DroppedOff,
                    SoundFiles.ToolDroppedOffAudio,
                    SoundFiles.ToolDroppedOffVisual,
                    tools.Count(),
                    durableToolCount,
                    consumableToolCount,
                    personalToolCount)
                },
                info,
                statusChangeCount,
                0,
                timeoutSeconds,
                callback,
                printReceiptCallback,
                GUIStrings.CONTINUE_ALL_CAPS,
                continueCallback,
                GUIStrings.LOGOUT_ALL_CAPS);
            return returnVM;
        }

        /// <summary>
        /// Generates session summary overlay for pick up tools
        /// </summary>
        /// <param name="bags">Pick up bags</param>
        /// <param name="info">Device information</param>
        /// <param name="timeoutSeconds">Seconds to display</param>
        /// <param name="callback">Callback to execute on overlay close</param>
        /// <param name="printReceiptCallback">Callback to execute to print receipt</param>
        /// <param name="continueCallback">Callback to execute on continue button click</param>
        public static SessionSummaryOverlayVM CreateToolPickUpSessionSummaryVM(
            List<ToolDisplayBag> bags,
            IDisplayManagerInfo info,
            Func<bool>? continueCallback,
            Action? printReceiptCallback = null,
            int timeoutSeconds = 10,
            Action? callback = null)
        {
            // Displaying the number of picked up bags in a session summary overlay
            List<SessionSummaryOverlayVM.SummaryBlockInfo> customInfo = new List<SessionSummaryOverlayVM.SummaryBlockInfo>();
            // Both picked-up blocks pass null category counts and a custom text string instead.
            // They share the same pick up sound and visual.
            customInfo.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(
                GUIStrings.Bags_ShortLabel,
                SoundFiles.ToolPickedUp,
                SoundFiles.ToolPickedUpVisual,
                bags.Count(),
                null,
                null,
                null,
                GUIStrings.CustomPickedUpBags));

            // Displaying the number of picked up tools in the bag in the session summary
            customInfo.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(
                GUIStrings.Tools,
                SoundFiles.ToolPickedUp,
                SoundFiles.ToolPickedUpVisual,
                bags.Sum(bag => bag.NumberOfToolsInBag),
                null,
                null,
                null,
                GUIStrings.CustomPickedUpTools));

            // Status and maintenance counts are both 0 here, because bags carry no per-tool status
            // data in this summary.
            SessionSummaryOverlayVM returnVM = new SessionSummaryOverlayVM(
                customInfo,
                info,
                0,
                0,
                timeoutSeconds,
                callback,
                printReceiptCallback,
                GUIStrings.CONTINUE_ALL_CAPS,
                continueCallback,
                GUIStrings.LOGOUT_ALL_CAPS);
            return returnVM;
        }

        /// <summary>
        /// Generates session summary overlay for delivery tools
        /// </summary>
        /// <param name="tools">Delivered tools</param>
        /// <param name="info">Device information</param>
        /// <param name="timeoutSeconds">Seconds to display</param>
        /// <param name="callback">Callback to execute on overlay close</param>
        /// <param name="printReceiptCallback">Callback to execute to print receipt</param>
        /// <param name="continueCallback">Callback to execute on continue button click</param>
        public static SessionSummaryOverlayVM CreateToolDeliverySessionSummaryVM(
            List<IDropOffToolDisplay> tools,
            IDisplayManagerInfo info,
            Func<bool>? continueCallback,
            Action? printReceiptCallback = null,
            int timeoutSeconds = 10,
            Action? callback = null)
        {
            // This uses the same counting rules as drop off: personal tools are excluded from the
            // loop, and entries that are not DropOffToolDisplay still count only in tools.Count().
            int personalToolCount = tools.Where(x => x.IsPersonalTool).Count();
            int durableToolCount = 0;
            int consumableToolCount = 0;
            int statusChangeCount = 0;

            foreach(IDropOffToolDisplay? x in tools.Where(x => !x.IsPersonalTool))
            {
                if (x is DropOffToolDisplay vm)
                {
                    if (vm.MasterTool.IssueBehavior.IsDurable())
                    {
                        ++durableToolCount;
                    }
                    else
                    {
                        ++consumableToolCount;
                    }

                    statusChangeCount += vm.ToolStatusesCollection.Where(x => x.IsChanged == true).Count();
                }
            }

            SessionSummaryOverlayVM returnVM = new SessionSummaryOverlayVM(
                new List<SessionSummaryOverlayVM.SummaryBlockInfo>()
                {
                    new SessionSummaryOverlayVM.SummaryBlockInfo(
                    GUIStrings.Delivered,
                    SoundFiles.ToolDeliveredAudio,
                    SoundFiles.ToolDeliveredVisual,
                    tools.Count(),
                    durableToolCount,
                    consumableToolCount,
                    personalToolCount),
                },
                info,
                statusChangeCount,
                0,
                timeoutSeconds,
                callback,
                printReceiptCallback,
                GUIStrings.CONTINUE_ALL_CAPS,
                continueCallback,
                GUIStrings.LOGOUT_ALL_CAPS);
            return returnVM;
        }

        /// <summary>
        /// Generates session sumamry overlay for tool receipt
        /// </summary>
        /// <param name="tools">Received tools</param>
        /// <param name="info">Device information</param>
        /// <param name="personalToolCount">Count of personal tools</param>
        /// <param name="timeoutSeconds">Seconds to display</param>
        /// <param name="callback">Callback to execute on overlay close</param>
        /// <param name="printReceiptCallback">Callback to execute to print receipt</param>
        /// <param name="continueCallback">Callback to execute on continue button click</param>
        public static SessionSummaryOverlayVM CreateToolReceiptSessionSumaryVM(
            List<ToolControlSystem.Wcf.WcfToolDisplay> tools,
            IDisplayManagerInfo info,
            int personalToolCount,
            Func<bool>? continueCallback,
            Action? printReceiptCallback = null,
            int timeoutSeconds = 10,
            Action? callback = null)
        {
            int durableTools = 0;
            int consumableTool = 0;

            // Every WcfToolDisplay lands in exactly one bucket, so durableTools + consumableTool
            // always equals tools.Count().
            foreach (WcfToolDisplay x in tools)
            {
                if (x.MasterTool.IssueBehavior.IsDurable())
                {
                    ++durableTools;
                }
                else
                {
                    ++consumableTool;
                }
            }

            // Personal tools are not in the tools list. They come from a separate count and are
            // added to the total: 4 tools plus 2 personal gives a total of 6.
            SessionSummaryOverlayVM returnVM = new SessionSummaryOverlayVM(
                new List<SessionSummaryOverlayVM.SummaryBlockInfo>()
                {
                new SessionSummaryOverlayVM.SummaryBlockInfo(
                    GUIStrings.Received,
                    SoundFiles.ToolReceivedAudio,
                    SoundFiles.ToolReceivedVisual,
                    tools.Count() + personalToolCount,
                    durableTools,
                    consumableTool,
                    personalToolCount),
                },
                info,
                0,
                0,
                timeoutSeconds,
                callback,
                printReceiptCallback,
                GUIStrings.CONTINUE_ALL_CAPS,
                continueCallback,
                GUIStrings.LOGOUT_ALL_CAPS);
            return returnVM;
        }

        /// <summary>
        /// Generates session summary overlay for deleting personal tools. Never prints.
        /// </summary>
        /// <param name="tools">Deleted personal tools</param>
        /// <param name="info">Device information</param>
        /// <param name="timeoutSeconds">Seconds to display</param>
        /// <param name="callback">Callback to execute on overlay close</param>
        /// <param name="continueCallback">Callback to execute on continue button click</param>
        public static SessionSummaryOverlayVM CreatePersonalToolsDeletedSessionSummaryVM(
            List<ToolControlGUI.PersonalTools.DropOffPersonalTool> tools,
            IDisplayManagerInfo info,
            Func<bool>? continueCallback,
            int timeoutSeconds = 15,
            Action? callback = null)
        {
            // Every deleted item is treated as personal. The durable, consumable and status counts
            // stay zero. The null print callback means no receipt, as the summary states.
            int personalToolCount = tools.Count();
            int durableToolCount = 0;
            int consumableToolCount = 0;
            int statusChangeCount = 0;

            SessionSummaryOverlayVM returnVM = new SessionSummaryOverlayVM(
                new List<SessionSummaryOverlayVM.SummaryBlockInfo>()
                {
                new SessionSummaryOverlayVM.SummaryBlockInfo(
                    GUIStrings.Deleted,
                    SoundFiles.ToolDeletedAudio,
                    SoundFiles.ToolDeletedVisual,
                    tools.Count(),
                    durableToolCount,
                    consumableToolCount,
                    personalToolCount)
                },
                info,
                statusChangeCount,
                0,
                timeoutSeconds,
                callback,
                null,
                GUIStrings.CONTINUE_ALL_CAPS,
                continueCallback,
                GUIStrings.LOGOUT_ALL_CAPS);
            return returnVM;
        }

        /// <summary>
        /// Generates a session summary following a restock transaction
        /// </summary>
        /// <param name="restockQty">Number restocked tools</param>
        /// <param name="statusChangeQty">Number of status changes on restocked tools</param>
        /// <param name="info">Device information</param>
        /// <param name="continueCallback">Callback to execute on continue button click</param>
        /// <param name="timeoutSeconds">Seconds to display</param>
        /// <param name="callback">Callback to execute on overlay close</param>
        public static SessionSummaryOverlayVM CreateRestockSessionSummaryVM(
            int restockQty,
            int statusChangeQty,
            IDisplayManagerInfo info,
            Func<bool> continueCallback,
            int timeoutSeconds = 15,
            Action? callback = null)
        {
            // This block uses the received sound and visual, and the title is a literal string
            // rather than a GUIStrings entry. Only the total is supplied; the category counts are
            // left to the constructor's defaults.
            List<SessionSummaryOverlayVM.SummaryBlockInfo> stackBlocks =
            [
                new SessionSummaryOverlayVM.SummaryBlockInfo(
                title: "Restocked",
                SoundFiles.ToolReceivedAudio,
                SoundFiles.ToolReceivedVisual,
                restockQty)
            ];

            // The print callback is null, so a restock summary never offers a receipt. The
            // maintenance count is always 0.
            SessionSummaryOverlayVM returnVM = new SessionSummaryOverlayVM(
                stackBlocks,
                info,
                statusChangeQty,
                0,
                timeoutSeconds,
                callback,
                null,
                GUIStrings.CONTINUE_ALL_CAPS,
                continueCallback,
                GUIStrings.LOGOUT_ALL_CAPS);
            return returnVM;
        }
    }
}

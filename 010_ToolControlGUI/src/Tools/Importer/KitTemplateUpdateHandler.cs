/*
 * Finds kit tool updates whose contents disagree with the kit template recorded for their master
 * tool, then creates any missing master tools and rewrites those templates through the GUI
 * updaters. Start opens one database connection, loads the default-tool list and scans the updates
 * recursively, collecting kits with a mismatched template and updates that have no master yet.
 * Along the way mMasterLookup pairs each relevant update with its master, and it is shared across
 * the steps. CreateNewMasters must run before UpdateTemplates, because it adds the new masters to
 * that lookup and the template rows need their ids.
 */
using GuiShared;
using GuiShared.GuiUpdaters;
using Database;
using Database.Getters;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer;

class KitTemplateUpdateHandler(
    IDisplayManagerInfo info,
    List<WcfToolChangeUpdate> updates,
    int? topLevelKitId,
    bool suppressUserPrompts = false) : AbstractToolImporterGetter(info, suppressUserPrompts)
{
    /// <summary>
    /// Only kit updates are kept, and the update whose Id equals topLevelKitId is dropped; when
    /// topLevelKitId is null no update is excluded on that ground.
    /// </summary>
    private readonly List<WcfToolChangeUpdate> mKitUpdates = [.. updates.Where(u => u.Id != topLevelKitId
                                                                                    && u.NewToolMasterInfo.IssueBehavior == IssueBehavior.Kit)];
    /// <summary>
    /// Created on first use in IsKitTemplateMismatch and reused for later kits in the same scan.
    /// </summary>
    private WcfMasterToolParentChildGetter? mTemplateGetter;
    private List<WcfDefaultTool>? mDefaultTools;
    /// <summary>
    /// Pairs each update with its master tool, which is either an existing master or one made in
    /// CreateNewMasters; UpdateTemplates reads it to resolve child ids.
    /// </summary>
    private readonly List<(WcfToolChangeUpdate, WcfMasterTool)> mMasterLookup = [];

    public void Start()
    {
        // No kits means nothing to compare, so no connection is opened and no prompt is shown.
        if (mKitUpdates.Count == 0)
        {
            return;
        }

        List<WcfToolChangeUpdate> mastersToCreate, mismatchedTemplates;
        using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
        {
            dbConnection.Open();
            // The default tools are kept in a field because the recursive scan and
            // IsKitTemplateMismatch both map a part number and issue behavior to a master through
            // them.
            mDefaultTools = new WcfDefaultToolGetter(dbConnection).GetAll();

            (mastersToCreate, mismatchedTemplates) = SearchForTemplateMismatches(dbConnection, mKitUpdates, mCreateWithoutPrompts ? false : null);
        }
        // These run after the connection is disposed; the updaters send their changes through
        // mInfo rather than through that connection.
        CreateNewMasters(mastersToCreate);
        UpdateTemplates(mismatchedTemplates);
    }

    /// <summary>
    /// The third argument works in three states: false skips the scan entirely, true accepts every
    /// mismatch, and null asks the user at the first mismatch found.
    /// </summary>
    private (List<WcfToolChangeUpdate>, List<WcfToolChangeUpdate>) SearchForTemplateMismatches(DbConnection dbConnection,
                                                                                               IEnumerable<WcfToolChangeUpdate> allToolUpdates,
                                                                                               bool? allowTemplateUpdates = null)
    {
        var mastersToCreate = new List<WcfToolChangeUpdate>();
        var mismatchedTemplates = new List<WcfToolChangeUpdate>();
        var masterToolCache = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetPrimaryKeyCache();

        // Recursive: each child of a kit is scanned with parentMismatch set to whether that kit's
        // template differed, so the children of a mismatched kit also get master entries that the
        // rebuilt template can point to.
        void scanForParentChildMismatch(IEnumerable<WcfToolChangeUpdate> toolUpdates, bool parentMismatch)
        {
            // The flag is captured, so once Ignore sets it to false, this call and every later
            // call of the local function return at once.
            if (allowTemplateUpdates == false)
            {
                return;
            }

            foreach (var toolUpdate in toolUpdates)
            {
                // A null result means no master exists yet for this part number and issue
                // behavior.
                var toolDefinition = mDefaultTools.GetByPartNumberIssueBehavior(toolUpdate.NewToolMasterInfo.PartNumber, toolUpdate.NewToolMasterInfo.IssueBehavior);

                if (toolUpdate.NewToolMasterInfo.IssueBehavior == IssueBehavior.Kit)
                {
                    var isTemplateMismatch = IsKitTemplateMismatch(dbConnection, toolUpdate, toolDefinition);
                    if (isTemplateMismatch)
                    {
                        // The prompt is shown only while the flag is still null; either button
                        // sets it, so later mismatches are handled without asking again.
                        if (allowTemplateUpdates == null)
                        {
                            CreatePromptAndWaitForResult(EnumStrings.ToolStatuses_KitTemplateMismatch, [($"{GUIStrings.Update}: {GUIStrings.MasterTemplate}", () => { allowTemplateUpdates = true; }),
                                                                                                        (GUIStrings.Ignore, () => { allowTemplateUpdates = false; })],
                                                        ConditionLocations.ToolImporter_KitTemplateUpdaterHandler_SearchForTemplateMismatches);
                            if (allowTemplateUpdates == false)
                            {
                                return;
                            }
                        }

                        // A kit with no master goes into both lists: it is created first and then
                        // receives a template.
                        mismatchedTemplates.Add(toolUpdate);
                        if (toolDefinition == null)
                        {
                            mastersToCreate.Add(toolUpdate);
                        }
                        else
                        {
                            mMasterLookup.Add((toolUpdate, masterToolCache.Get(toolDefinition.MasterIdDefault)));
                        }
                    }
                    else if (parentMismatch)
                    {
                        // This kit's own template matches, but it sits inside a mismatched parent,
                        // so it still needs a master entry for the parent's template.
                        if (toolDefinition == null)
                        {
                            mastersToCreate.Add(toolUpdate);
                        }
                        else
                        {
                            mMasterLookup.Add((toolUpdate, masterToolCache.Get(toolDefinition.MasterIdDefault)));
                        }
                    }

                    if (toolUpdate.KitTools != null)
                    {
                        scanForParentChildMismatch([.. toolUpdate.KitTools.Select(kt => kt.NewChildTool)], isTemplateMismatch);
                    }
                }
                else
                {
                    // A plain tool only matters as a child of a mismatched kit; otherwise it is
                    // skipped.
                    if (parentMismatch)
                    {
                        if (toolDefinition == null)
                        {
                            mastersToCreate.Add(toolUpdate);
                        }
                        else
                        {
                            mMasterLookup.Add((toolUpdate, masterToolCache.Get(toolDefinition.MasterIdDefault)));
                        }
                    }
                }
            }
        }

        // The top-level call has no parent, so parentMismatch starts as false.
        scanForParentChildMismatch(allToolUpdates, false);

        return (mastersToCreate, mismatchedTemplates);
    }

    /// <summary>
    /// Returns true at the first difference. It checks the number of distinct children, then
    /// locations, then child count per location, then the master and quantity of each child.
    /// </summary>
    private bool IsKitTemplateMismatch(DbConnection dbConnection, WcfToolChangeUpdate toolUpdate, WcfDefaultTool? defaultTool)
    {
        if (defaultTool == null)
        {
            // With no master there is no template, so only an explicitly empty kit matches; a null
            // or non-empty KitTools counts as a mismatch.
            return toolUpdate.KitTools == null || toolUpdate.KitTools.Count() > 0;
        }

        mTemplateGetter ??= new WcfMasterToolParentChildGetter(dbConnection);
        var template = mTemplateGetter.FilterByParentId(defaultTool.MasterIdDefault);
        // If either side is empty, it is a mismatch only when the counts differ. For example, 0
        // template rows against 2 kit tools gives true, and 0 against 0 gives false.
        if (template.Count == 0 || toolUpdate.KitTools == null || toolUpdate.KitTools.Count() == 0)
        {
            return template.Count != (toolUpdate.KitTools?.Count() ?? 0);
        }

        // Tools with the same part, behavior and location merge into one group, so 4 kit tools
        // where two share all three give 3 groups to compare with 3 template rows.
        var groupedKitTools = toolUpdate.KitTools.GroupBy(kt => (kt.NewChildTool.NewToolMasterInfo.PartNumber, kt.NewChildTool.NewToolMasterInfo.IssueBehavior, kt.LocationGenericsId));

        // Check if there is a difference in count
        if (template.Count != groupedKitTools.Count())
        {
            return true;
        }

        // Both sides are grouped by location; the Except check below returns true when a template
        // location has no kit tools.
        var groupedTemplate = template.GroupBy(mt => mt.LocationGenericsId);
        var groupToCheck = groupedKitTools.GroupBy(ut => ut.Key.LocationGenericsId);

        // Verify location matches
        if (groupedTemplate.Select(tg => tg.Key).Except(groupToCheck.Select(ut => ut.Key)).Count() > 0)
        {
            return true;
        }

        var matchingGroups = new List<(List<WcfMasterToolParentChild>, List<WcfToolsParentChild>)>();
        foreach (var tg in groupedTemplate)
        {
            // First cannot fail here, because the Except check above has already confirmed that
            // this location is present in the kit.
            var ut = groupToCheck.First(ut => ut.Key == tg.Key);
            if (ut.Count() != tg.Count())
            {
                return true;
            }

            // Pairs the template rows of one location with that location's kit tools, flattened
            // back into single tools.
            matchingGroups.Add((tg.ToList(), ut.SelectMany(um => um.ToList()).ToList()));
        }

        foreach (var (templateGroup, groupToCheckGrp) in matchingGroups)
        {
            // Within a location, tools are summed per part and behavior, with a missing ToolChange
            // counting as quantity 1. A part that has no default tool maps to -1. The `is var`
            // pattern always matches and only names the list.
            if (groupToCheckGrp.GroupBy(kt => (kt.NewChildTool.NewToolMasterInfo.PartNumber, kt.NewChildTool.NewToolMasterInfo.IssueBehavior))
                               .Select(x => (mDefaultTools.GetByPartNumberIssueBehavior(x.Key.PartNumber, x.Key.IssueBehavior)?.MasterIdDefault ?? -1,
                                             x.Key.IssueBehavior,
                                             x.Sum(n => n.NewChildTool.ToolChange?.Quantity ?? 1))).ToList() is var toolUpdates)
            {
                foreach (var (masterToolId, issueBehavior, sumQty) in toolUpdates)
                {
                    // A child master with no template row at this location is a mismatch.
                    var foundTemplateItem = templateGroup.FirstOrDefault(tt => tt.ChildId == masterToolId);
                    if (foundTemplateItem == null)
                    {
                        return true;
                    }

                    // Durable children must match MinQuantity exactly. Other children only need at
                    // least that many: MinQuantity 5 with a summed 7 passes for a consumable, but
                    // fails for a durable.
                    if (issueBehavior.IsDurable())
                    {
                        if (sumQty != foundTemplateItem.MinQuantity)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (sumQty < foundTemplateItem.MinQuantity)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Updates are grouped by part number and issue behavior, so duplicates of the same part share
    /// one new master.
    /// </summary>
    private void CreateNewMasters(List<WcfToolChangeUpdate> mastersToCreate)
    {
        // Group by part number and issue behavior
        var groupedTools = mastersToCreate.GroupBy(u => (u.NewToolMasterInfo.PartNumber,
                                                         u.NewToolMasterInfo.IssueBehavior));

        var defaultsToCreate = new List<WcfDefaultTool>();
        foreach (var toolGrp in groupedTools)
        {
            // The master's fields are taken from the first update in the group. Kit masters are
            // created with template-mismatch status and child-event recording turned on.
            var toolInfo = toolGrp.First().NewToolMasterInfo;
            var masterToolUpdate = new WcfMasterToolUpdate(
                            new WcfMasterTool
                            {
                                PartNumber = toolInfo.PartNumber,
                                Description = toolInfo.Description,
                                IssueBehavior = toolInfo.IssueBehavior,
                                IssueUnit = toolInfo.UnitsId,
                                StatusOnTemplateMismatch = toolInfo.IssueBehavior == IssueBehavior.Kit,
                                RecordChildEvents = toolInfo.IssueBehavior == IssueBehavior.Kit,
                            });

            // make masters
            var masterToolUpdater = new MasterToolGuiUpdater([masterToolUpdate], mInfo.EventInfo?.DeviceLocationId, mInfo.UserDefinedFieldCache);
            masterToolUpdater.SendUpdateToService(mInfo);

            // The new master's Id is read from UpdateList after the send. The default tool gets -1
            // as its own id and links the part to that master.
            defaultsToCreate.Add(new WcfDefaultTool(-1, toolInfo.PartNumber, toolInfo.Description, masterToolUpdater.UpdateList[0].Id, toolInfo.IssueBehavior));
            // Every update in the group is mapped to the same new master, which lets
            // UpdateTemplates resolve children created here.
            mMasterLookup.AddRange(toolGrp.Select(nm => (nm, masterToolUpdater.UpdateList[0].MasterTool)));
        }

        // Now create default tools
        var count = defaultsToCreate.Count;
        const int maxItems = 100;
        // Default tools are sent in batches of at most 100; for example, 250 new defaults go out
        // as 100, 100 and 50.
        for (int i = 0; i < count; i += maxItems)
        {
            new DefaultToolGuiUpdater([.. defaultsToCreate.Skip(i).Take(maxItems)]).SendUpdateToService(mInfo);
        }
    }

    /// <summary>
    /// Only kits that were marked as mismatched are used, grouped by their master, so each master's
    /// template is sent once. The template is built from the first update in the group.
    /// </summary>
    private void UpdateTemplates(List<WcfToolChangeUpdate> mismatchedTemplates)
    {
        // Add masters to mismatch templates
        foreach (var master in mMasterLookup.Where(m => m.Item1.NewToolMasterInfo.IssueBehavior == IssueBehavior.Kit 
                                                     && mismatchedTemplates.Contains(m.Item1)).GroupBy(m => m.Item2, m => m.Item1))
        {
            var masterTool = master.Key;

            WcfMasterTool? updateTool = null;
            // The master is sent again only when it lacks one of the two flags. The cached object
            // itself is changed. Otherwise MasterTool stays null and only the template is updated.
            if (!masterTool.StatusOnTemplateMismatch || !masterTool.RecordChildEvents)
            {
                updateTool = masterTool;
                updateTool.StatusOnTemplateMismatch = true;
                updateTool.RecordChildEvents = true;
            }

            // Each template row is a child master id plus a location, with quantities summed and a
            // missing ToolChange counting as 1. First throws if a child has no entry in
            // mMasterLookup.
            var kitTemplate = master.First().KitTools!.GroupBy(kt => (mMasterLookup.First(m => m.Item1 == kt.NewChildTool).Item2.Id, kt.LocationGenericsId))
                                                      .Select(ktg => new WcfMasterToolParentChild(masterTool.Id,
                                                                                                  ktg.Key.Item1,
                                                                                                  ktg.Key.LocationGenericsId,
                                                                                                  ktg.Sum(kt => kt.NewChildTool.ToolChange?.Quantity ?? 1)))
                                                      .ToArray();

            // The update is keyed by the master's Id and carries the rebuilt kit template together
            // with the optional master change.
            new MasterToolGuiUpdater([new WcfMasterToolUpdate(masterTool.Id) { MasterTool = updateTool, KitTemplate = kitTemplate }],
                                     mInfo.EventInfo?.DeviceLocationId,
                                     mInfo.UserDefinedFieldCache).SendUpdateToService(mInfo);
        }
    }
}

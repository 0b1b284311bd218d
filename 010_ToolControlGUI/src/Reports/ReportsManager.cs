/*
 * Display manager for the reports admin screen. It lists built-in report types together with the
 * current employee's own and public custom reports, loads single reports, and sends saves to the
 * service. SaveChanges(Action) records a success callback, which GetUpdateCallback invokes once
 * after the update is sent and logged; the other save and clear paths reset it. A lock serializes
 * loading a single report with update handling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using Common;
using Database;
using Database.ChangeLogging;
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using ToolControlGUI.AdminClient;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports
{
   public class ReportsManager : BaseDisplayManager
   {
      private Action mUpdateSuccessCallback;
      private Object mReportUpdateLock = new Object();

      /// <summary>
      /// Reports cannot be deactivated or added as new items, have no import location, and allow
      /// edits.
      /// </summary>
      public ReportsManager(IDisplayManagerInfo info)
         : base(info,
                new AdminDisplayManagerConfig
                {
                   DetailsControl = new ReportsVM(info),
                   SupportsDeactivate = false,
                   SupportsAddNew = false,
                   ObjectUpdateEvent = info.EventManager.GetEvent<ReportUpdateEvent>()
                },
                ConditionLocations.ReportsManager_Clear,
                ConditionLocations.ReportsManager_Save,
                ConditionLocations.ReportManager_MakeUpdate,
                ConditionLocations.AdminDM_ExecuteDeactivate,
                ConditionLocations.AdminDM_ExecuteClone,
                ConditionLocations.AdminMainVM_IsVisible,
                importLocation: null,
                allowEdits: true)
      {
      }

      protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
      {
         List<ReportSelection> allReports = new List<ReportSelection>();

         //Add builtin reports
         TypeConverter converter = TypeDescriptor.GetConverter(typeof(ReportTypes));
         foreach (Object obj in Enum.GetValues(typeof(ReportTypes)))
         {
            ReportTypes type = (ReportTypes)obj;
            // Enum values flagged by ExcludeFromReportList are left out of the list.
            if (type.ExcludeFromReportList() == true)
            {
               continue;
            }

            // Each built-in entry uses the enum's numeric value as its id and the type converter's
            // text in the current UI culture as its name, with no description, owner or data.
            allReports.Add(new ReportSelection((Int32)obj, type, converter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, obj), null, null, null));
         }

         //Add new reports
         WcfReportGetter reportGetter = new WcfReportGetter(dbConnection);
         // Only the current employee's reports plus public ones are added.
         IEnumerable<WcfReport> reports = reportGetter.FilterByOwnerId(mInfo.CurrentEmployee.Id, includePublicReports: true);
         
         allReports.AddRange(reports.Select(x => new ReportSelection(x.Id, x.ReportType, x.Name, x.Description, x.Owner, x.Data)));
         
         return allReports.Cast<IScreenObject>().ToList();
      }

      protected override IScreenObject GetItemFromDb(DbConnection dbConnection, Int32 itemId)
      {
         lock (mReportUpdateLock)
         {
            // The passed connection is disposed here, so the caller cannot use it afterwards.
            using (dbConnection)
            {
               WcfReport report = new WcfReportGetter(dbConnection).GetByPrimaryKey(itemId);

               // Null when no report row has this id.
               if (report == null)
               {
                  return null;
               }
               
               return new ReportSelection(report.Id, report.ReportType, report.Name, report.Description, report.Owner, report.Data);
            }
         }
      }

      public override void GetUpdateCallback(IGuiUpdaterManager update)
      {
         // Validation runs before the lock, so a rejected update never touches IsChanged.
         update.ValidateUpdate(mInfo);

         lock (mReportUpdateLock)
         {
            // Cleared in advance and restored if the send throws, so the screen still shows
            // unsaved changes after a failed save.
            IsChanged = false;
            try
            {
               SendUpdateToService(update);
            }
            catch (Exception)
            {
               IsChanged = true;
               throw;
            }

            // After a new report is saved, the screen returns to a new-item state with nothing
            // selected.
            if ((DetailsControl as ReportsVM).IsNewReport == true)
            {
               ItemIsNew = true;
               SelectedScreenObject = null;
            }
         }

         //Track logging - track LocalDb not Service which is created in update
         //We can do this one because report only has time and id as primary keys
         LogInfo logInfo = new LogInfo(mInfo.DbConnectionString, -1, DateTime.UtcNow);
         update.ManageUpdate(logInfo, mInfo.EventManager);

         // Reached only when the send succeeded; clearing afterwards makes the callback one-shot.
         mUpdateSuccessCallback?.Invoke();
         mUpdateSuccessCallback = null;
      }

      public override Boolean SaveChanges()
      {
         mUpdateSuccessCallback = null;
         base.SaveChanges();
         // Always returns false; success is reported later through GetUpdateCallback and the
         // stored callback.
         return false;
      }

      public override Boolean SaveChanges(Action successCallback)
      {
         mUpdateSuccessCallback = successCallback;
         base.SaveChanges();
         return false;
      }

      protected override void ExecuteSave()
      {
         mUpdateSuccessCallback = null;
         base.ExecuteSave();
      }

      protected override void ExecuteClear()
      {
         mUpdateSuccessCallback = null;
         base.ExecuteClear();
      }

      public override Boolean IsChangedWithInfo(out String changeType)
      {
         // Labels any pending change as custom reports.
         changeType = ToolControlSystem.LocalizedText.GUIStrings.CustomReports;
         return IsChanged;
      }
   }
}

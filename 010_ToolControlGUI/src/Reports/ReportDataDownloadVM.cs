/*
 * Overlay view model that fetches report rows on a background task, either from the local database
 * through ReportFactory or by streaming them from the service. It hands the result once to a
 * callback, together with a flag that is true when the service connection failed. Activate
 * triggers Execute, which runs at most once. The background task ends in OnFinished, which sets
 * mIsFinished, so an Activate arriving after completion cancels the overlay instead of fetching
 * again. Cancel delivers null to the callback and finishes. Lock-guarded flags keep launch,
 * execution, finishing and the callback one-shot across the UI and background threads.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Input;
using Common;
using Database;
using Database.Getters;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlReports;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.ServiceInterface.StreamHelpers;
using ToolControlSystem.Wcf;
using Database.Update;

namespace ToolControlGUI.Reports
{
   public class ReportDataDownloadVM : AbstractOverlayVM
   {
      //To ensure that Launch only gets called once for this overlay
      private readonly object mLaunchLock = new object();
      
      //To ensure that Execute only gets called once for this overlay
      private readonly object mExecuteStartedLock = new object();
      
      /// <summary>
      /// Guards mIsFinished, which the background task sets through OnFinished and Activate reads
      /// on another thread.
      /// </summary>
      private readonly object mFinishedLock = new object();
      
      //To ensure that the callback only gets called once
      private readonly object mCallbackLock = new object();
      
      /// <summary>
      /// Cleared after its first invocation, so whichever of data, failure or cancel arrives first
      /// is the only result the caller sees.
      /// </summary>
      private Action<List<String[]>, Boolean> mCallback;
      
      private readonly WcfReportRequestData mRequest;
      
      private readonly AbstractReport mReport;
      
      private Boolean mWasLaunched = false;
      
      private Boolean mExecutedStarted = false;
      
      private Boolean mIsFinished = false;
      
      /// <summary>
      /// Sent as the second callback argument. It is set when there is no stream interface or when
      /// the service reports ServerConnectionFail.
      /// </summary>
      private Boolean mServiceConnectionFailure = false;
      
      /// <summary>
      /// True when the requested location is the device's own inventory location or lies below it
      /// in the location tree. It stays false when the GUI type has no device database.
      /// </summary>
      private readonly Boolean mInLocalToolScope;
      
      public ICommand CancelCommand { get; }

      public ReportDataDownloadVM(WcfReportRequestData request, IDisplayManagerInfo info, Action<List<String[]>, Boolean> callback, AbstractReport report = null)
         : base(info)
      {
         mCallback = callback;
         mRequest = request;
         mReport = report;
         
         CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ReportVM_Cancel)
                         {
                            CanExecuteDelegate = x => { return true; },
                            ExecuteDelegate = x => Canceled()
                         };

         // Only GUI types with a device database can resolve the local scope; the others leave
         // mInLocalToolScope false.
         if (info.GuiType.HasDeviceDb() == true)
         {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
               dbConnection.Open();
               
               WcfDeviceGetter dg = new WcfDeviceGetter(dbConnection);
               // Reads the device serial number from the device parameters and looks up that
               // device's inventory location, which becomes the root of the local scope.
               Int32 deviceParentLocationId = dg.GetByPrimaryKey(new DeviceParametersDb(dbConnection).GetDeviceParameters().SerialNumber).InventoryLocationId;

               if (request.CurrentLocationId == deviceParentLocationId)
               {
                  mInLocalToolScope = true;
               }
               else
               {
                  // Id1 is the device location and Id2 the requested one. For example, a device at
                  // location 5 and a request for location 12 give true only if 12 sits under 5.
                  mInLocalToolScope = new LocationTreeDb(dbConnection).IsDescendant(new WcfIdRelation { Id1 = deviceParentLocationId, Id2 = request.CurrentLocationId });
               }
            }
         }
      }
      
      /// <summary>
      /// The flag is set inside the lock, so a concurrent or later caller returns without launching
      /// a second time.
      /// </summary>
      public void LaunchIfNotAlready()
      {
         lock (mLaunchLock)
         {
            if (mWasLaunched == true)
            {
               return;
            }

            mWasLaunched = true;
         }
         
         base.Launch();
      }
      
      /// <summary>
      /// Launch always reaches the base, but it marks the flag so a following LaunchIfNotAlready
      /// does nothing.
      /// </summary>
      public override void Launch()
      {
         //This is here to prevent dupliate callback on slow reports (Real time for example).
         lock (mLaunchLock)
         {
            mWasLaunched = true;
         }
         
         base.Launch();
      }

      public override void Activate()
      {
         //This is for the case when a fast report like Comp.All happens.
         //The role player for this overlay is Deactivated before the report screen thread can Activate it to
         //get it's data.
         lock (mFinishedLock)
         {
            // The fetch already finished before activation, so the overlay is cancelled in the
            // background and neither Execute nor base.Activate runs.
            if (mIsFinished == true)
            {
               ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(
                  () =>
                  {
                     HardCancel(OverlayFinishTypes.UserCancel);
                  });
               return;
            }
         }
         
         Execute();
         
         base.Activate();
      }
      
      public void Execute()
      {
         lock (mExecuteStartedLock)
         {
            if (mExecutedStarted == true)
            {
               return;
            }
            
            mExecutedStarted = true;
         }
         
         // Types that can be built from the local database use ReportFactory; all others go to the
         // service.
         if (RequestSupportsLocalDbAccess(mRequest.ReportType, Info.GuiType, mInLocalToolScope) == true)
         {
            GetReportInBackground(
               ConditionLocations.ReportVM_RequestReportData,
               () =>
               {
                  List<String[]> reportData = ReportFactory.GetReportData(mRequest, mReport);
                  return reportData;
               });
         }
         else
         {
            GetReportInBackground(
               ConditionLocations.ReportVM_RetrieveReportDataFromService,
               ReportServiceGetter);
         }
      }
      /// <summary>
      /// Runs the getter on a background task. On success the rows go to the callback. On an
      /// exception the callback gets null first, then the exception is rethrown so the display
      /// handler can report it. Either way the finally block marks the overlay finished.
      /// </summary>
      void GetReportInBackground(ConditionLocations location, Func<List<String[]>> reportGetter)
      {
         Log.Write(String.Format("{0}: Request for Id={1}", location, mRequest.ReportId));
            
         ThreadHelper.BackgroundTaskWithDisplayHandler(
            location,
            Info, () =>
            {
               try
               {
                  List<String[]> reportData = reportGetter();
                  InvokeCallback(reportData);
               }
               catch (Exception)
               {
                  InvokeCallback(null);
                  throw;
               }
               finally
               {
                  OnFinished();
               }
            });
      }

      protected override void OnFinished()
      {
         // mIsFinished is set before the base finish so that an Activate racing with it already
         // sees the finished state.
         lock (mFinishedLock)
         {
            mIsFinished = true;
         }
         
         base.OnFinished();
      }
      
      /// <summary>
      /// Decides whether a report type can be built locally. For example, ToolStatus on ToolCrib
      /// returns true, ToolStatus on another GUI type out of scope returns false, ToolsIssued
      /// always returns true, and diagnostics types return false. Any type not listed throws
      /// NotImplementedException.
      /// </summary>
      public static Boolean RequestSupportsLocalDbAccess(ReportTypes reportType, GuiTypes guiType, Boolean localToolScopeIsOk)
      {
         switch (reportType)
         {
            case ReportTypes.ToolInventory:
            case ReportTypes.MasterToolInventory:
            case ReportTypes.ToolStatus:
            case ReportTypes.AccessSummary:
            case ReportTypes.DeviceMaintenance:
            case ReportTypes.ToolMaintenance:
            case ReportTypes.EventHistory:
            case ReportTypes.DeviceAccess:
            case ReportTypes.ToolQuantityMonitorReOrder:
            case ReportTypes.ToolQuantityMonitorRestock:
            case ReportTypes.Employees:
            case ReportTypes.Device:
            case ReportTypes.Battery:
            case ReportTypes.PendingUpdate:
            case ReportTypes.Pocket:
               if (guiType == GuiTypes.ToolCrib)
               {
                  return true;
               }
               // Non-ToolCrib GUIs may read locally only when the requested location is inside the
               // device's local scope.
               return localToolScopeIsOk;
               
            case ReportTypes.ToolsIssued:
            case ReportTypes.ToolUsage:
               //We want to prevent a server call, even if the report includes remote info
               return true;
            case ReportTypes.NotificationDiagnostics:
            case ReportTypes.ReportsDiagnostics:
            case ReportTypes.DefaultToolsDiagnostics:
            case ReportTypes.AutomationsDiagnostics:
            case ReportTypes.IssueRulesDiagnostics:
            case ReportTypes.GroupMembershipDiagnostics:
            case ReportTypes.CategoriesDiagnostics:
            case ReportTypes.LocationsDiagnostics:
            case ReportTypes.ToolsInProcess:
               return false;
            default:
               throw new NotImplementedException(reportType.ToString());
         }
      }

      /// <summary>
      /// Returns the rows pulled from the service stream, or null when there is no stream interface
      /// or the error was swallowed after the overlay finished.
      /// </summary>
      private List<String[]> ReportServiceGetter()
      {
         Log.Write(String.Format("Starting download report data from service for Id={0}", mRequest.ReportId));
         List<String[]> result = null;
         
         // Writes the serialized report nodes into the shared request only once; later calls reuse
         // the stored XML.
         if (mRequest.ReportXmlString == null)
         {
            if (mReport == null)
            {
               throw new ToolControlException(new ConditionInfo(ConditionCodes.NullReference, ConditionLocations.ReportVM_RetrieveReportDataFromService, nameof(mReport)));
            }
            
            //This has to be done here to prevent the report object from sending all the data strings over the GUI
            //Location
            mRequest.ReportXmlString = mReport.DataContractSerializeReportNodes();
         }
         
         try
         {
            Info.ServiceWrapper.TryServiceOp_Exception(
               ConditionLocations.ReportVM_RetrieveReportDataFromService,
               () =>
               {
                  if (Info.StreamInterface != null)
                  {
                     mServiceConnectionFailure = false;
                     
                     List<String[]> reportData;
                     // The pulled stream is disposed as soon as the rows have been extracted from
                     // it.
                     using (var str = Info.StreamInterface.PullSectionReportData(mRequest, Info.StreamToken))
                     {
                        var streamHelper = new StreamReceiver(Info.ServiceInfo);
                        reportData = streamHelper.ExtractData<List<String[]>>(str);
                     }

                     Log.Write(String.Format("Completed download of report data from service for Id={0}", mRequest.ReportId));
                     result = reportData;
                  }
                  else
                  {
                     Log.Write(Log.Type.Error, "No service connection");
                     mServiceConnectionFailure = true;
                  }
               });
         }
         catch (Exception ex)
         {
            // Only a ToolControlException with ServerConnectionFail raises the failure flag; other
            // errors leave it unchanged.
            ToolControlException condEx = ex as ToolControlException;
            if (condEx != null)
            {
               if (condEx.Condition.Condition == ConditionCodes.ServerConnectionFail)
               {
                  mServiceConnectionFailure = true;
               }
            }

            Log.Write(String.Format("Request for data for report Id={0} failed.", mRequest.ReportId));

            // Once the overlay has finished, for example by cancel, the error is dropped and null
            // returned. Otherwise it is rethrown so the caller sends null to the callback.
            if (mIsFinished == false)
            {
               throw;
            }
         }

         return result;
      }
      
      private void Canceled()
      {
         Log.Write(String.Format("User canceled report. ReportId={0}", mRequest.ReportId));
         // Cleared so that a user cancel is not reported to the caller as a connection failure.
         mServiceConnectionFailure = false;
         // Because this clears the callback, a fetch that completes after the cancel is discarded.
         InvokeCallback(null);
         OnFinished();
      }
      
      private void InvokeCallback(List<String[]> reportData)
      {
         // Invoking and clearing under one lock lets exactly one of the competing data and cancel
         // paths reach the caller.
         lock (mCallbackLock)
         {
            mCallback?.Invoke(reportData, mServiceConnectionFailure);
            mCallback = null;
         }
      }
   }
}

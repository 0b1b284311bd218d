/*
 * Overlay that asks for a name and description before a report is saved. Answering true with both
 * fields filled finishes the overlay and passes them to the callback. Answering false finishes it
 * and passes null.
 */
using System;
using System.Windows.Input;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using Common;

namespace ToolControlGUI.Reports
{
   public class SaveReportOverlayVM : AbstractOverlayVM
   {
      private readonly Action<SaveReportData> mCallback;

      private String mReportName;

      private String mReportDescription;

      public String ReportName
      {
         get { return mReportName; }
         set
         {
            // An unchanged value raises no property notification.
            if (value == mReportName)
            {
               return;
            }

            mReportName = value;
            OnPropertyChanged("ReportName");
         }
      }

      public String ReportDescription
      {
         get { return mReportDescription; }
         set
         {
            if (value == mReportDescription)
            {
               return;
            }

            mReportDescription = value;
            OnPropertyChanged("ReportDescription");
         }
      }

      public SaveReportOverlayVM(IDisplayManagerInfo info, Action<SaveReportData> callback)
         : base(info)
      {
         mCallback = callback;
         // The command parameter is cast to Boolean, so the view must bind a true or false value.
         AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.YesOrNoGenericVM_Answer, writeToLog: true)
                         {
                            CanExecuteDelegate = x => { return true; },
                            ExecuteDelegate = x => Answered((Boolean)x)
                         };
      }
      public ICommand AnswerCommand { get; }
      
      private void Answered(Boolean saveReport)
      {
         if (saveReport == true)
         {
            // A save with an empty name or description does nothing: the overlay stays open and
            // the callback is not called.
            if (String.IsNullOrEmpty(ReportName) == true || String.IsNullOrEmpty(ReportDescription) == true)
            {
               return;
            }
         }
         
         // The overlay is finished before the callback runs, so the callback sees it already
         // closed.
         OnFinished();

         mCallback?.Invoke
         (
            saveReport == true ?
               new SaveReportData { ReportName = ReportName, ReportDescription = ReportDescription } :
               null
         );
      }
   }
}

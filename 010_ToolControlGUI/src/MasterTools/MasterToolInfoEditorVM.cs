/*
 * Edits the general information of one master tool record: it loads the record from the database
 * by id or builds a blank one, shows its photo, its issue and return verifications and its issue
 * unit, and exposes commands that change or clear those fields. ChangeSelection and CreateNew both
 * apply permissions first and then go through RefreshDisplay. RefreshDisplay swaps the record in
 * through the MasterTool setter, reloads the image and looks up the linked verification and unit
 * records on one connection. Every edit writes straight into the held WcfMasterTool, which
 * GetUpdate hands back once user-defined field validation passes. A VerificationUpdateEvent
 * subscription, made in the constructor and removed in Dispose, either reloads the display or
 * reports a conflict when mIsChanged is set.
 */
using Common;
using Database;
using Database.Getters;
using Database.Validators;
using ToolControlGUI.AdminClient;
using ToolControlGUI.MasterTools.Units;
using ToolControlGUI.MasterTools.Verifications;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Tools.Pockets;
using ToolControlGUI.UserDefinedFields;
using ToolControlReports;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
   /// <summary>
   /// Passes itself as the first argument to its own TagEditor, so the tag methods in the Master
   /// Tag Editor region read and write MasterTool.Tag.
   /// </summary>
   public class MasterToolInfoEditorVM :  AbstractSubEditorWithUdfs, IObjectEditorSubUI, ITagEditSupport
   {
      /// <summary>
      /// Raises a change notification only when the value really changes. ChangeSelection sets it
      /// to false, and CreateNew sets it to true after its display refresh.
      /// </summary>
      private bool mIsNew;
      public bool IsNew
      {
         get { return mIsNew; }
         set
         {
            if (mIsNew != value)
            {
               mIsNew = value;
               OnPropertyChanged("IsNew");
            }
         }
      }

      private ImageSource mMasterToolImageSource;
      /// <summary>
      /// The record being edited. Assign it only through MasterTool so the property change handler
      /// moves with it and mIsChanged is reset.
      /// </summary>
      private WcfMasterTool mMasterTool;
      private bool mCanEditInfo;
      /// <summary>
      /// Comes from the same MasterToolsEdit permission as mCanEditInfo, but it is a plain field
      /// with no change notification.
      /// </summary>
      private bool mCanEditPhoto;
      /// <summary>
      /// These display objects are kept in step with the matching ids on mMasterTool by
      /// RefreshDisplay and by the pick and clear handlers.
      /// </summary>
      private IScreenObject mReturnVerification;
      private IScreenObject mIssueVerification;
      private IScreenObject mIssueUnits;

      /// <summary>
      /// If any user-defined field has validation errors, the errors from every field are collected
      /// into one exception. Otherwise the same MasterTool instance that the commands have been
      /// editing is returned.
      /// </summary>
      public WcfMasterTool GetUpdate()
      {
         if (UserDefinedFieldInfo.UserDefinedFields.Any(udf => udf.HasValidationErrors()))
         {
            throw new ToolControlValidationException(ConditionLocations.MasterToolInfoEditorVM_GetUpdate, UserDefinedFieldInfo.UserDefinedFields.SelectMany(udf => udf.GetValidationErrors()).ToList());
         }

         return MasterTool;
      }
       
      /// <summary>
      /// Holds the picked photo's path only after the image has loaded as valid. RefreshDisplay and
      /// ClearPhotoExecute set it back to null.
      /// </summary>
      public string NewImageFilePath { get; set; }

      /// <summary>
      /// Each AdvancedCommand pairs a CanExecute and an Execute method below with a
      /// ConditionLocations value and shows errors as an overlay. The two tolerance commands use
      /// the CustomTolerance locations.
      /// </summary>
      public MasterToolInfoEditorVM(IDisplayManagerInfo info) : base(info, UserDefinedFieldTargets.MasterTool )
      {
         MasterTagEditor = new TagEditor(this, info, ConditionLocations.MasterTagEditor_TagIsValid, 
            ConditionLocations.MasterTagEditor_TagPrint,
            ConditionLocations.MasterTagEditor_TagSet,
            ConditionLocations.MasterTagEditor_TagClear,
            ConditionLocations.MasterTagEditor_TagGenerate);
         ChangePhotoCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInfoEditorVM_ChangePhotoCommand, HandlerType.DisplayOverlay )
         {
            CanExecuteDelegate = x => ChangePhotoCanExecute(),
            ExecuteDelegate = x => ChangePhotoExecute()
         };

         ClearPhotoCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInfoEditorVM_ClearPhotoCommand, HandlerType.DisplayOverlay )
         {
            CanExecuteDelegate = x => ClearPhotoCanExecute(),
            ExecuteDelegate = x => ClearPhotoExecute()
         };

         ClearIssueVerifyCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInfoEditorVM_ClearIssueVerifyCommand, HandlerType.DisplayOverlay )
         {
            CanExecuteDelegate = x => ClearIssueVerifyCanExecute(),
            ExecuteDelegate = x => ClearIssueVerifyExecute()
         };

         ClearReturnVerifyCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInfoEditorVM_ClearReturnVerifyCommand, HandlerType.DisplayOverlay )
         {
            CanExecuteDelegate = x => ClearReturnVerifyCanExecute(),
            ExecuteDelegate = x => ClearReturnVerifyExecute()
         };

         ChangeIssueVerifyCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInfoEditorVM_ChangeIssueVerifyCommand, HandlerType.DisplayOverlay )
         {
            CanExecuteDelegate = x => ChangeIssueVerifyCanExecute(),
            ExecuteDelegate = x => ChangeIssueVerifyExecute()
         };

         ChangeReturnVerifyCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInfoEditorVM_ChangeReturnVerifyCommand, HandlerType.DisplayOverlay )
         {
            CanExecuteDelegate = x => ChangeReturnVerifyCanExecute(),
            ExecuteDelegate = x => ChangeReturnVerifyExecute()
         };

         ChangeIssueUnitsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInfoEditorVM_ChangeIssueUnitsCommand, HandlerType.DisplayOverlay )
         {
            CanExecuteDelegate = x => ChangeIssueUnitsCanExecute(),
            ExecuteDelegate = x => ChangeIssueUnitsExecute()
         };

         ClearIssueUnitsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInfoEditorVM_ClearIssueUnitsCommand, HandlerType.DisplayOverlay )
         {
            CanExecuteDelegate = x => ClearIssueUnitsCanExecute(),
            ExecuteDelegate = x => ClearIssueUnitsExecute()
         };

         EditDefaultToleranceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInfoEditorVM_ChangeCustomToleranceCommand, HandlerType.DisplayOverlay )
         {
            CanExecuteDelegate = x => EditDefaultToleranceCanExecute(), 
            ExecuteDelegate = x => EditDefaultToleranceExecute()
         };

         ClearDefaultToleranceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInfoEditorVM_ClearCustomToleranceCommand, HandlerType.DisplayOverlay )
         {
            CanExecuteDelegate = x => ClearDefaultToleranceCanExecute(), 
            ExecuteDelegate = x => ClearDefaultToleranceExecute()
         };

         // Dispose holds the matching Unsubscribe. Until it runs, the event keeps a reference to
         // this instance through the handler.
         mInfo.EventManager.GetEvent<VerificationUpdateEvent>().Subscribe(OnVerificationUpdated);
      }

      /// <summary>
      /// Base disposal runs first. Setting MasterTool to null then detaches the property change
      /// handler from the current record before the event subscription is removed.
      /// </summary>
      public override void Dispose()
      {
         base.Dispose();
         MasterTool = null;
         mInfo.EventManager.GetEvent<VerificationUpdateEvent>().Unsubscribe(OnVerificationUpdated);
      }

      /// <summary>
      /// Ignores the id it receives and refreshes for any verification update. The refresh reuses
      /// the in-memory mMasterTool, so only the image and the linked verification and unit records
      /// are fetched again, not the tool itself.
      /// </summary>
      void OnVerificationUpdated(int obj)
      {
         if (mIsChanged)
         {
            OnConflictingUpdate("Verification update received with MasterToolInfo IsChanged set.");
         }
         else
         {
            RefreshDisplay(mMasterTool);
         }
         
      }

      /// <summary>
      /// The order is: detach the handler from the old record, swap, reset mIsChanged, reload the
      /// UDF data, then attach ChangedHandler. Because the handler is attached last, the UDF reload
      /// happens before ChangedHandler is on the new record. Assigning null only detaches.
      /// </summary>
      public WcfMasterTool MasterTool
      {
         get { return mMasterTool; }
         private set
         {
            if (mMasterTool != null)
               RemovePropertyChangeHandler(mMasterTool);
            mMasterTool = value;
            mIsChanged = false;
            if (mMasterTool != null)
            {
               RefreshUserDefinedFieldDataForSelectedObject(mMasterTool.UserDefinedFields);
               AddPropertyChangeHandler(mMasterTool, ChangedHandler); 
            }
            OnPropertyChanged("MasterTool");
         }
      }

      public ImageSource MasterToolImageSource
      {
         get { return mMasterToolImageSource;}
         set
         {
            mMasterToolImageSource = value;
            OnPropertyChanged("MasterToolImageSource");
         }
      }

      /// <summary>
      /// Permissions are applied before the load, so CanEditInfo already holds its new value when
      /// the display refreshes.
      /// </summary>
      public override void ChangeSelection(int id, bool[] permissions)
      {
         ApplyPermissions(permissions);
         ChangeSelection(id);
      }

      /// <summary>
      /// Reloads by the current id, or by -1 when no record is held. An unsaved new tool also
      /// carries Id -1.
      /// </summary>
      protected override void RefreshCurrentItem()
      {
         ChangeSelection(mMasterTool?.Id ?? -1);
      }

      /// <summary>
      /// Opens a connection just for the lookup and closes it before RefreshDisplay opens its own.
      /// </summary>
      void ChangeSelection(int id)
      {
         WcfMasterTool result;
         using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
         {
            con.Open();
            result = new WcfMasterToolGetter(con, this.mInfo.UserDefinedFieldCache).
               GetByPrimaryKey(id);
         }

         IsNew = false;
         RefreshDisplay(result);
      }

      /// <summary>
      /// The array is indexed by the Permissions enum value. A null array grants no edit rights,
      /// and both flags read the same MasterToolsEdit entry.
      /// </summary>
      private void ApplyPermissions(bool[] permissions)
      {
         CanEditInfo = permissions != null && permissions[(int)Permissions.MasterToolsEdit];
         mCanEditPhoto = permissions != null && permissions[(int)Permissions.MasterToolsEdit];
      }

      /// <summary>
      /// Clearing NewImageFilePath drops any photo that was picked but not saved. The image is
      /// built only when ImageUpdated has a value, and each linked record is looked up only when
      /// its id is set, otherwise it becomes null. The tag editor refreshes last so it sees the new
      /// record's tag.
      /// </summary>
      void RefreshDisplay( WcfMasterTool masterTool)
      {
         MasterTool = masterTool;
         NewImageFilePath = null;
         MasterToolImageSource = MasterTool?.ImageUpdated != null ? new MasterToolImageGetter(MasterTool, mInfo, null).ImageSource : null;
         using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
         {
            con.Open();
            var verificationGetter = new WcfVerificationGetter(con);
            // Both verification lookups share one getter on the same open connection.
            IssueVerification = MasterTool?.IssueVerify != null ? verificationGetter.GetByPrimaryKey(MasterTool.IssueVerify.Value) : null;
            ReturnVerification = MasterTool?.ReturnVerify != null ? verificationGetter.GetByPrimaryKey(MasterTool.ReturnVerify.Value) : null;

            IssueUnits = MasterTool?.IssueUnit != null ? new WcfUnitGetter(con).GetByPrimaryKey(MasterTool.IssueUnit.Value) : null;
         }

         MasterTagEditor.Refresh();
      }

      /// <summary>
      /// Id -1 marks a record that has not been saved yet. IssueBehavior starts as Durable, and the
      /// user-defined fields take their configured defaults.
      /// </summary>
      public override void CreateNew(int homeLocationId, bool[] permissions)
      {
         ApplyPermissions(permissions);
         var resultWcfMasterTool = new WcfMasterTool{Id = -1, IssueBehavior = IssueBehavior.Durable};
         resultWcfMasterTool.UserDefinedFields = GetUdfDefaultsForNewObject();
         var result =  resultWcfMasterTool;
         RefreshDisplay(result);
         IsNew = true;
      }

      #region Master Tag Editor
      public TagEditor MasterTagEditor { get; }

      /// <summary>
      /// Does nothing when no record is held.
      /// </summary>
      public void SetTag(string newTag)
      {
         if (MasterTool != null) MasterTool.Tag = newTag;
      }

      public string GetTag()
      {
         return MasterTool?.Tag;
      }

      /// <summary>
      /// Hands the validator the caller's connection and the current id, which is -1 when no record
      /// or an unsaved one is held.
      /// </summary>
      public bool TagIsValid(string newTag, System.Data.Common.DbConnection dbConnection, out ValidationError error)
      {
         return 
            WcfMasterToolValidator.ValidateTag(newTag, MasterTool?.Id ?? -1, dbConnection, out error);
      }

      /// <summary>
      /// Tag editing follows the same MasterToolsEdit permission as the rest of the info.
      /// </summary>
      public bool CanEditTag => CanEditInfo;

      public string TagGeneratePrefix=>"M";

      /// <summary>
      /// Prints nothing for a null, empty or whitespace tag. Otherwise it prints a master tag label
      /// carrying the part number.
      /// </summary>
      public void PrintTag()
      {
         if (!string.IsNullOrWhiteSpace(MasterTool?.Tag))
         BarcodeLabelMaker.Print(mInfo, MasterTool.Tag, FieldTypes.MasterTag, MasterTool.PartNumber );
      }

      public int GetCurrentId()
      {
         return MasterTool?.Id ?? -1;
      }

      #endregion
      #region master tool photo
      public ICommand ChangePhotoCommand { get; }
      public ICommand ClearPhotoCommand { get; }
      public ICommand ClearIssueVerifyCommand { get; }
      public ICommand ClearReturnVerifyCommand { get; }
      public ICommand ChangeIssueVerifyCommand { get; }
      public ICommand ChangeReturnVerifyCommand { get; }
      public ICommand ChangeIssueUnitsCommand { get; }
      public ICommand ClearIssueUnitsCommand { get; }

      public ICommand EditDefaultToleranceCommand { get; }
      public ICommand ClearDefaultToleranceCommand { get; }

      public bool CanEditInfo
      {
         get { return mCanEditInfo; }
         set
         {
            if (mCanEditInfo != value)
            {
               mCanEditInfo = value;
               OnPropertyChanged("CanEditInfo");
            }
         }
      }

      /// <summary>
      /// Changing the photo needs a loaded record and edit rights. Clearing it also needs
      /// ImageUpdated to be set, that is, a stored photo or one just picked.
      /// </summary>
      bool ChangePhotoCanExecute()
      {
         return MasterTool != null && mCanEditPhoto;
      }

      bool ClearPhotoCanExecute()
      {
         return MasterTool?.ImageUpdated != null && mCanEditPhoto;
      }

      /// <summary>
      /// Nulls the timestamp and the pending path, then asks the image getter for the image with no
      /// path. RefreshDisplay, by contrast, sets the image to null in this state.
      /// </summary>
      void ClearPhotoExecute()
      {
         if (MasterTool == null)
         {
            Log.Write(Log.Type.Error,"Master Tool NULL");
            return;
         }

         MasterTool.ImageUpdated = null;
         NewImageFilePath = null;
         MasterToolImageSource = new MasterToolImageGetter(MasterTool, mInfo, null).ImageSource;
      }

      /// <summary>
      /// Opens a file picker for images. The chosen path arrives in OnNewPhotoSelected.
      /// </summary>
      void ChangePhotoExecute()
      {
         new FilePickerOverlayVM($"{GUIStrings.SelectNewValue}: {GUIStrings.MasterToolImage}", FilePickerTypes.Image, true, OnNewPhotoSelected, mInfo).Launch();
      }

      /// <summary>
      /// A null path means the picker returned no file and is only logged. The image is loaded
      /// before anything changes. An invalid file shows an error and leaves the timestamp, path and
      /// preview untouched. A valid file stamps ImageUpdated with the current UTC time trimmed to
      /// seconds and keeps the path for a later save.
      /// </summary>
      void OnNewPhotoSelected(string path)
      {
         if (path != null)
         {
            Log.Write("User selected path " + path);
            var imageGetter = new MasterToolImageGetter(MasterTool, mInfo, path);
            ImageSource newImage = imageGetter.ImageSource;
            if (imageGetter.InvalidImageFile)
            {
               new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.InvalidItemFormat, ConditionLocations.MasterToolInfoEditorVM_ChangePhotoCommand, GUIStrings.ImageFileFormatErrorMessage), mInfo).Launch();
            }
            else
            {
               MasterTool.ImageUpdated = DateTimeTrimmer.TrimToSeconds( DateTime.UtcNow);
               NewImageFilePath = path;
               MasterToolImageSource = newImage;
            }
         }
         else
         {
            Log.Write("Null path");
         }

      }
      #endregion master tool photo
      #region Default tolerance
      /// <summary>
      /// Opens the tolerance editor with the current DefaultTolerance, using the DeviceDefault text
      /// as its label. The result comes back through OnCustomToleranceResult.
      /// </summary>
      void EditDefaultToleranceExecute()
      {
         new ToleranceEditVM($"{GUIStrings.Editing} {EnumStrings.ReportHeadersEnum_MasterTolerance}: {MasterTool.PartNumber}", mInfo, MasterTool.DefaultTolerance, GUIStrings.DeviceDefault, OnCustomToleranceResult).Launch();
      }

      /// <summary>
      /// Applies newValue only when isChanged is true, so a null newValue with isChanged true
      /// clears the tolerance. For example, isChanged false with newValue 5 changes nothing.
      /// </summary>
      void OnCustomToleranceResult(bool isChanged, int? newValue)
      {
         Log.Write($"User input: ischanged {isChanged}, newValue {newValue}");
         if (isChanged)
         {
            MasterTool.DefaultTolerance = newValue;
         }
      }

      bool EditDefaultToleranceCanExecute()
      {
         return CanEditInfo;
      }

      /// <summary>
      /// Clearing is offered only when a tolerance is set.
      /// </summary>
      bool ClearDefaultToleranceCanExecute()
      {
         return CanEditInfo && MasterTool?.DefaultTolerance != null;
      }

      void ClearDefaultToleranceExecute()
      {
         MasterTool.DefaultTolerance = null;
      }
      #endregion Default tolerance

      /// <summary>
      /// The setter notifies on every assignment, even when the value is the same.
      /// </summary>
      public IScreenObject ReturnVerification
      {
         get { return mReturnVerification; }
         set
         {
            mReturnVerification = value;
            OnPropertyChanged("ReturnVerification");
         }
      }

      public IScreenObject IssueVerification
      {
         get { return mIssueVerification; }
         set
         {
            mIssueVerification = value;
            OnPropertyChanged("IssueVerification");
         }
      }

      /// <summary>
      /// Clearing needs both a linked verification and edit rights.
      /// </summary>
      bool ClearIssueVerifyCanExecute()
      {
         return IssueVerification != null && CanEditInfo;
      }

      bool ClearReturnVerifyCanExecute()
      {
         return ReturnVerification != null && CanEditInfo;
      }

      /// <summary>
      /// The display object and the stored id are cleared together so they stay matched.
      /// </summary>
      void ClearIssueVerifyExecute()
      {
         if (MasterTool == null)
         {
            Log.Write(Log.Type.Error, "Master Tool NULL");
            return;
         }

         IssueVerification = null;
         MasterTool.IssueVerify =null;
      }

      void ClearReturnVerifyExecute()
      {
         if (MasterTool == null)
         {
            Log.Write(Log.Type.Error, "Master Tool NULL");
            return;
         }

         ReturnVerification = null;
         MasterTool.ReturnVerify =null;
      }

      /// <summary>
      /// The change commands check only edit rights. The execute methods guard against a missing
      /// record.
      /// </summary>
      bool ChangeIssueVerifyCanExecute()
      {
         return CanEditInfo;
      }

      bool ChangeReturnVerifyCanExecute()
      {
         return CanEditInfo;
      }

      /// <summary>
      /// Opens the verification list with the current IssueVerify id preselected and reports the
      /// choice to OnIssueVerifyPicked.
      /// </summary>
      void ChangeIssueVerifyExecute()
      {
         if (MasterTool == null)
         {
            Log.Write(Log.Type.Error, "Master Tool NULL");
            return;
         }

         new ScreenManagerOverlayVM($"{GUIStrings.SelectNewValue}: {GUIStrings.VerificationAtToolIssue}", 
            new VerificationsManager(mInfo), 
            MasterTool.IssueVerify, OnIssueVerifyPicked, mInfo ).Launch();
      }

      /// <summary>
      /// A null selection means nothing was picked and leaves the link unchanged. Otherwise the
      /// display object and its Id are both stored.
      /// </summary>
      void OnIssueVerifyPicked(IScreenObject selection)
      {
         if (MasterTool == null)
         {
            Log.Write(Log.Type.Error, "Master Tool NULL");
            return;
         }

         if (selection != null)
         {
            IssueVerification = selection;
            MasterTool.IssueVerify = selection.Id;
         }
         else
         {
            Log.Write("Selection was null");
         }
      }

      /// <summary>
      /// Works like ChangeIssueVerifyExecute, but for the ReturnVerify link.
      /// </summary>
      void ChangeReturnVerifyExecute()
      {
         if (MasterTool == null)
         {
            Log.Write(Log.Type.Error, "Master Tool NULL");
            return;
         }

         new ScreenManagerOverlayVM($"{GUIStrings.SelectNewValue}: {GUIStrings.VerificationAtToolReturn}",
            new VerificationsManager(mInfo),
             MasterTool.ReturnVerify, OnReturnVerifyPicked, mInfo).Launch();
      }

      /// <summary>
      /// Follows the same rules as OnIssueVerifyPicked for the return verification.
      /// </summary>
      void OnReturnVerifyPicked(IScreenObject selection)
      {
         if (MasterTool == null)
         {
            Log.Write(Log.Type.Error, "Master Tool NULL");
            return;
         }

         if (selection != null)
         {
            ReturnVerification = selection;
            MasterTool.ReturnVerify = selection.Id;
         }
         else
         {
            Log.Write("Selection was null");
         }
      }

      /// <summary>
      /// Like the verification properties, it notifies on every assignment and is filled by
      /// RefreshDisplay and the unit pick and clear handlers.
      /// </summary>
      public IScreenObject IssueUnits
      {
         get { return mIssueUnits; }
         set
         {
            mIssueUnits = value;
            OnPropertyChanged("IssueUnits");
         }
      }

      bool ChangeIssueUnitsCanExecute()
      {
         return CanEditInfo;
      }

      /// <summary>
      /// Opens the units list with the current IssueUnit id preselected. The choice arrives in
      /// OnIssueUnitsPicked.
      /// </summary>
      void ChangeIssueUnitsExecute()
      {
         if (MasterTool == null)
         {
            Log.Write(Log.Type.Error, "Master Tool NULL");
            return;
         }


         var screenManager = new ScreenManagerOverlayVM($"{GUIStrings.SelectNewValue}: {GUIStrings.Units}",
            new UnitsManager(mInfo),
            MasterTool.IssueUnit, OnIssueUnitsPicked, mInfo);
         screenManager.Launch();
      }

      /// <summary>
      /// A null selection is only logged. A real one updates both the display object and
      /// MasterTool.IssueUnit.
      /// </summary>
      void OnIssueUnitsPicked(IScreenObject selection)
      {
         if (MasterTool == null)
         {
            Log.Write(Log.Type.Error, "Master Tool NULL");
            return;
         }

         if (selection != null)
         {
            IssueUnits = selection;
            MasterTool.IssueUnit = selection.Id;
         }
         else
         {
            Log.Write("Selection was null");
         }
      }

      /// <summary>
      /// Clearing needs both a linked unit and edit rights.
      /// </summary>
      bool ClearIssueUnitsCanExecute()
      {
         return IssueUnits != null && CanEditInfo;
      }

      /// <summary>
      /// Clears the display object and the unit id together so the two never disagree.
      /// </summary>
      void ClearIssueUnitsExecute()
      {
         if (MasterTool == null)
         {
            Log.Write(Log.Type.Error, "Master Tool NULL");
            return;
         }

         IssueUnits = null;
         MasterTool.IssueUnit = null;
      }
   }
}

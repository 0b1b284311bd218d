/*
 * Shows the attachments of one selected object, which are uploaded files or links, in a filterable
 * and sortable grid, and lets the user add, download, import and delete them. ChangeSelection is
 * the entry point: it stores the object id and permission array, works out edit rights, and asks a
 * throttler, created on first use, to reload. The throttled reload fetches attachment info, looks
 * up uploader names in the database, then rebuilds the collection view on the UI thread while
 * keeping the earlier sort. Adding a file or link and deleting both ask that same throttler for a
 * reload when they finish, so the grid shows their result.
 */
using Database;
using Database.Getters;
using GuiShared;
using GuiShared.FileManagement;
using GuiShared.ViewModels;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared.Importers;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    public class AttachmentsVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        /// <summary>
        /// Kind of object the attachments belong to. It goes into every fetch, push, pull and
        /// delete request, and it chooses which permission gives edit rights.
        /// </summary>
        private readonly WcfAttachmentInfoTransferRequest.ObjectTypes mObjectType;
        private readonly bool mAllowImport;

        private int mSelectedId;
        private bool[] mPermissions;
        private bool mShow;
        private string mFileServerError;
        private CollectionViewSource mAttachmentsCollection;
        private Common.Throttler mRefreshThrottler;
        private ConditionInfo mLastRefreshError;
        private bool mUserCanEdit;

        /// <summary>
        /// Used in ChangeSelection as an index into the permission array, so the array must be long
        /// enough to hold this enum value.
        /// </summary>
        public virtual Permissions EditPermission => mObjectType.GetEditPermission();

        /// <summary>
        /// Chains to the main constructor with no preselected id and null permissions, so nothing
        /// loads until ChangeSelection is called.
        /// </summary>
        public AttachmentsVM(IDisplayManagerInfo info, WcfAttachmentInfoTransferRequest.ObjectTypes objectType, bool allowImport) : this(info, objectType, null, null, allowImport) { }

        /// <summary>
        /// Builds the commands and, if an id is given, loads it in the background. The constructor
        /// itself does no fetching.
        /// </summary>
        public AttachmentsVM(IDisplayManagerInfo info, WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int? preselectedId, bool[] permissions, bool allowImport) : base(info)
        {
            mObjectType = objectType;
            mAllowImport = allowImport;

            // The add-file, add-link and delete commands are enabled only when mUserCanEdit, set
            // in ChangeSelection, is true. Import depends only on the constructor flag. Pull and
            // direct download are always enabled. Commands that take a parameter cast it to
            // AttachmentInfoDisplay, so the view must bind a grid row as the command parameter.
            AddFileCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.Views_Shared_FileManagement_Attachments_AttachmentsVM_AddFileCommand,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = _ => mUserCanEdit,
                ExecuteDelegate = _ => AddFileCommandExecute()
            };
            AddLinkCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.Views_Shared_FileManagement_Attachments_AttachmentsVM_AddLinkCommand,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = _ => mUserCanEdit,
                ExecuteDelegate = _ => AddLinkCommandExecute()
            };
            ImportCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.Views_Shared_FileManagement_Attachments_AttachmentsVM_ImportCommand,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = _ => mAllowImport,
                ExecuteDelegate = _ => ImportCommandExecute()
            };
            PullCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.Views_Shared_FileManagement_Attachments_AttachmentsVM_PullCommand,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = _ => true,
                ExecuteDelegate = x => PullCommandExecute((AttachmentInfoDisplay) x)
            };
            DirectDownloadCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.Views_Shared_FileManagement_Attachments_AttachmentsVM_DirectDownloadCommand,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = _ => true,
                ExecuteDelegate = x => DirectDownloadCommandExecute((AttachmentInfoDisplay) x)
            };
            DeleteCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.Views_Shared_FileManagement_Attachments_AttachmentsVM_DeleteCommand,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = _ => mUserCanEdit,
                ExecuteDelegate = x => DeleteCommandExecute((AttachmentInfoDisplay) x)
            };

            // Runs ChangeSelection on a background task so the database and service fetch does not
            // block construction.
            if (preselectedId != null)
            {
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => ChangeSelection(preselectedId.Value, permissions));
            }
        }

        public bool Show
        {
            get { return mShow; }
            private set
            {
                if (value != mShow)
                {
                    mShow = value;
                    OnPropertyChanged(nameof(Show));
                }
            }
        }

        public string FileServerError
        {
            get { return mFileServerError; }
            // Also raises a change for ShowFileServerError, because that property is derived from
            // this one and has no setter of its own.
            set
            {
                mFileServerError = value;
                OnPropertyChanged(nameof(FileServerError));
                OnPropertyChanged(nameof(ShowFileServerError));
            }
        }

        public bool ShowFileServerError => FileServerError != null;

        public ICollectionView AttachmentsView { get; private set; }

        public Common.Throttler RefreshThrottler
        {
            get { return mRefreshThrottler; }
            private set
            {
                mRefreshThrottler = value;
                OnPropertyChanged(nameof(RefreshThrottler));
            }
        }

        /// <summary>
        /// When ServiceInfo is null or DisableAttachments is set, the panel is hidden and no fetch
        /// happens. Otherwise the panel is shown only for positive ids, so the -1 from CreateNew
        /// hides it. The throttler is created once and reused by every later request.
        /// </summary>
        private void RequestRefresh(int id)
        {
            if (mInfo.ServiceInfo?.DisableAttachments ?? true)
            {
                Show = false;
                return;
            }

            Show = id > 0;

            if (RefreshThrottler == null)
            {
                RefreshThrottler = new Common.Throttler(() =>
                {
                    // Reads the current selection when the throttled action actually runs, not the
                    // id passed to RequestRefresh. Rapid selection changes therefore load only the
                    // latest one. For an id of zero or less nothing is fetched, attachmentInfo
                    // stays null, and an empty grid is shown.
                    int lastSelectedId = mSelectedId;
                    List<WcfAttachmentFileInfo> attachmentInfo = null;
                    if (lastSelectedId > 0)
                    {
                        try
                        {
                            Stopwatch watch = new Stopwatch();
                            watch.Start();
                            attachmentInfo = WcfAttachmentFileInfoHelper.Get(mInfo, mObjectType, lastSelectedId);

                            // Clearing the last error means the next failure is logged even if it
                            // matches an earlier one.
                            mLastRefreshError = null;

                            watch.Stop();
                            Log.Write($"Attachment fetch for object id {lastSelectedId} took {watch.ElapsedMilliseconds} msecs");
                        }
                        catch (ToolControlException exc)
                        {
                            // Logs only when the condition or location differs from the previous
                            // failure, so a fetch that keeps failing the same way is logged once.
                            // The error text is shown and the existing grid is left as it was.
                            if (mLastRefreshError?.Condition != exc.Condition.Condition || mLastRefreshError?.Location != exc.Condition.Location)
                            {
                                Log.Write(exc);
                            }
                            mLastRefreshError = exc.Condition;
                            FileServerError = exc.Condition.DevInfo();
                            return;
                        }
                    }

                    FileServerError = null;
                    // The selection changed while the fetch was running, so the fetched data
                    // belongs to the wrong object. It is thrown away and another run is requested.
                    if (lastSelectedId != mSelectedId)
                    {
                        RefreshThrottler.RequestAction(false);
                        return;
                    }

                    List<WcfEmployee> employees = null;
                    // Employees are looked up only when there is at least one attachment, with one
                    // lookup per distinct employee id. Ids with no matching employee are dropped,
                    // which leaves those rows with a null uploader name. An empty but non-null
                    // list never reaches the name lookup below, so a null employees list is not
                    // touched.
                    if (attachmentInfo?.Count > 0)
                    {
                        using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            dbConnection.Open();
                            employees = attachmentInfo.Select(a => a.UpdatedByEmployeeId).Distinct().
                                Select(empId => new WcfEmployeeGetter(dbConnection).GetByPrimaryKey(empId)).Where(e => e != null).ToList();
                        }
                    }

                    // The collection view is replaced on the UI thread because the grid is bound
                    // to it.
                    ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                    {
                        // Only the first sort description is carried over to the new view. When no
                        // view exists yet, the result is null and the default sort below is used.
                        SortDescription? lastSortDescription = AttachmentsView?.SortDescriptions.FirstOrDefault(); //Keep the sort when we reload
                        if (attachmentInfo == null)
                        {
                            mAttachmentsCollection = new CollectionViewSource { Source = new List<AttachmentInfoDisplay>(0) };
                        }
                        else
                        {
                            // Each fetched file info is wrapped in a display row that carries the
                            // uploader's display name found in the employee list.
                            mAttachmentsCollection = new CollectionViewSource
                            {
                                Source = attachmentInfo.Select(a =>
                                    new AttachmentInfoDisplay
                                    {
                                        FileInfo = a,
                                        UploadedByEmployeeName = employees.FirstOrDefault(e => e.Id == a.UpdatedByEmployeeId)?.DisplayName
                                    })
                            };
                        }
                        AttachmentsView = mAttachmentsCollection.View;
                        // FilterPredicate comes from the filtered-grid base class, so column
                        // filters keep working after each reload.
                        AttachmentsView.Filter = FilterPredicate;
                        OnPropertyChanged(nameof(AttachmentsView));
                        if (lastSortDescription != null)
                        {
                            AttachmentsView.SortDescriptions.Add(lastSortDescription.Value);
                        }
                        else
                        {
                            // Default sort puts the newest upload first, by the nested
                            // FileInfo.DateUploaded path.
                            AttachmentsView.SortDescriptions.Add(new SortDescription(nameof(AttachmentInfoDisplay.FileInfo) + ".DateUploaded", ListSortDirection.Descending));
                        }
                    });
                }, 1000);
            }
            RefreshThrottler.RequestAction(false);
        }

        public ICommand AddFileCommand { get; }
        /// <summary>
        /// Copies the object id and the current employee id before any dialog opens, so a selection
        /// change while the dialogs are up does not redirect the upload. The flow is: file picker,
        /// where a blank path means cancel, then the info editor prefilled with the file name minus
        /// extension, then a push that uses the editor's two values, then a reload. For example,
        /// picking C:\docs\report.pdf uploads as report.pdf with report offered in the editor.
        /// </summary>
        private void AddFileCommandExecute()
        {
            int objectId = mSelectedId;
            int uploadedByEmployeeId = mInfo.CurrentEmployee.Id;
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.Views_Shared_FileManagement_Attachments_AttachmentsVM_AddFileCommandExecute, mInfo, () =>
            {
                new FilePickerOverlayVM(GUIStrings.Select + ": " + GUIStrings.Attachment, FilePickerTypes.All, true, filePath =>
                {
                    ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Views_Shared_FileManagement_Attachments_AttachmentsVM_AddFileCommandExecute_FilePicked, mInfo, () =>
                    {
                        if (string.IsNullOrWhiteSpace(filePath))
                        {
                            Log.Write("User cancelled");
                            return;
                        }

                        string fileName = Path.GetFileName(filePath);

                        new AttachmentInfoEditorVM(mInfo, x =>
                        {
                            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Views_Shared_FileManagement_Attachments_AttachmentsVM_AddFileCommandExecute_Push, mInfo, () =>
                            {
                                var filePusher = new BaseFilePusher(
                                    new WcfAttachmentPushRequest(mObjectType, objectId, x.Item1, x.Item2,
                                        uploadedByEmployeeId, fileName), filePath, mInfo);
                                filePusher.Push();
                                RefreshThrottler?.RequestAction(false);
                            });
                        }, Path.GetFileNameWithoutExtension(filePath)).Launch();
                    });
                }, mInfo).Launch();
            });
        }

        public ICommand AddLinkCommand { get; }
        /// <summary>
        /// Unlike adding a file, this reads mSelectedId only when the editor is confirmed, not when
        /// the command starts.
        /// </summary>
        private void AddLinkCommandExecute()
        {
            new AttachmentInfoEditorVM(mInfo, x =>
            {
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Views_Shared_FileManagement_Attachments_AttachmentsVM_AddLinkCommandExecute, mInfo, () =>
                {
                    WcfAttachmentFileInfoHelper.Add(x, mInfo, mObjectType, mSelectedId);
                    RefreshThrottler?.RequestAction(false);
                });
            }).Launch();
        }

        public ICommand ImportCommand { get; }
        private void ImportCommandExecute()
        {
            // Import needs a live service connection. Without one, an error overlay is shown and
            // nothing else happens.
            if (mInfo.ServiceInterface == null)
            {
                new ErrorMessageOverlayVM(
                    new ConditionInfo(ConditionCodes.ServiceConnectionRequired,
                        ConditionLocations.Views_Shared_FileManagement_Attachments_AttachmentsVM_ImportCommand),
                    mInfo, null, GUIStrings.ServiceConnectionRequired).Launch();
                return;
            }
            ImporterLauncher(mObjectType, mPermissions);
        }

        /// <summary>
        /// Virtual so that a subclass can replace the import step. This version starts an
        /// AttachmentImporter that checks the stored permissions before importing.
        /// </summary>
        protected virtual void ImporterLauncher(WcfAttachmentInfoTransferRequest.ObjectTypes objectType, bool[] permissions)
        {
            new AttachmentImporter(mInfo, mObjectType).StartImportProcessWithPermissionsCheck(mPermissions);
        }

        public ICommand DirectDownloadCommand { get; }
        /// <summary>
        /// A link is opened through the shell only if it is a well-formed absolute http, https or
        /// file URI. Any other link is logged and not opened. A file is saved straight into the
        /// user's Downloads folder under its bare file name. Any case that cannot do that falls
        /// back to the save dialog in PullCommandExecute.
        /// </summary>
        private void DirectDownloadCommandExecute(AttachmentInfoDisplay attachmentDisplay)
        {
            WcfAttachmentFileInfo attachmentInfo = attachmentDisplay.FileInfo;

            if (attachmentInfo.FileLink != null)
            {
                // The link must pass all three checks in order. The well-formedness check guards
                // the parse, and the scheme check limits the shell to web and file targets.
                if (Uri.IsWellFormedUriString(attachmentInfo.FileLink.OriginalString, UriKind.Absolute)
                    && Uri.TryCreate(attachmentInfo.FileLink.OriginalString, UriKind.Absolute, out Uri linkUri)
                    && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps || linkUri.Scheme == Uri.UriSchemeFile))
                {
                    Process.Start("\"" + attachmentInfo.FileLink.OriginalString + "\"");
                }
                else
                {
                    Log.Write(Log.Type.Error, "Link is not a well formed web or file URI " + attachmentInfo.FileLink.OriginalString);
                }
            }
            else
            {
                try
                {
                    string downloadsFolder = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"));
                    // GetFileName drops any directory part of the stored name. For example,
                    // sub/report.pdf becomes report.pdf, which is saved as Downloads\report.pdf.
                    string fileName = Path.GetFileName(attachmentInfo.FileName);
                    string destPath = string.IsNullOrEmpty(fileName) ? null : Path.GetFullPath(Path.Combine(downloadsFolder, fileName));
                    // An empty name, or a resolved path whose folder is not exactly Downloads
                    // (compared ignoring case and a trailing separator), skips the direct save and
                    // asks the user where to save instead.
                    if (destPath == null || !string.Equals(Path.GetDirectoryName(destPath), downloadsFolder.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    {
                        PullCommandExecute(attachmentDisplay);
                        return;
                    }
                    GetAttachment(attachmentInfo, destPath);
                }
                catch (ToolControlException)
                {
                    // Service errors are rethrown so the command's overlay error handler shows
                    // them. They do not trigger the save dialog.
                    throw;
                }
                catch (DirectoryNotFoundException)
                {
                    // A missing Downloads folder, denied access, or any other failure falls back
                    // to the save dialog. Only the unexpected case is logged first.
                    PullCommandExecute(attachmentDisplay);
                }
                catch (UnauthorizedAccessException)
                {
                    PullCommandExecute(attachmentDisplay);
                }
                catch (Exception exc)
                {
                    Log.Write(Log.Type.Error, exc.ToString());
                    // unexpected exception
                    PullCommandExecute(attachmentDisplay);
                }
            }
        }

        public ICommand PullCommand { get; }
        /// <summary>
        /// Links are handed to DirectDownloadCommandExecute, which opens them without calling back
        /// here, so the two methods cannot loop. Files open a save dialog suggesting the stored
        /// file name.
        /// </summary>
        private void PullCommandExecute(AttachmentInfoDisplay attachmentDisplay)
        {
            if (attachmentDisplay.FileInfo.FileLink != null)
            {
                DirectDownloadCommandExecute(attachmentDisplay);
                return;
            }

            WcfAttachmentFileInfo attachmentInfo = attachmentDisplay.FileInfo;
            new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.All, false, filePath =>
            {
                GetAttachment(attachmentInfo, filePath);
            }, mInfo, attachmentInfo.FileName).Launch();
        }

        private void GetAttachment(WcfAttachmentFileInfo attachmentInfo, string destPath)
        {
            // The save dialog reports a cancel as a null path, and nothing is downloaded in that
            // case.
            if (destPath == null)
            {
                Log.Write("User cancelled");
                return;
            }

            // Uses the selection as it is at download time, together with the attachment's id and
            // file name.
            WcfAttachmentPullRequest request = new WcfAttachmentPullRequest(mObjectType, mSelectedId, attachmentInfo.Id, attachmentInfo.FileName);
            request.Download(mInfo, destPath);
        }

        public ICommand DeleteCommand { get; }
        /// <summary>
        /// The type, id and attachment are copied before the confirmation dialog, so changing the
        /// selection while it is open does not change what gets deleted. Only a true answer
        /// deletes. It then shows a confirmation message and asks for a reload.
        /// </summary>
        private void DeleteCommandExecute(AttachmentInfoDisplay attachmentDisplay)
        {
            //Capture vars
            WcfAttachmentFileInfo attachmentInfo = attachmentDisplay.FileInfo;
            var objectType = mObjectType;
            var objectId = mSelectedId;
            new DialogOverlayVM(GUIStrings.AreYouSureDeleteSelectedItem, mInfo, ans =>
            {
                if (ans)
                {
                    ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Views_Shared_FileManagement_Attachments_AttachmentsVM_DeleteCommandExecute, mInfo, () =>
                    {
                        Log.Write("Deleting: " + attachmentInfo.LogInfo());
                        WcfAttachmentFileInfoHelper.Delete(attachmentInfo, mInfo, objectType, objectId);
                        new MessageOverlayVM(GUIStrings.Deleted, mInfo).Launch();
                        RefreshThrottler?.RequestAction(false);
                    });
                }
            }).Launch();
        }

        /// <summary>
        /// Reapplies the view's filter on the UI thread after the base class's filters change.
        /// </summary>
        protected override void OnFilterRefresh()
        {
            AttachmentsView.RefreshOnUIThread();
        }

        public event Action Changed;
        public event Action ConflictingUpdate;

        /// <summary>
        /// Null permissions mean no edit rights. Otherwise the flag at index EditPermission
        /// decides, and the Add and Delete commands follow it. The refresh always comes after the
        /// fields are set, because the throttled action reads them.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            mSelectedId = id;
            mPermissions = permissions;
            mUserCanEdit = permissions == null ? false : permissions[(int)EditPermission];
            RequestRefresh(id);
        }

        /// <summary>
        /// A new object has no id yet, so the selection is set to -1 with no permissions. That
        /// hides the panel and disables editing.
        /// </summary>
        public virtual void CreateNew(int locationId, bool[] permissions)
        {
            ChangeSelection(-1, null);
        }

        /// <summary>
        /// The throttler is disposed before the base class, and only if a refresh ever created it.
        /// </summary>
        public override void Dispose()
        {
            RefreshThrottler?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Grid row that pairs the service file info with the uploader's name resolved from the
        /// database.
        /// </summary>
        public class AttachmentInfoDisplay
        {
            public WcfAttachmentFileInfo FileInfo { get; set; }
            public string UploadedByEmployeeName { get; set; }
            /// <summary>
            /// Shows the file name, or the link's original text when the attachment is a link with
            /// no file name.
            /// </summary>
            public string FilenameOrLinkDisplay => FileInfo.FileName ?? FileInfo.FileLink.OriginalString;
        }
    }
}

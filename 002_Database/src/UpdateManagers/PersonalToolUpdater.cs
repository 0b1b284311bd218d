/*
 * Adds, updates or deletes one personal tool. For a delete, Validate checks that the tool exists
 * and that no tool in process refers to it; otherwise it defers to WcfPersonalToolValidator.
 * ManageUpdate looks up the stored tool by id and keeps it in mPrevious for GetPreviousInfo and
 * LogChanges. It then picks delete, add or update. Whether to delete comes from the constructor
 * flag, not from a field of the tool.
 */
using System.Collections.Generic;
using System.Text;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class PersonalToolUpdater : IDbUpdateManager
    {
        private readonly WcfPersonalTool mUpdate;
        private readonly bool mIsDeleting;
        private WcfPersonalTool mPrevious;

        public PersonalToolUpdater(WcfPersonalTool update, bool isDeleting)
        {
            mUpdate = update;
            mIsDeleting = isDeleting;
        }

        public ConditionLocations ConditionLocation => ConditionLocations.PersonalToolUpdated;

        /// <summary>
        /// Each read returns a new empty list, so anything added to it is not kept.
        /// </summary>
        public List<WcfEventLog> RecordedEvents => new List<WcfEventLog>();

        public string GetPreviousInfo()
        {
            return mPrevious?.LogInfo() ?? "(Empty)";
        }

        public string GetUpdateInfo()
        {
            if (mUpdate == null) 
            { 
                return "(Empty)"; 
            }

            StringBuilder sb = new StringBuilder();
            // The delete flag is held apart from the tool object, so it is written as its own
            // first line ahead of the tool's log text.
            sb.AppendLine($@"{nameof(mIsDeleting)} = {mIsDeleting}");
            sb.Append(mUpdate.LogInfo());
            return sb.ToString();
        }

        public string GetUpdateType()
        {
            return nameof(PersonalToolUpdater);
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return PersonalToolChangeLogger.LogChanges(mUpdate, mIsDeleting, mPrevious, logInfo);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            PersonalToolsDb dbPersonalTool = new PersonalToolsDb(logInfo.DbConnection);
            // An id of zero or below is treated as a new tool and skips the lookup. For example,
            // Id 0 leaves mPrevious null, so a non-delete request adds the tool.
            if (mUpdate.Id > 0) 
            { 
                mPrevious = dbPersonalTool.GetById(mUpdate.Id); 
            }
            else
            {
                mPrevious = null;
            }

            // The delete flag is tested before mPrevious, so a delete is issued even when no
            // stored tool was found.
            if (mIsDeleting)
            {
                dbPersonalTool.Delete(mUpdate);
            }
            else if (mPrevious == null)
            {
                dbPersonalTool.Add(mUpdate);
            }
            else
            {
                dbPersonalTool.Update(mUpdate);
            }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            if (mIsDeleting)
            {
                // Deleting an id with no stored tool yields a single InvalidReference error, and
                // the in-process check is skipped.
                if (new PersonalToolsDb(logInfo.DbConnection).GetById(mUpdate.Id) == null)
                {
                    return new List<ValidationError>()
                    {
                        new ValidationError(mUpdate.Id, ValidationErrorTypes.InvalidReference, FieldTypes.Unknown, string.Empty, null)
                    };
                }
                var inProcess = new WcfToolInProcessGetter(logInfo.DbConnection).GetByPersonalToolId(mUpdate.Id);
                if (inProcess != null) 
                {
                    return new List<ValidationError>()
                    {
                        new ValidationError(mUpdate.Id, ValidationErrorTypes.InUse,
                               FieldTypes.PersonalToolInProcessId, inProcess.Id.ToString(),
                               GUIStrings.PersonalToolCantDeleteInProcess)
                    };
                }
                return new List<ValidationError>();
            }
            return WcfPersonalToolValidator.Validate(mUpdate, null, true);
        }
    }
}

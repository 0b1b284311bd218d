/*
 * Applies one certification change. ManageUpdate loads the stored certification into
 * mPreviousItem, then deletes, adds or updates it. New certifications must carry custom text with
 * at least one active string, and updates may not change existing custom text; both rules throw
 * ArgumentException. Validate checks the update against the database connection. No events are
 * recorded here, so RecordedEvents stays empty.
 */
using System;
using System.Collections.Generic;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Database.Update;
using Database.Validators;


namespace Database.UpdateManagers
{
    public class CertificationUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation => ConditionLocations.LocationExists | ConditionLocations.CertificationsExist;
        private WcfCertification mUpdate;
        private WcfCertification mPreviousItem;
        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();
        /// <summary>
        /// Passed to CertificationDb and also decides whether dependent link rows are cleared on
        /// delete.
        /// </summary>
        private bool mUseDbIdentity;

        public CertificationUpdater(WcfCertification update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "CertificationUpdater";
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return CertificationChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfCertificationValidator.Validate(mUpdate, logInfo.DbConnection);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var updateDb = new CertificationDb(logInfo.DbConnection, mUseDbIdentity);
            var getter = new WcfCertificationGetter(logInfo.DbConnection);
            mPreviousItem = getter.GetByPrimaryKey(mUpdate.Id);
            if (mUpdate.Delete)
            {
                // Linked employee and master-tool certification rows are removed first only when
                // mUseDbIdentity is false. The certification delete runs whether or not a stored
                // row was found.
                if (!mUseDbIdentity)
                {
                    new EmployeeCertificationsDb(logInfo.DbConnection).DeleteAllForCertificationId(mUpdate.Id);
                    new MasterTools_CertificationsDb(logInfo.DbConnection).DeleteAllForCertificationId(mUpdate.Id);
                }
                updateDb.Delete(mUpdate);
            }
            else
            {
                if (mPreviousItem == null)
                {
                    // Null text and text for which LogActiveStrings returns nothing are both
                    // rejected, so an added certification has at least one active string.
                    if ((mUpdate.CustomText == null) || (ChangeLogging.CustomTextChangeLogger.LogActiveStrings(mUpdate.CustomText).Count == 0))
                    {
                        throw new ArgumentException("No custom text was defined for new certification");
                    }
                    updateDb.Add(mUpdate);
                }
                else
                {
                    // Null custom text leaves the stored text alone. Any supplied text must match
                    // the stored text by TextEqual, so an update cannot change the certification's
                    // name.
                    if ((mUpdate.CustomText != null) && !mUpdate.CustomText.TextEqual(mPreviousItem.CustomText))
                    {
                        throw new ArgumentException($"Cannot change name for certification id {mUpdate.Id}");
                    }
                    updateDb.Update(mUpdate);
                }
            }
        }
    }
}

/*
 * Adds or deletes a tracking bag identified by its tag string. When deleting, Validate requires
 * the tag to exist and to point to a tracking bag. When adding, it passes the tag to TagValidator,
 * which treats any existing tag as a collision. ManageUpdate removes the tag and then the bag, or
 * creates the bag and then a tag pointing to it. TrackingBagId stays 0 until ManageUpdate runs, so
 * LogChanges and GetPreviousInfo only show the real ID after it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Database.ChangeLogging;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers {
	public class TrackingBagUpdater : IDbUpdateManager {
		private string mBagTag;
		private bool mIsDeleting;

		public TrackingBagUpdater(string bagTag, bool isDeleting) {
			mBagTag = bagTag;
			mIsDeleting = isDeleting;
		}

		public int TrackingBagId { get; private set; }
		public ConditionLocations ConditionLocation => ConditionLocations.TrackingBags;

		/// <summary>
		/// Returns a new empty list on each access, so nothing recorded here is kept.
		/// </summary>
		public List<WcfEventLog> RecordedEvents => new List<WcfEventLog>();

		public string GetPreviousInfo() {
			return $"{nameof(TrackingBagId)} = {TrackingBagId}";
		}

		public string GetUpdateInfo() {
			if (mBagTag == null) {
				return "(Empty)";
			}

			var info = new StringBuilder();
			info.Append("mBagTag = " + mBagTag + "; ");
			info.Append($"{nameof(mIsDeleting)} = {mIsDeleting}; ");

			return info.ToString();
		}

		public string GetUpdateType() {
			return nameof(TrackingBagUpdater);
		}

		public List<WcfEventLog> LogChanges(LogInfo logInfo) {
			return TrackingBagChangeLogger.LogChanges(new WcfTrackingBag(TrackingBagId) {Tag = mBagTag}, mIsDeleting, logInfo);
		}

		public void ManageUpdate(LogInfo logInfo) {
			var trackingBagDb = new TrackingBagDb(logInfo.DbConnection);
			var tagDb = new TagDb(logInfo.DbConnection);

			if (mIsDeleting) {
				var tag = tagDb.GetByTag(mBagTag);
				tagDb.Delete(mBagTag); //Must do before deleting the record in the TrackingBags table (foreign key constraint)
				// The cast relies on Validate having rejected a missing tag or a tag without a
				// TrackingID.
				trackingBagDb.Delete((int) tag.TrackingID);
				TrackingBagId = (int) tag.TrackingID;
				return;
			}

			// The bag is created first because the new tag row stores the ID returned by Add.
			TrackingBagId = trackingBagDb.Add();
			tagDb.Add(new WcfTag(mBagTag, null, null, null, TrackingBagId));
		}

		public List<ValidationError> Validate(LogInfo logInfo) {
			// Any existing tag with the same value counts as a collision.
			bool IsTagCollision(WcfTag existingTag) => existingTag != null;

			if (mIsDeleting) {
				var tag = new TagDb(logInfo.DbConnection).GetByTag(mBagTag);
				if (tag == null) {
					// -1 is passed because the bag has no ID yet.
					return new List<ValidationError> {
						new ValidationError(-1, ValidationErrorTypes.TagError, FieldTypes.TrackingBag, mBagTag)
					};
				}
				if (tag.TrackingID == null) {
					return new List<ValidationError> {
						new ValidationError(-1, ValidationErrorTypes.ConstraintError, FieldTypes.TrackingBag, mBagTag,
							"Tag is not associated with a tracking bag")
					};
				}
			}
			else { //Adding
				if (!TagValidator.ValidateTag(mBagTag, -1, logInfo.DbConnection, IsTagCollision, out ValidationError validationError)) {
					return new List<ValidationError> {validationError};
				}
			}

			return new List<ValidationError>(); //empty list
		}
	}
}

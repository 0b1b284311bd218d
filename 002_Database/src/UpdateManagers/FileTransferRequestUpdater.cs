/*
 * Queues file transfer requests in the database. ManageUpdate expands the request with
 * ExpandFileTransferRequest, adds each result and keeps them in ProcessedUpdates for the caller. A
 * log request becomes one request per log file in its time range; other types pass through
 * unchanged. No previous state is read, so the change log is always empty.
 */
using System;
using System.Collections.Generic;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
	public class FileTransferRequestUpdater : IDbUpdateManager
	{
		private readonly WcfFileTransferRequest mUpdate;

		#region Interface Members - Properties/Getters

		public ConditionLocations ConditionLocation => ConditionLocations.FileTransferRequestUpdater;

		/// <summary>
		/// Null until ManageUpdate runs.
		/// </summary>
		public List<WcfFileTransferRequest> ProcessedUpdates { get; private set; }

		public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

		#endregion


		public FileTransferRequestUpdater(WcfFileTransferRequest update)
		{
			mUpdate = update;
		}

		public static List<WcfFileTransferRequest> ExpandFileTransferRequest(WcfFileTransferRequest request)
		{
			List<WcfFileTransferRequest> requests = new List<WcfFileTransferRequest>();

			if (request.Type == FileTypes.Log)
			{
				// Missing bounds widen to DateTime.MinValue and DateTime.MaxValue, so a request
				// with neither covers every log.
				List<System.IO.FileInfo> logs = Common.Log.GetRangeOfLogs(request.StartTime ?? DateTime.MinValue, request.EndTime ?? DateTime.MaxValue);

				if (logs.Count == 0)
				{
					// The exception is raised before anything is added, so ManageUpdate writes no
					// rows for such a request.
					throw new ToolControlSystem.ToolControlException(new ToolControlSystem.ConditionInfo(ConditionCodes.LOGFILE_TRANSFER_NOT_FOUND, ConditionLocations.EXPAND_FILE_TRANSFER_REQUEST, null), null);
				}

				// TypeIndex counts down: with 3 logs, i = 0, 1, 2 gives TypeIndex 2, 1, 0.
				for (int i = 0; i < logs.Count; i++)
				{
					//Subsequent files will not be downloaded unless the db has been updated with a new time range, so we'll
					//go about this a bit backwards here.
					requests.Add(new WcfFileTransferRequest()
					{
						Type = FileTypes.Log,
						FileName = logs[i].Name,
						TypeIndex = logs.Count -i - 1, //e.g. the middle file in 3 would be 'all logs between X and X', but we want an exact match on the filename.
						StartTime = request.StartTime,
						EndTime = request.EndTime,
						SerialNumber = request.SerialNumber
					});
				}
			}
			else
			{
				requests.Add(request);
			}

			return requests;
		}

		#region Interface Members - Logging

		public string GetUpdateType()
		{
			return GetType().Name;
		}

		public string GetUpdateInfo()
		{
			return mUpdate?.LogInfo() ?? "(Empty)";
		}

		public string GetPreviousInfo()
		{
			return "(Empty)";
		}

		public List<WcfEventLog> LogChanges(Database.ChangeLogging.LogInfo logInfo)
		{
			return new List<WcfEventLog>();
		}

		#endregion


		#region Interface Members - Processing

		public List<ValidationError> Validate(Database.ChangeLogging.LogInfo logInfo)
		{
			// Only an exception from mUpdate.Validate stops the update; the returned list is
			// always empty.
			mUpdate.Validate();

			return new List<ValidationError>(0);
		}

		public void ManageUpdate(Database.ChangeLogging.LogInfo logInfo)
		{
			ProcessedUpdates = ExpandFileTransferRequest(mUpdate);

			Database.Update.FileTransferRequestDb fileTransferDb = new Database.Update.FileTransferRequestDb(logInfo.DbConnection);

			ProcessedUpdates.ForEach(pu => fileTransferDb.Add(pu));
		}

		#endregion
	}
}

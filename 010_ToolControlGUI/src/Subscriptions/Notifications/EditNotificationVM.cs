/*
 * Lets the user edit one existing notification subscription in an overlay and hand the edited
 * version back through a callback. The constructor copies the source and destination ids from the
 * incoming update and looks up their display names over one database connection. It then seeds the
 * email and text flags and two status-type filters from the update's event lists. AnswerCommand
 * passes a bool to Answered. On save, Answered rebuilds an update from the stored ids and the
 * current UI state, validates it against the database, and only then invokes the callback and
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Database;
using Database.Getters;
using Database.Update;
using Database.Validators;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools.StatusTypes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;


namespace ToolControlGUI.Subscriptions.Notifications
{
	public class EditNotificationVM : AbstractOverlayVM
	{
		/// <summary>
		/// Receives the rebuilt update after a successful save; when null, saving still validates
		/// and then closes the overlay.
		/// </summary>
		private readonly Action<WcfNotificationUpdate> mCallback;
		/// <summary>
		/// These ids are taken from the incoming update and are never edited here, so Answered
		/// writes them back unchanged and the saved update targets the same source and destination.
		/// </summary>
		private readonly int mSourceLocationId;
		private readonly int? mDestEmployeeId;
		private readonly int? mDestGroupId;
		private string mSourceLocationName;
		private string mDestinationLabel;
		private string mDestinationName;
		private bool mEmailAllStatuses;
		private bool mEmailAlerts;
		private bool mTextAllStatuses;
		private bool mTextAlerts;

		public ICommand AnswerCommand { get; }

		public string SourceLocationName
		{
			get { return mSourceLocationName; }
			set
			{
				mSourceLocationName = value;
				OnPropertyChanged("SourceLocationName");
			}
		}

		public string DestinationLabel
		{
			get { return mDestinationLabel; }
			set
			{
				mDestinationLabel = value;
				OnPropertyChanged("DestinationLabel");
			}
		}

		public string DestinationName
		{
			get { return mDestinationName; }
			set
			{
				mDestinationName = value;
				OnPropertyChanged("DestinationName");
			}
		}

		public bool EmailAllStatuses
		{
			get { return mEmailAllStatuses; }
			set
			{
				mEmailAllStatuses = value;
				OnPropertyChanged("EmailAllStatuses");
			}
		}

		public bool EmailAlerts
		{
			get { return mEmailAlerts; }
			set
			{
				mEmailAlerts = value;
				OnPropertyChanged("EmailAlerts");
			}
		}

		/// <summary>
		/// Set only in the constructor, and its setter raises no property change.
		/// </summary>
		public bool SunsetTextNotifications
		{ get; private set; }

		public bool TextAllStatuses
		{
			get { return mTextAllStatuses; }
			set
			{
				mTextAllStatuses = value;
				OnPropertyChanged("TextAllStatuses");
			}
		}

		public bool TextAlerts
		{
			get { return mTextAlerts; }
			set
			{
				mTextAlerts = value;
				OnPropertyChanged("TextAlerts");
			}
		}

		public EditNotificationVM(IDisplayManagerInfo info, Action<WcfNotificationUpdate> callback, WcfNotificationUpdate update, bool sunsetTextNotifications)
			: base(info, 0, null)
		{
			mCallback = callback;

			mSourceLocationId = update.SourceLocationId;
			mDestEmployeeId = update.DestEmployeeId;
			mDestGroupId = update.DestGroupId;

			// The looked-up names are for display only; the ids in the fields are what gets saved.
			using (var dbConnect = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				dbConnect.Open();

				var aGetter = new WcfLocationGetter(dbConnect);
				SourceLocationName = aGetter.GetByPrimaryKey(update.SourceLocationId).DisplayName;

				// An employee destination takes precedence; only when DestEmployeeId is null is
				// the group id used for the label and name.
				if(update.DestEmployeeId != null)
				{
					DestinationLabel = GUIStrings.Destination + GUIStrings.Employee;
					var aGetterEmployee = new WcfEmployeeGetter(dbConnect);
					DestinationName = aGetterEmployee.GetByPrimaryKey((int)update.DestEmployeeId).DisplayName;
				}
				else
				{
					DestinationLabel = GUIStrings.Destination + GUIStrings.Group;
					var aGetterGroup = new WcfGroupGetter(dbConnect);
					DestinationName = aGetterGroup.GetByPrimaryKey((int)update.DestGroupId).DisplayName;
				}

				SunsetTextNotifications = sunsetTextNotifications;
			}

			EmailAllStatuses = update.EmailAllStatuses;
			EmailAlerts = update.EmailAlerts;

			TextAllStatuses = update.TextAllStatuses;
			TextAlerts = update.TextAlerts;
			// The filters receive the event lists as ints, and Answered casts the selected item
			// ids back to ToolStatuses, so item ids must equal the enum values.
			EmailStatusTypesFilter = new StatusTypesFilterVM(info, null);
			EmailStatusTypesFilter.Preselect((from e in update.EmailEvents select (int)e).ToList());
			TextStatusTypesFilter = new StatusTypesFilterVM(info, null);
			TextStatusTypesFilter.Preselect((from te in update.TextEvents select (int)te).ToList());

			// The command parameter is cast to bool: true saves, false cancels.
			AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EditNotificationVM_AnswerCommand, HandlerType.DisplayOverlay, false)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x =>
					Answered((bool)x)
			};
		}

		public AbstractComboBoxFilterVM EmailStatusTypesFilter { get; }

		public AbstractComboBoxFilterVM TextStatusTypesFilter { get; }


		private void Answered(bool saveNotification)
		{
			Common.Log.Write($"User input: {nameof(saveNotification)}: {saveNotification}");

			// Cancelling finishes the overlay without building, validating or reporting anything.
			if(saveNotification)
			{
				WcfNotificationUpdate notification = null;
				// Everything below runs inside this handler, so a validation throw skips both the
				// callback and OnFinished, and the overlay is not finished.
				ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.EditNotificationConfirm, Info, () =>
				{
					notification = new WcfNotificationUpdate
					{
						SourceLocationId = mSourceLocationId,
						DestEmployeeId = mDestEmployeeId,
						DestGroupId = mDestGroupId,
						EmailAllStatuses = EmailAllStatuses,
						EmailAlerts = EmailAlerts,
						EmailEvents = (from i in EmailStatusTypesFilter.SelectedItems select (ToolStatuses)i.Id).ToArray(),
						TextAllStatuses = TextAllStatuses,
						TextAlerts = TextAlerts,
						TextEvents = (from i in TextStatusTypesFilter.SelectedItems select (ToolStatuses)i.Id).ToArray(),
					};

					List<ValidationError> errors;
					using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
					{
						dbConnection.Open();
						errors = WcfNotificationUpdateValidator.Validate(notification, dbConnection, false);
					}

					// Any validation error at all stops the save, even when only one rule fails.
					if(errors.Count > 0)
						throw new ToolControlValidationException(ConditionLocations.EditNotificationConfirm, errors);

					mCallback?.Invoke(notification);
					OnFinished();
				}); 
			}
			else
			{
				OnFinished();
			}
		}

		/// <summary>
		/// Always reports a change, whether or not any value was actually edited.
		/// </summary>
		public override bool IsChanged => true;
	}
}

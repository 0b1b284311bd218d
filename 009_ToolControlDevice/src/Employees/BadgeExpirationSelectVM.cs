using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Employees
{
	/// <summary>
	/// Valid badge expiration dates (and times) are a current date and time + some number of whole days
	/// Badges generally expire at the end of a day (23:59)
	/// </summary>
	public class BadgeExpirationSelectVM : AbstractStandardDeviceOverlayBaseVM
	{
		/// <summary>
		/// Upper bound for Days; the hour wrap stops at 31 days and 23 hours.
		/// </summary>
		private const int MAX_DAYS = 31;

		private int mHours;
		private int mDays = 1; // default to 1 day
		private readonly Action<DateTime?> mCallback; // (time in utc) badge expiration time

		/// <summary>
		/// Standard constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="callback"></param>
		public BadgeExpirationSelectVM(IDisplayManagerBase info, Action<DateTime?> callback) :
			base($"{GUIStrings.Select}: {GUIStrings.EmployeeTemporaryBadge} {GUIStrings.Duration}", info, inactivityTimeoutSecs: 0, enableCancelCommand: true)
		{
			mCallback = callback;

			DaysIncreaseCommand = info.CommandFactory.Create(_ => DaysIncreaseCommandExecute(), ConditionLocations.BadgeExpirationSelectDaysIncrease);

			DaysDecreaseCommand = info.CommandFactory.Create(_ => DaysDecreaseCommandExecute(), ConditionLocations.BadgeExpirationSelectDaysDecrease);

			HoursIncreaseCommand = info.CommandFactory.Create(_ => HoursIncreaseCommandExecute(), ConditionLocations.BadgeExpirationSelectHoursIncrease);

			HoursDecreaseCommand = info.CommandFactory.Create(_ => HoursDecreaseCommandExecute(), ConditionLocations.BadgeExpirationSelectHoursDecrease);

			SetEndOfDayCommand = info.CommandFactory.Create(_ => SetEndOfDayCommandExecute(), ConditionLocations.BadgeExpirationSelectSetEndOfDay);
		}

		/// <summary>
		/// The command to increase the number of full days currently selected
		/// </summary>
		public ICommand DaysIncreaseCommand { get; }
		/// <summary>
		/// The command to decrease the number of full days currently selected
		/// </summary>
		public ICommand DaysDecreaseCommand { get; }

		/// <summary>
		/// The command to add one hour to the currently selected time
		/// </summary>
		public ICommand HoursIncreaseCommand { get; }
		/// <summary>
		/// The command to subtract one hour from the currently selected time
		/// </summary>
		public ICommand HoursDecreaseCommand { get; }

		/// <summary>
		/// The command to select the default end of day time
		/// </summary>
		public ICommand SetEndOfDayCommand { get; }

		/// <summary>
		/// The number of hours selected on top of any full days selected
		/// </summary>
		public int Hours
		{
			get => mHours;
			set
			{
				mHours = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The number of full days currently selected
		/// </summary>
		public int Days
		{
			get => mDays;
			set
			{
				mDays = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The logic to be invoked for the days decrease command
		/// </summary>
		private void DaysDecreaseCommandExecute()
		{
			if (Days > 0)
			{
				Days--;
			}
		}

		/// <summary>
		/// The logic to be invoked for the days increase command
		/// </summary>
		private void DaysIncreaseCommandExecute()
		{
			if (Days < MAX_DAYS)
			{
				Days++;
			}
		}

		/// <summary>
		/// The logic to be invoked for the hours decrease command
		/// If we are at 0 hours, and we have days available to decrease into, do that instead.
		/// </summary>
		private void HoursDecreaseCommandExecute()
		{
			if (Hours > 0)
			{
				Hours--;
			}
			else if (Days > 0)
			{
				Days--;
				// Borrows one day, so 1 day 0 hours becomes 0 days 23 hours; nothing happens at 0
				// days 0 hours.
				Hours = 23;
			}
		}

		/// <summary>
		/// The logic to be invoked for the hours increase command
		/// If we are at 23 hours, and we are not 31 days, wrap around to 0 hours, and increment days instead
		/// </summary>
		private void HoursIncreaseCommandExecute()
		{
			if (Hours < 23)
			{
				Hours++;
			}
			else if (Days < MAX_DAYS)
			{
				// Carries into a day, so 2 days 23 hours becomes 3 days 0 hours; at 31 days 23
				// hours nothing changes.
				Hours = 0;
				Days++;
			}
		}

		/// <summary>
		/// The logic to be invoked for the SetEndOfDayCommand
		/// We are calculating the end of the day 24-hour time, converted to utc
		/// </summary>
		private void SetEndOfDayCommandExecute()
		{
			// The last second of today in local time, converted to UTC; for example, local
			// midnight is 00:00 tomorrow, and stepping back one second gives 23:59:59 today.
			var date = DateTime.Now.Date.AddDays(1).AddSeconds(-1).ToUniversalTime();
			mCallback?.Invoke(date);
			// Closes straight away, without the Days or Hours validation applied by the finish
			// command.
			OnFinished();
		}

		/// <summary>
		/// Cancel the entire selection process and signal to whatever started this process to cancel it as well.
		/// </summary>
		protected override void CancelCommandExecute()
		{
			// The owner always receives null on cancel, so it can tell a cancel apart from a
			// chosen time.
			mCallback?.Invoke(null);
			base.CancelCommandExecute();
		}

		/// <summary>
		/// Constructs the finish command, enabled when any amount of days or hours is selected, as hours are not required for submission
		/// </summary>
		protected override ICommand FinishCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile,  Action defaultExecute, bool defaultCanExecute)
		{
			// Finish is enabled only when Days or Hours is above zero, so a zero length expiry
			// cannot be submitted.
			return Info.CommandFactory.Create(x =>
				{
					defaultExecute?.Invoke();
				}, this, x => x.Days, x => x.Hours, (x, y) => x > 0 || y > 0, defaultLocation);
		}

		/// <summary>
		/// The logic to be invoked when the finish command is executed, times are considered valid at this point, as the finish command is enabled when that is true
		/// </summary>
		protected override void FinishCommandExecute()
		{
			// Counts from the current UTC time, not from the end of a day; for example, 1 day and
			// 3 hours gives now plus 27 hours.
			var date = DateTime.UtcNow + TimeSpan.FromHours(Hours + Days * 24);
			mCallback?.Invoke(date);
			base.FinishCommandExecute();
		}
	}
}

/*
 * Numbers the menu groups that a hot link can offer, from actions on an item to history views,
 * with explicit values that have gaps.
 */
namespace ToolControlSystem.Enums
{
	public enum HotLinkMenuGroupTypes
	{
		/// <summary>
		/// Values 10, 15 and 19 to 22 are unused, so a new member must pick a free value that does
		/// not collide.
		/// </summary>
		JumpLink = 0,
		ClearStatus = 1,
		Scrap = 2,
		UpdateToolQuantity = 3,
		TransferHomeLocation = 4,
		TransferCustody = 5,
		DeliverTo = 6,
		CompleteProcess = 7,
		PrintTag = 8,
		AddToGroup = 9,
		Alert = 11,
		Reminder = 12,
		IssueCart = 13,
		Place = 14,
		Issue = 16,
		SetUOM = 17,
		SetWorkLocation = 18,
		Related = 23,
		Current = 24,
		Scheduled = 25,
		Preview = 26,
		Statistics = 27,
		Past = 28,
		EmployeesAndGroups = 33,
		Logs = 40,
		LogEventsUserInput = 41,
		LogEventsManual = 42,
		CurrentDrawerView = 43,
		Log = 52,
	}
}

using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	[TypeConverter(typeof(LocalizedEnumConverter))]
	public enum FxDoorOperationCancelReasons
	{
		/// <summary>
		/// Zero means no cancellation, so a default value reports no error.
		/// </summary>
		NoError = 0,
		PickAnotherDoor = 1,
		DoorWontOpen = 2,
		DoorWontClose = 3,
		DoorsClosedNotReading = 4,
		RescanBarCode = 5,
		CancelProcess = 6,
		NoBagOrTagAvailable = 7,
		ReopenDoors = 8,
		TagScannerUnresponsive = 9,
		TagsUnreadable = 10,
		ItemSelectedAccidentally = 11,
		BagNotInCompartment = 12,
		TagNotAttached = 13,
		ToolNotAvailable = 14,
		WrongToolInCompartment = 15,
		/// <summary>
		/// Numbers are explicit and contiguous from 0 to 16; new reasons take 17.
		/// </summary>
		SkipThisItem = 16,
	}
}

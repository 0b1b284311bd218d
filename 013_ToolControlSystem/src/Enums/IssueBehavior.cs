using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	/// <summary>
	/// Numbers are stored and exchanged, so each behaviour keeps its explicit value.
	/// </summary>
	[TypeConverter(typeof(LocalizedEnumConverter))]
	public enum IssueBehavior
	{
		/// <summary>
		/// Tool issued to an entity, must be explicitly returned to original home location.
		/// </summary>
		Durable = 0,
		/// <summary>
		/// Tools are released to an entity who is responsible for caring for the entire inventory.
		/// </summary>
		Kit = 1,
		/// <summary>
		/// Consumable tool issued to an entity, stipulated quantity cannot return to original home location,
		/// </summary>
		Consumable = 2,
		/// <summary>
		/// Consumable tool issued to an entity, stipulated quantity must be returned to original home location.
		/// </summary>
		ReturnableConsumable = 3,
		/// <summary>
		/// Tool issued to an entity, reusable, attaches to home location of device for return.
		/// </summary>
		Device = 4,

		ByKit = 5,
		Maintenance = 6,
		Controlled = 7,
		Regular = 8,
		Kits = 9,
		Phantom = 10,
		NotTracked = 11,
		Tracked = 12,
		ConsumablePermanentConsumption = 13,
		IssueKit = 14,
		Bulk = 15,
		Undefined = 16,
		Standard = 17,
		KeepOut = 18,
		RequireUnitSelection = 19,
		KitIssued = 20,
		MasterTool = 21,
		Behavior3 = 22,
		Behavior2 = 23,
		Pooled = 24,
		ToolParent = 25,
		Default = 26,
		IsPQS = 27,
		IssueNewToolFirst = 28,
		AllTool = 29,
		NonReturnable = 30,
		ForceRecall = 31,
	}
}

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

		MasterTool = 21,
		ForceRecall = 31,
	}
}

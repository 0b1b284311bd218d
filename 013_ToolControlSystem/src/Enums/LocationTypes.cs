/*
 * Numbers location kinds from 1 with no zero member, so a default value matches no named type.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	[TypeConverter(typeof(LocalizedEnumConverter))]
	public enum LocationTypes
	{
		OrgLocation = 1,
		WorkLocation = 2,
		OpticalToolBox = 3,
		RfidCabinet = 4,
		ToolCrib = 5,
		ToolCribSub = 6,
		LockerHub = 7,
		Portal = 8,
		KeylessEntry = 9,
		RotaryTambour = 10,
	}
}

/*
 * Setting choices for torque checking: mode, reset type, sensitivity level and unit.
 */
using ToolControlSystem.Enums;
namespace ToolControlDevice.Hardware.TorqCheck;

public enum Modes
{
	Track, Click, Dial
}
public enum ResetTypes
{
	Auto,
	Manual
}
public enum Sensitivities
{
	Low,
	Medium,
	High
}

public enum Units
{
	N_m, dN_m, cN_m, kgf_m, kgf_cm,
	gf_m, lbf_ft, lbf_in, ft_lb,
	in_lb, ozf_in, in_oz
}

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
	public enum LedStatesDralaNix
	{
		// These available to the customer
		NoChange, // Leave light as is
		Off, // Turn off all
		GreenSolid, // Solid Green
		RedSolid, // Solid Red
		AmberSolid, // Amber solid
    
		GreenFastBlink, // Green fast blink
		RedFastBlink, // Red fast blink
		AmberFastBlink, // Amber fast blink
		GreenSlowBlink, // Green slow blink
		RedSlowBlink, // Red slow blink
		AmberSlowBlink // Amber slow blink
	}
}

using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    /// <remarks>
    /// "TST L" - "Stacks", "TST S" - "Columns"
    /// </remarks>
    internal class TestCommand : AbstractRotaryTambourMoveCommand
    {
        public enum TestModes
        {
            Stacks,
            Columns
        }
        /// <summary>
        /// Picks up spool shelves, finds a spool, and positions the platter at the spool
        /// </summary>        
        /// <param name="callback">Callback function.</param>
        /// <param name="mode">See: <see cref="TestModes"/></param>
        internal TestCommand(TestModes mode, Action<ConditionCodes, string> callback) :
            base(callback, timeoutMillisecs: 14000)
        {
            Mode = mode;
            // The mode letters are "L" for Stacks and "S" for Columns.
            Payload = "TST " + GetCommandCode(mode);
        }

        public TestModes Mode { get; }


        internal static string GetCommandCode(TestModes mode)
        {
            switch (mode)
            {
                case (TestModes.Stacks):
                    return "L";
                case (TestModes.Columns):
                    return "S";
                default:
                    // An enum value added without a case here throws from the constructor.
                    throw new NotImplementedException(mode.ToString());
            }
        }
    }
}

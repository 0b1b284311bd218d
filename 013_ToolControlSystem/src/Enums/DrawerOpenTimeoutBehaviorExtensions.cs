/*
 * Combines the drawer-open timeout and the lock flag into one behavior mode. A zero timeout means
 * Disabled whatever the flag says; otherwise the flag chooses AutoLock over AudioWarning.
 */
namespace ToolControlSystem.Enums
{
    public static class DrawerOpenTimeoutBehaviorExtensions
    {
        public static DrawerOpenTimeoutBehavior GetMode(this int drawerOpenTimeoutSeconds,
            bool lockAtDrawerOpenTimeout)
        {
            // Only exactly zero disables the timeout; a negative value falls through to a lock or
            // warning mode.
            if (drawerOpenTimeoutSeconds == 0)
            {
                return DrawerOpenTimeoutBehavior.Disabled;
            }
            else
            {
                if (lockAtDrawerOpenTimeout)
                {
                    return DrawerOpenTimeoutBehavior.AutoLock;
                }
                else
                {
                    return DrawerOpenTimeoutBehavior.AudioWarning;
                }
            }
        }
    }
}

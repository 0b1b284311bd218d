/*
 * Lists the GUI families the shared code can host.
 */
namespace GuiShared
{
    public enum GuiTypes { AdminClient, Device, ToolCrib, LockerHub, Portal, KeylessEntry, RotaryTambour, ServiceConfig, Html, Toolbot, Ballistic, Kiosk }
}

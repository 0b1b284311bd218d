/*
 * Lists the overlay handler kinds a command or error handler can run under.
 */
namespace GuiShared
{
    public enum HandlerType { DisplayOverlay, DisplayOverlay_Background, DisplayOverlay_UI }
}

using System;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    /// <summary>
    /// LeftArrow is fixed at 0 and the rest follow in order.
    /// </summary>
    public enum EmbeddedDisplayButtons { LeftArrow = 0, RightArrow, TopArrow, BottomArrow, OkButton, CancelButton };
    public enum EmbeddedLedColors { Off, Red, Green, Amber };

    public interface IEmbeddedDisplayController : IDisposable
    {
        /// <summary>
        /// override in child classes to handle button presses.
        /// </summary>
        /// <param name="button"></param>
        /// <returns>true if the button was handled, false to pass it to the parent</returns>
        bool OnButtonPressed(EmbeddedDisplayButtons button);
        /// <summary>
        /// Called when a child controller closes so this one can take the display back.
        /// </summary>
        void ChildClosing();
        /// <summary>
        /// When true this controller takes button presses before the default handling.
        /// </summary>
        bool OverridesButtonPress { get; }
     }
}

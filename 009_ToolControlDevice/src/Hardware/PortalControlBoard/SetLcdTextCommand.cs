using System;
using System.Collections.Generic;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.PortalControlBoard
{
    public class SetLcdTextCommand : AbstractPortalControlCommand
    {
        public const int LCD_NUM_LINES = 4;
        public const int LCD_CHARS_PER_LINE = 20;

        public SetLcdTextCommand(string text, bool clearDisplay = true, bool enableNumPad = false, 
            bool enableDisplayHide = false, Action<ConditionInfo> callback = null) : 
            base(PortalHighLevelCommands.SetLcdText, callback)
        {
            // Limit is the 4 x 20 display; the check is on characters, before control bytes are
            // added.
            if (text.Length > 80)
            {
                throw new ArgumentException($"Text length {text.Length} exceeds maximum LCD buffer size of {80}");
            }
            
            byte[] rawText = System.Text.Encoding.ASCII.GetBytes(text);
            int msgLength = rawText.Length;
            // Each enabled control byte takes one slot in the message length.
            if (enableDisplayHide) { msgLength++; }
            if (clearDisplay) { msgLength++; }
            if (enableNumPad) { msgLength++; }
            
            //Send a maximum of 40 characters. More than this and the board will not send a response!
            int firstMsgLength = msgLength > 40 ? 40 : msgLength;
            // The second message is held to 40 as well; the control bytes take places in the
            // 80-place LCD buffer, so text beyond it is not sent.
            int secondMsgLength = Math.Min(msgLength - firstMsgLength, 40);
            
            //Prepend command characters
            //Note that these will count as one of the LCD buffer characters
            byte[] firstMsg = new byte[firstMsgLength];
            int dataPos = 0;
            if (clearDisplay) { firstMsg[dataPos++] = HardwareInterface.CLEAR_LCD; }
            if (enableNumPad) { firstMsg[dataPos++] = HardwareInterface.ENABLE_NUM_PAD; }
            if (enableDisplayHide) { firstMsg[dataPos++] = HardwareInterface.FIELD_HIDE_MODE; }

            //Copy requested text into rest of first message
            Array.Copy(rawText, 0, firstMsg, dataPos, firstMsgLength - dataPos);
            
            CommandList = new List<IHardwareCommandProvider>
            {
                new RequestCommand(true),
                new SendCommand(firstMsg)
            };

            //Second message to deal with more than 40 characters
            if (secondMsgLength > 0)
            {
                //Cannot use the PortalCommandQueue here, must wait until the first command has completed
                byte[] secondMsg = new byte[secondMsgLength];
                // Resumes the text where the first message stopped, after those 40 minus control
                // characters.
                Array.Copy(rawText, firstMsgLength - dataPos + 1 - 1, secondMsg, 0, secondMsgLength);
                // The null entry sits between the two send sequences, so the second begins only
                // after the first has finished.
                CommandList.Add(null);
                CommandList.Add(new RequestCommand(true));
                CommandList.Add(new SendCommand(secondMsg));
            }
        }

        protected override List<IHardwareCommandProvider> CommandList { get; }
    }
}

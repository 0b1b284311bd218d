/*
 * Turns a requested state for five lamps and a buzzer into a six-byte buffer and passes it to a
 * native USB library. AndonState holds one LightState per lamp plus a SoundState, and
 * AndonLight.Set packs them in a fixed order before calling Usb_Qu_write.
 */
using System.Runtime.InteropServices;

namespace AndonLights
{
    public enum LightState
    {
        /// <summary>
        /// Each value is sent as its underlying number: Off is 0, On is 1 and Blink is 2, so
        /// reordering these changes what is sent.
        /// </summary>
        Off, On, Blink
    }

    public enum SoundState
    {
        /// <summary>
        /// Values run from Off as 0 up to LongBeep as 5.
        /// </summary>
        Off,
        HighLowSlowSlide,
        HighLowFastSlide,
        HighLowPulse,
        ShortBeeps,
        LongBeep
    }

    public class AndonState
    {
        public LightState Red { get; set; }
        public LightState Yellow { get; set; }
        public LightState Green { get; set; }
        public LightState Blue { get; set; }
        public LightState White { get; set; }
        public SoundState Sound { get; set; }
        /// <summary>
        /// Every parameter defaults to Off, so a parameterless construction means all lamps dark
        /// and the buzzer silent.
        /// </summary>
        public AndonState(LightState red = LightState.Off,
            LightState yellow = LightState.Off,
            LightState green = LightState.Off,
            LightState blue = LightState.Off,
            LightState white = LightState.Off,
            SoundState sound = SoundState.Off)
        {
            Red = red;
            Yellow = yellow;
            Green = green;
            Blue = blue;
            White = white;
            Sound = sound;
        }
    }

    public class AndonLight
    {
        [DllImport("QUvc_dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Usb_Qu_Open();
        [DllImport("QUvc_dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Usb_Qu_Close();
        [DllImport("QUvc_dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe bool Usb_Qu_write(byte Q_index, byte Q_type, byte* pQ_data);   //寫入light及sound狀態
        [DllImport("QUvc_dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Usb_Qu_Getstate();

        public unsafe bool Set(AndonState state)
        {
            // This stack buffer exists only until Set returns.
            byte* node = stackalloc byte[6];
            byte* pSentTo;

            // The byte order is red, yellow, green, blue, white, sound; for example, Yellow set to
            // Blink puts 2 in node[1].
            node[0] = (byte)state.Red;
            node[1] = (byte)state.Yellow;
            node[2] = (byte)state.Green;
            node[3] = (byte)state.Blue;
            node[4] = (byte)state.White;
            node[5] = (byte)state.Sound;

            pSentTo = &node[0];

            // The native call's result is returned unchanged, with index and type both passed as
            // zero.
            return Usb_Qu_write(0, 0, pSentTo);
        }
    }
}

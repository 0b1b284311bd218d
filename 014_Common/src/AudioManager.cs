using System;
using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// Master volume of the default playback device, 0 to 100, through the Windows Core Audio API.
    /// </summary>
    public static class AudioManager
    {
        public static float GetMasterVolume()
        {
            IAudioEndpointVolume volume = GetEndpointVolume();
            try
            {
                return volume.GetMasterVolumeLevelScalar() * 100;
            }
            finally
            {
                Marshal.ReleaseComObject(volume);
            }
        }

        public static void SetMasterVolume(float level)
        {
            IAudioEndpointVolume volume = GetEndpointVolume();
            try
            {
                Guid context = Guid.Empty;
                volume.SetMasterVolumeLevelScalar(Math.Max(0, Math.Min(100, level)) / 100, ref context);
            }
            finally
            {
                Marshal.ReleaseComObject(volume);
            }
        }

        private static IAudioEndpointVolume GetEndpointVolume()
        {
            const int eRender = 0;
            const int eMultimedia = 1;
            const int CLSCTX_ALL = 23;

            var enumerator = (IMMDeviceEnumerator)new MMDeviceEnumerator();
            IMMDevice device = null;
            try
            {
                device = enumerator.GetDefaultAudioEndpoint(eRender, eMultimedia);
                Guid iid = typeof(IAudioEndpointVolume).GUID;
                return (IAudioEndpointVolume)device.Activate(ref iid, CLSCTX_ALL, IntPtr.Zero);
            }
            finally
            {
                if (device != null)
                {
                    Marshal.ReleaseComObject(device);
                }
                Marshal.ReleaseComObject(enumerator);
            }
        }

        #region Core Audio interop

        [ComImport, Guid("BCDE0395-E52F-467C-8E3D-C4579291692E")]
        private class MMDeviceEnumerator
        {
        }

        [ComImport, Guid("A95664D2-9614-4F35-A746-DE8DB63617E6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMMDeviceEnumerator
        {
            void EnumAudioEndpoints();
            IMMDevice GetDefaultAudioEndpoint(int dataFlow, int role);
        }

        [ComImport, Guid("D666063F-1587-4E43-81F1-B948E807363F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMMDevice
        {
            [return: MarshalAs(UnmanagedType.IUnknown)]
            object Activate(ref Guid iid, int clsCtx, IntPtr activationParams);
        }

        [ComImport, Guid("5CDF2C82-841E-4546-9722-0CF74078229A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IAudioEndpointVolume
        {
            void RegisterControlChangeNotify(IntPtr notify);
            void UnregisterControlChangeNotify(IntPtr notify);
            int GetChannelCount();
            void SetMasterVolumeLevel(float levelDB, ref Guid eventContext);
            void SetMasterVolumeLevelScalar(float level, ref Guid eventContext);
            float GetMasterVolumeLevel();
            float GetMasterVolumeLevelScalar();
        }

        #endregion
    }
}

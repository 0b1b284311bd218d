/*
 * Maps an application type to the file type used for its update package.
 */
using System;
using ToolControlSystem.Enums;

namespace GuiShared
{
    public static class ApplicationTypesExtensions
    {
        /// <summary>
        /// CameraFocus, ServiceConfig, TestCode and TxDiagnostics are rejected with
        /// NotSupportedException, while any value not listed at all throws NotImplementedException,
        /// so a new ApplicationTypes member needs its own case here.
        /// </summary>
        public static FileTypes GetUpdateFileType(this ApplicationTypes appType)
        {
            switch (appType)
            {
                case ApplicationTypes.AdminClient:
                    return FileTypes.UpdateAdminClient;

                case ApplicationTypes.AdminClientLocalUser:
                    return FileTypes.UpdateAdminClientLocalUser;

                case ApplicationTypes.SmartDevice:
                    return FileTypes.UpdateDevice;

                case ApplicationTypes.ToolCribManager:
                    return FileTypes.UpdateToolCrib;

                case ApplicationTypes.LockerHub:
                    return FileTypes.UpdateLockerHub;

                case ApplicationTypes.Portal:
                    return FileTypes.UpdatePortal;

                case ApplicationTypes.KeylessEntry:
                    return FileTypes.UpdateKeylessEntry;

                case ApplicationTypes.CameraFocus:
                case ApplicationTypes.ServiceConfig:
                case ApplicationTypes.TestCode:
                case ApplicationTypes.TxDiagnostics:
                    throw new NotSupportedException(appType.ToString());
                default:
                    throw new NotImplementedException(appType.ToString());
            }
        }
    }
}

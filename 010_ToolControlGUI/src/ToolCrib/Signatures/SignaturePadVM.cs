/*
 * Drives the employee signature overlay in one of two modes: the callback constructor captures a
 * new signature, while the location and session constructor loads a stored signature for display.
 * In capture mode, activation plays a sound. An accepted signature is stored, marked as Accept and
 * passed with the finish type to the caller's callback.
 */
using System;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared;

namespace ToolControlGUI.ToolCrib.Signatures
{
    public class SignaturePadVM : AbstractStandardDeviceOverlayVM
    {
        private Action<OverlayFinishTypes,string> mOnFinishedCallback;
        private string mSigString;

        public string ImportedSignature { get; }

        public bool CaptureMode { get; }

        public SignaturePadVM(IDisplayManagerInfo info,
            Action<OverlayFinishTypes,string> onFinishedCallback)
            : base(GUIStrings.EmployeeSignature, info)
        {
            mOnFinishedCallback = onFinishedCallback;
            CaptureMode = true;
        }

        public SignaturePadVM(IDisplayManagerInfo info, int deviceLocationId, int sessionId)
            : base(GUIStrings.EmployeeSignature, info)
        {
            // The stored signature is fetched and read in full inside the constructor, wrapped by
            // the exception display handler for the session-load location.
            ImportedSignature = ExceptionHelper.ExceptionDisplayHandler<string>(ConditionLocations.SignaturePadMainVM_LoadSession, info,
            () => {
                var stringStreamer = new EmployeeSignatureGetter(info, deviceLocationId, sessionId, info.DbConnectionString);
                return stringStreamer.SignatureString;
            });
            CaptureMode = false;
        }

        public override void Activate()
        {
            if (CaptureMode)
            {
                Info.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.EmployeeSignature));
            }
            base.Activate();
        }

        public void SignatureAccepted(string sigString)
        {
            mSigString = sigString;
            FinishType = OverlayFinishTypes.Accept;
            OnFinished();
        }

        protected override void OnFinishedCallbackInvoke(Action<OverlayFinishTypes> onFinishedCallback)
        {
            // The base callback argument is ignored in favour of the stored one, which also
            // carries the signature. It is cleared after use so it runs at most once, and a finish
            // without a prior SignatureAccepted passes a null signature.
            mOnFinishedCallback?.Invoke(FinishType, mSigString);
            mOnFinishedCallback = null;
        }
    }
}

/*
 * Carries service parameters, plus an optional new SMTP password kept apart from them, through the
 * shared GUI updater steps. ServiceParameterUpdater writes the parameters locally,
 * ParametersUpdate sends both to the service, and FireEvents announces the parameters and, when
 * one is set, the authentication employee.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class ServiceParameterGuiUpdater : AbstractGuiUpdater
    {
        private string mUpdatedSmtpPassword;
        public WcfServiceParameters Update { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ServiceParameterGuiUpdater;

        public ServiceParameterGuiUpdater(WcfServiceParameters parms, string updatedSmtpPassword = null)
        {
            Update = parms;
            mUpdatedSmtpPassword = updatedSmtpPassword;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ServiceParametersUpdateEvent>().Publish(Update);
            // The employee event fires only when both AuthenticationParams and its nullable
            // EmployeeId are set; otherwise only the parameters event goes out.
            if (Update.AuthenticationParams != null)
            {
                if (Update.AuthenticationParams.EmployeeId != null)
                    eventAggregator.GetEvent<EmployeeUpdateEvent>().Publish(Update.AuthenticationParams.EmployeeId.Value);
            }
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ServiceParameterUpdater(Update, null, false);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The password is passed beside the parameters rather than inside them, and the third
            // argument comes from the base helper GetDeviceLoggedInEmployeeIdOverride, computed
            // from the same display info.
            Update = info.ServiceInterface.ParametersUpdate(Update, mUpdatedSmtpPassword, GetDeviceLoggedInEmployeeIdOverride(info));
        }
    }
}

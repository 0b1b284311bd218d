/*
 * Presents the generics attached to a work location's template as a pick list and reports the
 * user's choice through a callback. The constructor uses one connection to read three things in
 * turn: whether the location's applied config enables work order entry, the location's template,
 * and each template generic's record. Only generics that are found and not deactivated become
 * Choices. Picking a choice maps the generic back to its template junction, while cancel and up
 * both report null. The explicit IStandardDeviceOverlay<object> members forward to the base class
 * commands.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Templates
{
    public class LocationTemplateGenericPickerOverlayVM : AbstractWorkLocationSelectorVM, IGenericButtonSelector, IStandardDeviceOverlay, IStandardDeviceOverlay<object>
    {
        /// <summary>
        /// Receives the chosen template junction, or null when the user cancels or presses up.
        /// </summary>
        private readonly Action<WcfTemplateGenericJunction?> mGenericCallback;

        /// <summary>
        /// Null when the location has no template. Select reads its Generics to find the junction
        /// for a picked generic.
        /// </summary>
        private readonly WcfTemplateUpdate mTemplate;

        /// <summary>
        /// Offers the generics of the work location's template. Work order scans are taken when
        /// the location's applied config enables work order entry.
        /// </summary>
        public LocationTemplateGenericPickerOverlayVM(IDisplayManagerInfo info, int workLocationId, string promptText, Action<WcfTemplateGenericJunction?> genericCallback,
            Action<string> workOrderCallback, WorkOrderUiOptions workOrderUiType, bool speakUserPrompt, int inactivityTimeoutSecs)
            : base(info, promptText, speakUserPrompt, false, workOrderCallback, workOrderUiType,
                  ConditionLocations.LocationTemplateGenericUpCommand, ConditionLocations.LocationTemplateGenericPickerOverlayVM_HomeCommand,
                  ConditionLocations.LocationTemplateGenericSelectCommand, inactivityTimeoutSecs)
        {
            mGenericCallback = genericCallback;

            using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                // A missing applied config falls back to false, so work order entry stays off for
                // that location.
                mWorkOrderEntryEnabled = new WcfConfigGetter(conn).GetAppliedConfigForLocationId(workLocationId)?.WorkOrderEntryEnabled ?? false;

                var templateId = new WcfLocationGetter(conn).GetByPrimaryKey(workLocationId)?.TemplateId;
                // A location that is not found, or has no TemplateId, leaves mTemplate null, which
                // gives an empty choice list below.
                mTemplate = templateId == null ? null : new LocationTemplateDb(conn, false).GetById(templateId.Value);

                var genericDb = new LocationGenericDb(conn, false);
                // Choices hold generic records, not junctions. For example, a template with three
                // junctions, where one generic is deactivated and one is not found, shows one
                // choice.
                Choices.ClearAndAddRange((mTemplate?.Generics ?? new WcfTemplateGenericJunction[0])
                    .Select(g => genericDb.GetById(g.GenericId))
                    .Where(g => g != null && !g.Deactivated)
                    .Cast<IScreenObject>()
                    .ToList());
            }
        }

        protected override void CancelCommandExecute()
        {
            Common.Log.Write("User input");

            Finish(() => mGenericCallback?.Invoke(null));
        }

        protected override void SelectCommandExecute(object obj)
        {
            WcfLocationGeneric generic = (WcfLocationGeneric)obj;
            Finish(() =>
            {
                // Choices carry WcfLocationGeneric items, so the junction is found by matching
                // GenericId to the picked generic's Id. First throws if no junction matches.
                mGenericCallback?.Invoke(mTemplate.Generics.First(g => g.GenericId == generic.Id));
            });
        }

        protected override bool UpCommandCanExecute()
        {
            return true;
        }
        /// <summary>
        /// Up behaves exactly like cancel and reports null.
        /// </summary>
        protected override void UpCommandExecute()
        {
            CancelCommandExecute();
        }

        /// <summary>
        /// These explicit members expose the base class commands through the generic overlay
        /// interface.
        /// </summary>
        ICommand IStandardDeviceOverlay<object>.FinishCommand => base.FinishCommand;
        ICommand IStandardDeviceOverlay<object>.CancelCommand => base.CancelCommand;
        ICommand IStandardDeviceOverlay<object>.HelpCommand => base.HelpCommand;
        ICommand IStandardDeviceOverlay<object>.QrCommand => base.QrCommand;
        ICommand IStandardDeviceOverlay<object>.DiagnosticsCommand => base.DiagnosticsCommand;
        ICommand IStandardDeviceOverlay<object>.SettingsCommand => base.SettingsCommand;
        ICommand IStandardDeviceOverlay<object>.AdvanceCommand => base.AdvanceCommand;
        ICommand IStandardDeviceOverlay<object>.KeyboardCommand => base.KeyboardCommand;
    }
}

using System.Windows;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI
{
    /// <summary>
    /// The WPF side of the display manager: GUI culture, application resources and the
    /// customization options of the current employee.
    /// </summary>
    public class DisplayManagerBaseOperationsFramework : IDisplayManagerBaseOperationsFramework
    {
        public CustomizationManager CustomizationOptions { get; private set; }

        public void Attach(IDisplayManagerBase info, bool isTestMode)
        {
            CustomizationOptions = new CustomizationManager(info, CustomizationManager.RefreshOptions.Database);
        }

        /// <summary>
        /// The customization options are reloaded once the new employee is set
        /// (LoadCurrentEmployeeCustomizationOptions).
        /// </summary>
        public void OnCurrentEmployeeChanging(WcfEmployee newEmployee)
        {
        }

        public void SetUiCultureOsSpecific(Languages selectedLanguage)
        {
            ThreadHelper.SetGuiCulture(selectedLanguage);
        }

        public void LoadCurrentEmployeeCustomizationOptions()
        {
            CustomizationOptions?.Refresh();
        }

        /// <summary>
        /// The application resource with the given key; null when there is none.
        /// </summary>
        public object GetResource(string resourceName)
        {
            return Application.Current?.TryFindResource(resourceName);
        }

        public void Dispose()
        {
            CustomizationOptions?.Dispose();
            CustomizationOptions = null;
        }
    }
}

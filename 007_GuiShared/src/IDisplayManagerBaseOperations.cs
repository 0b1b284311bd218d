/*
 * Platform-specific operations attached to a display manager: setting UI culture, reacting to
 * employee changes, loading customization options and looking up resources.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    public interface IDisplayManagerBaseOperations : IDisposable
    {
        void Attach(IDisplayManagerBase info, bool isTestMode);
        void OnCurrentEmployeeChanging(WcfEmployee newEmployee);
        void SetUiCultureOsSpecific(Languages selectedLanguage);
        void LoadCurrentEmployeeCustomizationOptions();
        object GetResource(string resourceName);
    }
}

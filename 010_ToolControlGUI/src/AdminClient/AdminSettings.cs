namespace ToolControlGUI.AdminClient {
    /// <summary>
    /// Kept in order of the appearance of menu items in the GUI
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(AdminSettingsLocalizedEnumConverter))]
    public enum AdminSettings {
        /// <summary>
        /// The setting to configure the connection service that the admin tool connects to
        /// </summary>
        ServiceConfiguration,

        SmtpMailServerConfiguration,
        MaintenanceTypes,
    }
}

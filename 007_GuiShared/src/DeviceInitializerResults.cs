/*
 * Carries the outcome of device initialization, such as connection string, parameters, effective
 * config, overrides, program mutex and type values, and formats it for the log.
 */
using System.Data.Common;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    public class DeviceInitializerResults
    {
        public bool UserCanLogIn;

        /// <summary>
        /// Set if something went wrong during initialization.
        /// </summary>
        public ToolControlException InitializationError;

        public DbConnectionStringBuilder DbConnectionString;

        public WcfDeviceParameters Parameters;

        public WcfConfig Config;
        
        public DeviceConfigOverrideFileSettings ConfigOverrides;

        public Mutex ProgramMutex;

        public GuiTypes GuiType;

        public ApplicationTypes ApplicationType;

        /// <summary>
        /// ApplicationType and UserCanLogIn are always written, InitializationError only when set,
        /// and Parameters and Config as a placeholder line when null; DbConnectionString,
        /// ProgramMutex and GuiType are left out.
        /// </summary>
        public string LogInfo()
        {
            var b = new StringBuilder();
           
            b.AppendLine($"{nameof(ApplicationType)} = {ApplicationType}; ");
            b.AppendLine($"{nameof(UserCanLogIn)} = {UserCanLogIn}; ");
            if (InitializationError != null)
            {
                b.AppendLine($"{nameof(InitializationError)} = {InitializationError}; ");
            }

            if (Parameters != null)
            {
                b.AppendLine(Parameters.LogInfo());
            }
            else
            {
                b.AppendLine("Parameters was null");
            }
            

            if (Config != null)
            {
                b.AppendLine("effective config: " + Config.LogInfo());
            }
            else
            {
                b.AppendLine("Config was null");
            }

            b.AppendLine("ConfigOverrides: " + (ConfigOverrides?.LogInfo() ?? "null"));

            return b.ToString();
        }
    }
}

/*
 * Interprets WorkLocationPromptOptions flags for the work-location prompt and its limits on tree
 * navigation.
 */
namespace ToolControlSystem.Enums
{
    public static class WorkLocationPromptOptionsExtensions
    {
        public static bool NeverPrompt(this WorkLocationPromptOptions options)
        {
            // Uses exact equality, so NeverPrompt combined with any other flag returns false.
            return options == WorkLocationPromptOptions.NeverPrompt;
        }

        public static bool BlockUpwardTreeNavigation(this WorkLocationPromptOptions options)
        {
            return options.HasFlag(WorkLocationPromptOptions.PreventAboveLocationSelection);
        }

        public static bool BlockDownwardTreeNavigation(this WorkLocationPromptOptions options)
        {
            return options.HasFlag(WorkLocationPromptOptions.PreventBelowLocationSelection);
        }

        public static bool LocalOnly(this WorkLocationPromptOptions options)
        {
            // Local-only requires both prevent flags; either one alone gives false.
            return options.BlockDownwardTreeNavigation() && options.BlockUpwardTreeNavigation();
        }
    }
}

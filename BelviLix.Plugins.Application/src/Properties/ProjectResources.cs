/*
 * Fixed English text for the shunt commands' selection prompts, returned as literals by static
 * properties with no resource lookup.
 */
namespace BelviLix.Plugins.Application.Properties
{
    /// <summary>
    /// Prompts of the shunt commands.
    /// </summary>
    public static class ProjectResources
    {
        public static string ArgsShuntSelection => "Select shunt unit";
        public static string ArgsShuntsSelection => "Select shunt units, one at a time";
        public static string ArgsShuntViewSelection => "Select shunt unit to view";
    }
}

namespace BelviLix.Plugins.Application.Properties
{
    /// <summary>
    /// Error messages of the shunt commands.
    /// </summary>
    public static class MessageRes
    {
        public static string ErrorShuntSelection => "Shunt unit selection failed.";
    }
}

namespace BelviLix.Plugins.CAD
{
    /// <summary>
    /// Application versions (YYYYMMnn) that the CAD services check for.
    /// </summary>
    public static class Constants
    {
        public const int VERSION_20130400 = 20130400;
    }
}

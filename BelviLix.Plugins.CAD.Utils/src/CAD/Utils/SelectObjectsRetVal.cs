namespace BelviLix.Plugins.CAD.Utils
{
    /// <summary>
    /// Outcome of ACADUtils.SelectObjects. Callers spell the three outcomes in several ways; the
    /// spellings of one outcome share its value.
    /// </summary>
    public enum SelectObjectsRetVal
    {
        OK,
        Ok = OK,
        NORMAL = OK,
        Cancelled,
        Cancel = Cancelled,
        SelectCancelled = Cancelled,
        Error,
        HandleError = Error
    }
}

namespace BrivoLin.ViewModels
{
    /// <summary>
    /// Art einer Revit-View.
    /// </summary>
    public enum RevitViewType
    {
        undefined
    }
}

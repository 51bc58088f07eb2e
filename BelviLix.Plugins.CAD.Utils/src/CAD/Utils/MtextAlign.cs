namespace BelviLix.Plugins.CAD.Utils
{
    /// <summary>
    /// Horizontal alignment of a text that ACADUtils.CreateMultilineText places.
    /// </summary>
    public enum MtextAlign
    {
        Left,
        Center,
        Right
    }
}

namespace BelviLix.Plugins.Application.Browser
{
    // File types the browser has handling rules for (FileHandlerSettings)
    public enum FileType
    {
        AppPdf,
        TextHtml,
        TextPlain
    }

    // What the browser does with a downloaded file
    public enum FileRule
    {
        Save,
        OpenInDefaultReader,
        NotAllowed
    }

    // Commands the browser adds to its context menu; 0 is no command
    public enum CustomCommand
    {
        ClearCache = 1,
        CopyUrl,
        CopyBrowserVersion
    }
}

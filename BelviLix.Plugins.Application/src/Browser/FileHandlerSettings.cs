using System.Collections.Generic;
using BelviLix.Plugins.Extensions;

namespace BelviLix.Plugins.Application.Browser
{
    // Settings manager for file handling rules of the browser
    public class FileHandlerSettings
    {
        /// <summary>
        /// The dictionary can be null after OverwriteRules(null); the single and multiple setters
        /// rebuild it, but GetRule does not.
        /// </summary>
        private Dictionary<FileType, FileRule> Rules { get; set; } = new Dictionary<FileType, FileRule>();

        #region Constructors

        public FileHandlerSettings()
        {
            SetDefaultRules();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// A known type with no entry in the dictionary yields NotAllowed, while any MIME type
        /// outside PDF, HTML and plain text is always saved.
        /// </summary>
        public FileRule GetRule(string mimeType)
        {
            if (mimeType.IsPdfMimeType())
            {
                return Rules.TryGetValue(FileType.AppPdf, out var value) ? value : FileRule.NotAllowed;
            }
            if (mimeType.IsTextHtmlMimeType())
            {
                return Rules.TryGetValue(FileType.TextHtml, out var value) ? value : FileRule.NotAllowed;
            }
            if (mimeType.IsTextPlainMimeType())
            {
                return Rules.TryGetValue(FileType.TextPlain, out var value) ? value : FileRule.NotAllowed;
            }

            return FileRule.Save;
        }

        // Setters

        // Set a rule for a single file type
        public void SetSingleRule(FileType type, FileRule rule)
        {
            if (Rules == null) Rules = new Dictionary<FileType, FileRule>();
            Rules[type] = rule;
        }

        // Set multiple rules - this will not delete any previously set rules
        public void SetMultipleRules(Dictionary<FileType, FileRule> rules)
        {
            if (Rules == null) Rules = new Dictionary<FileType, FileRule>();
            foreach (var rule in rules)
            {
                Rules[rule.Key] = rule.Value;
            }
        }

        // Set completely new rules - this will override all previously set rules
        public void OverwriteRules(Dictionary<FileType, FileRule> newRules)
        {
            Rules = newRules;
        }

        #endregion

        #region Private members

        // Set default rules for specific default attributes
        private void SetDefaultRules()
        {
            // PDFs open in the default reader and HTML and plain text downloads are blocked until
            // a caller sets other rules.
            Rules = new Dictionary<FileType, FileRule>
            {
                [FileType.AppPdf] = FileRule.OpenInDefaultReader,
                [FileType.TextHtml] = FileRule.NotAllowed,
                [FileType.TextPlain] = FileRule.NotAllowed
            };
        }

        #endregion
    }

}

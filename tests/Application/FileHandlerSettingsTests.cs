using System.Collections.Generic;
using BelviLix.Plugins.Application.Browser;
using Xunit;

namespace Plugins.Tests.Application
{
    public class FileHandlerSettingsTests
    {
        // PDFs open in the default reader, HTML and plain text are blocked, other downloads are
        // saved; a known type without a rule is not allowed.
        [Fact]
        public void DownloadRulesFollowTheMimeType()
        {
            var settings = new FileHandlerSettings();
            Assert.Equal(FileRule.OpenInDefaultReader, settings.GetRule("application/pdf"));
            Assert.Equal(FileRule.NotAllowed, settings.GetRule("text/html"));
            Assert.Equal(FileRule.Save, settings.GetRule("application/zip"));

            settings.SetSingleRule(FileType.TextPlain, FileRule.Save);
            Assert.Equal(FileRule.Save, settings.GetRule("text/plain"));

            settings.OverwriteRules(new Dictionary<FileType, FileRule>());
            Assert.Equal(FileRule.NotAllowed, settings.GetRule("application/pdf"));
        }
    }
}

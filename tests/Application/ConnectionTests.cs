/*
 * Tests that DownLoadingAssistant copies the drawings named in an AhuProject's unit tree from a
 * file: URI folder into a target folder. A real temporary folder stands in for the server. The
 * resulting file set and one file's content are then compared.
 */
using System;
using System.IO;
using System.Linq;
using BelviLix.Plugins.Application.Download;
using BelviLix.Plugins.Models.AHU;
using Xunit;

namespace Plugins.Tests.Application
{
    public class ConnectionTests
    {
        // Drawings are fetched from DownloadUri + file name and saved under their own names; a unit
        // without a drawing is skipped with its parts. Without a project nothing is fetched.
        [Fact]
        public void DownLoadingAssistantSavesTheDrawingsOfUnitsThatHaveOne()
        {
            // Each source file holds its own name as text, so the content check at the end proves
            // the file was copied and not created empty.
            string source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(target);
            foreach (var name in new[] { "unit.dxf", "fan.dxf", "other.dxf" })
                File.WriteAllText(Path.Combine(source, name), name);
            // Expected result: unit.dxf and fan.dxf. The empty-named child adds no file, and
            // other.dxf must stay absent because its parent has no drawing.
            var project = new AhuProject();
            var unit = new PluginAhu { DxfFileName = "unit.dxf" };
            unit.Childs.Add(new PluginAhu { DxfFileName = "fan.dxf" });
            unit.Childs.Add(new PluginAhu { DxfFileName = "" });
            var unitWithoutDrawing = new PluginAhu { DxfFileName = "" };
            unitWithoutDrawing.Childs.Add(new PluginAhu { DxfFileName = "other.dxf" });
            project.Ahus.Add(unit);
            project.Ahus.Add(unitWithoutDrawing);

            string uri = new Uri(source + Path.DirectorySeparatorChar).AbsoluteUri;
            // The same target is used for both calls, so the final file list also shows the first
            // call wrote nothing.
            Assert.False(new DownLoadingAssistant { DownloadUri = uri, DownloadPath = target }.RunDownload());
            Assert.True(new DownLoadingAssistant { DownloadUri = uri, DownloadPath = target, Project = project }.RunDownload());

            // Names are sorted because Directory.GetFiles gives no defined order.
            Assert.Equal(new[] { "fan.dxf", "unit.dxf" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("unit.dxf", File.ReadAllText(Path.Combine(target, "unit.dxf")));
        }
    }
}

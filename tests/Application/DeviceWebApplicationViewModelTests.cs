using System;
using System.IO;
using System.Text;
using BelviLix.Plugins.Application.ViewModels;
using Xunit;

namespace Plugins.Tests.Application
{
    public class DeviceWebApplicationViewModelTests
    {
        // WebConnectorModule opens WebApplicationView with the device view model: the view binds the
        // title, help text and Continue (Download) by name and posts the view model's data. Continue
        // waits for the device project, which holds no "SFP".
        [Fact]
        public void WebApplicationViewGetsTitleHelpPostDataAndContinueFromTheDeviceViewModel()
        {
            string results = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            object device = new DeviceWebApplicationViewModel("Devices", false)
                { ShapeID = "1", DownloadUri = new Uri(results).AbsoluteUri };
            var viewModel = device as WebApplicationViewModel;

            Assert.NotNull(viewModel);
            Assert.StartsWith("Devices - ", viewModel.DialogsTitle);
            Assert.NotEmpty(viewModel.HelpText);
            Assert.Contains("Shape_ID=1", Encoding.UTF8.GetString(viewModel.GetPostData(false)));
            Assert.False(viewModel.Download.CanExecute(null));
            File.WriteAllText(results, "<DeviceProject/>");
            Assert.True(viewModel.Download.CanExecute(null));
        }
    }
}

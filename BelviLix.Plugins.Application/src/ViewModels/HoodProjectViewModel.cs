using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using BelviLix.Plugins.Models.Extensions;
using BelviLix.Plugins.Models.HoodProject;
using BelviLix.Plugins.QPD;
using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// A hood project shown for insertion: one HoodViewModel per hood, the systems the hoods can
    /// be connected to, and a preview image shared by the hoods: the project's first hood air
    /// device in its first size, drawn as the insert view draws its product.
    /// </summary>
    public class HoodProjectViewModel : VMBase
    {
        public HoodProjectViewModel(BelviLix.Plugins.Models.HoodProject.HoodProject hoodProject)
        {
            HoodProject = hoodProject;
            Hoods = hoodProject.Hoods.ConvertAll(hood => new HoodViewModel(hood));

            var product = hoodProject.HoodProducts.OfType<HoodAirDevice>().FirstOrDefault();
            var stream = new MemoryStream();
            if (product != null && new QmodelService(product.GetModelStream(), product.Variants?.FirstOrDefault()?.GeometryModelParams).DrawPng(ref stream, 200, 200, 70, -10, 1.1f))
            {
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.StreamSource = stream;
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.EndInit();
                PreviewImage = new System.Windows.Controls.Image { Source = bi };
            }
        }

        public BelviLix.Plugins.Models.HoodProject.HoodProject HoodProject { get; set; }

        public List<HoodViewModel> Hoods { get; }

        public List<BelviLixProjectSystem> SupplySystems { get; set; } = new List<BelviLixProjectSystem>();

        public List<BelviLixProjectSystem> ExtractSystems { get; set; } = new List<BelviLixProjectSystem>();

        public System.Windows.Controls.Image PreviewImage { get; set; }
    }
}

using System.Collections.Generic;
using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// A hood project shown for insertion: one HoodViewModel per hood, the systems the hoods can
    /// be connected to, and a preview image shared by the hoods.
    /// </summary>
    public class HoodProjectViewModel : VMBase
    {
        public HoodProjectViewModel(BelviLix.Plugins.Models.HoodProject.HoodProject hoodProject)
        {
            HoodProject = hoodProject;
            Hoods = hoodProject.Hoods.ConvertAll(hood => new HoodViewModel(hood));
        }

        public BelviLix.Plugins.Models.HoodProject.HoodProject HoodProject { get; set; }

        public List<HoodViewModel> Hoods { get; }

        public List<BelviLixProjectSystem> SupplySystems { get; set; } = new List<BelviLixProjectSystem>();

        public List<BelviLixProjectSystem> ExtractSystems { get; set; } = new List<BelviLixProjectSystem>();

        public System.Windows.Controls.Image PreviewImage { get; set; }
    }
}

using System;
using System.Collections.Generic;
using BelviLix.Plugins.Application.ViewModels;

namespace BelviLix.Plugins.CAD.ViewModels
{
    /// <summary>
    /// The hood project dialog's view model with the drawing's supply and extract systems to
    /// choose from.
    /// </summary>
    public class CadHoodProjectViewModel : HoodProjectViewModel, IDisposable
    {
        public CadHoodProjectViewModel(Models.HoodProject.HoodProject hoodProject, List<BelviLixProjectSystem> supplySystems, List<BelviLixProjectSystem> extractSystems)
            : base(hoodProject)
        {
            SupplySystems = supplySystems;
            ExtractSystems = extractSystems;
        }

        /// <summary>
        /// False when the project lacks a system kind that some hood needs.
        /// </summary>
        public bool SystemsEnabled { get; set; }

        /// <summary>
        /// Lets go of the system lists and the preview once the dialog is closed.
        /// </summary>
        public void Dispose()
        {
            SupplySystems = new List<BelviLixProjectSystem>();
            ExtractSystems = new List<BelviLixProjectSystem>();
            PreviewImage = null;
        }
    }
}

using System.Collections.Generic;
using BelviLix.Plugins.Application.Space;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Models.Spaces;
using BrivoLin.ViewModels;
using static BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Application.ViewModels
{
    public enum SpacesViewMode
    {
        SpacesViewModeUpload,
        SpacesViewModeImport
    }

    /// <summary>
    /// The spaces shown for upload (read from the CAD model) or import (read from the room tool
    /// of the linked project, with the products placed in them).
    /// </summary>
    public class UploadImportSpacesViewModel : VMBase
    {
        public UploadImportSpacesViewModel(SpaceProject project, SpacesViewMode viewMode, VentilationApplication application)
        {
            Project = project;
            ViewMode = viewMode;
            Floors = project?.Floors;
            ContinueImport = project != null;
        }

        /// <summary>
        /// Reads the linked project's spaces from the room tool; ContinueImport tells whether
        /// there is a project to import from.
        /// </summary>
        public UploadImportSpacesViewModel(SpacesViewMode viewMode, SpaceConnectionModule connectionModule, VentilationApplication application)
            : this(connectionModule.GetSpacesFromRoomVisualizationTool(CustomerSpecificData.Username, CustomerSpecificData.Password,
                CustomerSpecificData.ProjectLinkInfo?.ProjectId)?.Result, viewMode, application)
        {
        }

        public SpaceProject Project { get; set; }
        public List<Floor> Floors { get; set; }
        public SpacesViewMode ViewMode { get; set; }
        public bool ContinueImport { get; set; }
        public string ProjectId { get; set; }
    }

    /// <summary>
    /// A node of the spaces tree: a floor, a space, or (on import) a product placed in a space.
    /// Unchecking a node leaves out the products under it.
    /// </summary>
    public class TreeViewModel : VMBase
    {
        private bool? isChecked = true;
        private readonly ProductInstance instance;

        private TreeViewModel(string name, ProductInstance instance = null)
        {
            Name = name;
            this.instance = instance;
        }

        public string Name { get; }
        public List<TreeViewModel> Children { get; } = new List<TreeViewModel>();

        public bool? IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                if (instance != null)
                    instance.Included = value;
                Children.ForEach(child => child.IsChecked = value);
                NotifyPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// Floors with their spaces; on import each space lists its products by user code.
        /// </summary>
        public static List<TreeViewModel> SetTree(List<Floor> floors, SpacesViewMode viewMode, SpaceProject project)
        {
            var tree = new List<TreeViewModel>();
            foreach (var floor in floors ?? new List<Floor>())
            {
                var floorNode = new TreeViewModel(floor.Name);
                foreach (var space in floor.SpaceList)
                {
                    var spaceNode = new TreeViewModel(space.Name);
                    if (viewMode == SpacesViewMode.SpacesViewModeImport)
                    {
                        foreach (var instance in space.ProductInstances)
                        {
                            var product = project?.AirDevices.Find(device => device.ID == instance.FamilyId);
                            spaceNode.Children.Add(new TreeViewModel($"{instance.UserCode} {product?.GetProductCodeAll()}".Trim(), instance) { isChecked = instance.Included });
                        }
                    }
                    floorNode.Children.Add(spaceNode);
                }
                tree.Add(floorNode);
            }
            return tree;
        }
    }
}

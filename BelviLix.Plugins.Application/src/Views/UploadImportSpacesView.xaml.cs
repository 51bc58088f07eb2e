/*
 * A dialog that shows the view model's floors and spaces as a tree and, depending on the mode,
 * either uploads them to the linked remote project or closes so the caller can insert products. In
 * upload mode the user must confirm an overwrite. A non-empty ProjectId is then required, and the
 * project, plugin version and stored credentials go to SpaceConnectionModule.UploadSpaces. In
 * import mode the button closes the dialog with DialogResult true.
 */
using System;
using System.Windows;
using BelviLix.Plugins.Application.Space;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Ventilation;
using static BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Interaction logic for UploadImportSpacesView.xaml
    /// </summary>
    public partial class UploadImportSpacesView : Window
    {
        private SpaceConnectionModule spaceConnectionModule;
        private UploadImportSpacesViewModel viewModel;
        private VentilationApplication ventilationApplication;
        private Version pluginVersion;
        private SpacesViewMode viewMode;
        /// <summary>
        /// Copied into viewModel.ProjectId only in the constructor. Setting it later changes what
        /// the upload sends, but not the view model's copy.
        /// </summary>
        public string ProjectId { get; set; }

        public UploadImportSpacesView(UploadImportSpacesViewModel vm, SpaceConnectionModule connModule, VentilationApplication va, SpacesViewMode mode, Version pluginVer, string projId)
        {
            InitializeComponent();
            DataContext = vm;
            spaceConnectionModule = connModule;
            viewModel = vm;
            ventilationApplication = va;
            pluginVersion = pluginVer;
            viewMode = mode;
            ProjectId = projId;
            viewModel.ProjectId = ProjectId;
            // Import mode relabels the action button; upload mode keeps the text from the markup.
            if(viewMode == SpacesViewMode.SpacesViewModeImport)
            {
                btnUploadImportSpaces.Content = "Insert Products";
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The tree is built on Loaded from the view model's floors, mode and project, so those
            // must be filled before the window is shown.
            treeView1.ItemsSource = TreeViewModel.SetTree(viewModel.Floors, viewModel.ViewMode, viewModel.Project);
        }

        private void BtnUploadSpacesClick(object sender, RoutedEventArgs e)
        {
            // Stays null in import mode and in any other mode, so the upload block below is
            // skipped.
            bool? upload = null;
            switch (viewMode)
            {
                case SpacesViewMode.SpacesViewModeUpload:
                    if (System.Windows.MessageBox.Show("Uploading spaces will overwrite the existing spaces in the ZalnoLix project. Proceed?",
                        "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    {
                        upload = false;
                    }
                    else
                    {
                        upload = true;
                    }
                    break;
                case SpacesViewMode.SpacesViewModeImport:
                    DialogResult = true;
                    Close();
                    break;
                default:
                    break;
            }

            if (upload == true)
            {
                if (ProjectId == string.Empty)
                {
                    // An empty ProjectId stops the upload with a warning and leaves the dialog
                    // open.
                    System.Windows.MessageBox.Show("Project not linked to any ZalnoLix project. Please create a link before uploading spaces.", CustomerSpecificData.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else { 
                    // The dialog stays open after an upload, so the user can close it with
                    // BtnCloseClick.
                    spaceConnectionModule.UploadSpaces("R", pluginVersion, CustomerSpecificData.ApplicationName, ProjectId, viewModel.Project, CustomerSpecificData.Username, CustomerSpecificData.Password, ventilationApplication);
                }
            }
        }

        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so ShowDialog returns false in upload mode.
            Close();
        }
    }
}

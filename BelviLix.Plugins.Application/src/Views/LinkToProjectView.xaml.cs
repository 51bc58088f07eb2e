/*
 * Links the CAD project to a selection tool project through CustomerSpecificData.ProjectLinkInfo.
 * Both the create and the select paths end in Link. Link stores the new link only after the
 * application accepts it, then refreshes the shown project name in the same way the constructor
 * first shows it.
 */
using System.Windows;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Models;
using static BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Links the CAD project to a selection tool project: a new one created with the given name,
    /// or one the user picks. Shows the project linked now.
    /// </summary>
    public partial class LinkToProjectView : Window
    {
        private readonly LinkToProjectViewModel viewModel;
        private readonly VentilationApplication application;
        private readonly VentilationConnectionModule connectionModule;

        public LinkToProjectView(LinkToProjectViewModel vm, VentilationApplication ventilationApplication, VentilationConnectionModule connModule)
        {
            InitializeComponent();
            DataContext = vm;
            viewModel = vm;
            application = ventilationApplication;
            connectionModule = connModule;
            Title = CustomerSpecificData.ApplicationName;
            ShowLinkedProject();
        }

        private void ShowLinkedProject()
        {
            var link = CustomerSpecificData.ProjectLinkInfo;
            // The name is fetched only when a link is stored and the application confirms it;
            // otherwise the field is cleared.
            viewModel.LinkedProjectName = link != null && application.GetSelectionToolCADProjectLink(link)
                ? connectionModule.GetSelectionToolProjectName(CustomerSpecificData.Username, CustomerSpecificData.Password, link.ProjectId)
                : string.Empty;
        }

        private void Link(CADSelToolProjectLink link)
        {
            // A null link, an empty project ID or a link the application refuses all give the same
            // message and leave the stored link as it was.
            if (link == null || string.IsNullOrEmpty(link.ProjectId) || !application.LinkSelectionToolProjectToCADProject(link))
            {
                MessageBox.Show("The project could not be linked.", CustomerSpecificData.ApplicationName);
                return;
            }
            CustomerSpecificData.ProjectLinkInfo = link;
            ShowLinkedProject();
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            // A blank name does nothing, without a message.
            if (string.IsNullOrWhiteSpace(viewModel.NewProjectName)) return;
            // Without a current link, a new empty one supplies the storage fields, and a null
            // external ID is passed as an empty string.
            var link = CustomerSpecificData.ProjectLinkInfo ?? new CADSelToolProjectLink();
            var projectId = connectionModule.CreateSelectionToolProject(viewModel.NewProjectName, CustomerSpecificData.Username,
                CustomerSpecificData.Password, link.ProjectExternalId ?? string.Empty);
            // A fresh object copies the storage fields instead of changing the stored link, so a
            // failed Link leaves that link untouched.
            Link(new CADSelToolProjectLink
            {
                StorageGuid = link.StorageGuid,
                StorageName = link.StorageName,
                FieldName = link.FieldName,
                FieldNameProjExtId = link.FieldNameProjExtId,
                ProjectExternalId = link.ProjectExternalId,
                ProjectId = projectId
            });
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            // Whatever the module returns, null included, goes to Link, which reports a null as a
            // failed link.
            Link(connectionModule.SelectActiveProject());
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// The selection tool project the CAD project is linked to, and the name of a new project to
    /// create and link.
    /// </summary>
    public class LinkToProjectViewModel : VMBase
    {
        private string linkedProjectName = string.Empty;

        public string LinkedProjectName
        {
            get => linkedProjectName;
            set
            {
                linkedProjectName = value;
                NotifyPropertyChanged(nameof(LinkedProjectName));
            }
        }

        public string NewProjectName { get; set; } = string.Empty;
    }
}

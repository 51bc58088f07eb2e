/*
 * Holds the values for an insert dialog: title, airflow, user code and installation offset. The
 * constructor uses the current platform settings to pick the prompt text and set one of
 * AutoCadPlatform or RevitPlatform, leaving the other false.
 */
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Ventilation;
using System.Windows;
using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.Application.ViewModels
{
    public class InsertViewModel
    {
        public InsertViewModel(string applicationName, double defaultAirFlow, 
            string userCode = "")
        {
            DialogTitle = applicationName;
            // Reads PlatformSettings.Get() to choose the prompt and the platform flag; AirFlow and
            // UserCode are assigned only after it.
            SetMainTextLabel();
            AirFlow = defaultAirFlow;
            UserCode = userCode;
        }
        public string DialogTitle { get; set; }
        public bool AutoCadPlatform { get; set; }
        public bool RevitPlatform { get; set; }
        public string MainTextLabel { get; set; }
        public double AirFlow { get; set; }
        public double Offset { get; set; } = 0.0;
        public string UserCode { get; set; } = string.Empty;

        private void SetMainTextLabel()
        {
            PlatformSettings settings = PlatformSettings.Get();
            if (settings.IsAutoCad)
            {
                MainTextLabel = "Set the device airflow and the user code.";
                AutoCadPlatform = true;
            }
            else
            {
                // Any platform whose settings do not report AutoCad is treated as Revit.
                MainTextLabel = "Set the device airflow and the installation level.";
                RevitPlatform = true;
            }
        }
    }
}

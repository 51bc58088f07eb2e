/*
 * Holds the data for an insert-hood dialog; the constructor fills the title, airflow and user
 * code, and reads the platform settings to choose the prompt text and the platform flag.
 */
namespace BelviLix.Plugins.Application.ViewModels
{
    public class InsertHoodModel
    {
        public double Offset { get; set; } = 0.0;

        public string UserCode { get; set; } = string.Empty;
        public InsertHoodModel(string applicationName, double defaultAirFlow, string userCode = "")
        {
            this.DialogTitle = applicationName;
            this.SetMainTextLabel();
            this.AirFlow = defaultAirFlow;
            this.UserCode = userCode;
        }

        public string DialogTitle { get; set; }
        public bool AutoCadPlatform { get; set; } = false;
        public bool RevitPlatform { get; set; } = false;
        public string MainTextLabel { get; set; }
        public double AirFlow { get; set; }
        private void SetMainTextLabel()
        {
            var settings = BelviLix.Plugins.Common.PlatformSettings.Get();
            // Any platform other than AutoCAD takes the else branch, so exactly one of the two
            // platform flags becomes true and the other keeps its false default.
            if (settings.IsAutoCad)
            {
                MainTextLabel = "Set the device airflow and the user code.";
                AutoCadPlatform = true;
            }
            else
            {
                MainTextLabel = "Set the device airflow and the installation level.";
                RevitPlatform = true;
            }
        }
    }
}

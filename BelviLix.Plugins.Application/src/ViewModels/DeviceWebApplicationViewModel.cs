using System;
using System.Net;
using System.Text;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// Opening data of the device selection web application: the duct size, airflow and sound of
    /// the device to select; the session, addresses, title, help and Continue command are the web
    /// application's.
    /// </summary>
    public class DeviceWebApplicationViewModel : WebApplicationViewModel
    {
        private readonly bool revit;
        private string downloadingResults;

        public DeviceWebApplicationViewModel(string applicationName, bool callerIsRevitPlugin)
            : base(applicationName, callerIsRevitPlugin)
        {
            revit = callerIsRevitPlugin;
        }

        public string ShapeID { get; set; }
        public string Diameter_mm { get; set; }
        public string Width_mm { get; set; }
        public string Height_mm { get; set; }
        public string AirFlow_ls { get; set; }
        public string Sound_dB { get; set; }
        public string UserCode { get; set; }

        /// <summary>
        /// The device project the web application left at DownloadUri; read once, empty when it
        /// can't be read.
        /// </summary>
        public new string DownloadingResults
        {
            get
            {
                if (downloadingResults == null && !string.IsNullOrEmpty(DownloadUri))
                {
                    try
                    {
                        using (var client = new WebClient { Encoding = Encoding.UTF8 })
                            downloadingResults = client.DownloadString(new Uri(DownloadUri));
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }
                return downloadingResults ?? string.Empty;
            }
        }

        /// <summary>
        /// Continue waits for the device project; the units' "SFP" check does not apply to it.
        /// </summary>
        protected override bool CanDownload() => !string.IsNullOrEmpty(DownloadingResults);

        /// <summary>
        /// key=value pairs joined by '&amp;' (UTF-8); empty values are left out.
        /// </summary>
        public override byte[] GetPostData(bool separatePlatformFromId = false)
        {
            var content = new StringBuilder();
            void Add(string key, string value)
            {
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value)) return;
                if (content.Length > 0) content.Append('&');
                content.Append(key).Append('=').Append(value);
            }

            Add("SID", SessionID);
            Add("Shape_ID", ShapeID);
            Add("Diameter_mm", Diameter_mm);
            Add("Width_mm", Width_mm);
            Add("Height_mm", Height_mm);
            Add("AirFlow_ls", AirFlow_ls);
            Add("Sounds_dB", Sound_dB);
            Add("CID", (revit ? "Revit" : "MP") + InstallationInfo.GetInstance().GetApplicationVersion());
            Add(SpecialName, SpecialValue);
            return Encoding.UTF8.GetBytes(content.ToString());
        }
    }
}

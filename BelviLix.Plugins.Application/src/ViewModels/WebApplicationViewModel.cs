/*
 * Holds the fields exchanged with a web application that calculates air handling units, and a
 * command that fetches the calculation results as text. GetPostData joins the non-empty fields
 * into key=value pairs separated by "&" and returns them as UTF-8 bytes. The caller is identified
 * either by separate PLA and VER pairs or by a single CID value. The Download command runs
 * DownloadFile, which stores the response body in downloadingResults. RunDownload throws when that
 * text is empty, and CanDownload turns this into false, otherwise answering whether the results
 * contain "SFP".
 */
using BrivoLin.ViewModels;
using BrivoLin.Utils;
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Application.ViewModels
{
    public class WebApplicationViewModel : VMBase
    {
        private bool revit;
        private string downloadingResults = string.Empty;
        private string applicationName = string.Empty;

        public WebApplicationViewModel(string applicationName, bool callerIsRevitPlugin)
        {
            this.applicationName = applicationName;
            revit = callerIsRevitPlugin;
            // The second lambda is the can-execute check. CanDownload performs a download of its
            // own, so both running and checking the command fetch DownloadUri.
            Download = new RelayCommand(p => RunDownload(), p => CanDownload());
        }

        public string Address { get; set; }
        public string LogOutAddress { get; set; }
        public string PostAction { get; set; }
        public string DownloadUri { get; set; }
        public RelayCommand Download { get; set; }
        public string SessionID { get; set; }
        public string UserID { get; set; }
        public string ProjectID { get; set; }
        public string AhuID { get; set; }
        public string SpecialName { get; set; }
        public string SpecialValue { get; set; }
        public string AirFlowSupply_ls { get; set; }
        public string AirFlowExtract_ls { get; set; }
        public string PressureDropSupply_Pa { get; set; }
        public string PressureDropExtract_Pa { get; set; }
        public string PressureDropOutdoor_Pa { get; set; }
        public string PressureDropExhaust_Pa { get; set; }

        public string DownloadingResults
        {
            get
            {
                return this.downloadingResults;
            }
            set
            {
                this.downloadingResults = value;
            }
        }

        /// <summary>
        /// Combines the application name, or the default product name, with the installed version.
        /// With no name and no installation info it yields "BelviLix plugin - ".
        /// </summary>
        public string DialogsTitle
        {
            get
            {
                string productName = "BelviLix plugin";
                if (!string.IsNullOrEmpty(this.applicationName))
                {
                    productName = this.applicationName;
                }

                string productVersion = string.Empty;
                if (InstallationInfo.GetInstance() != null)
                {
                    productVersion = InstallationInfo.GetInstance().GetApplicationVersion().ToString();
                }

                return productName + " - " + productVersion;
            }
        }

        public string HelpText
        {
            get
            {
                return "Calculate air handling unit(s) and go to the last tab. Then press Continue button.";
            }
        }

        public Visibility UserCodeVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        public string UserCodeText
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The pairs are written in a fixed order. Fields that are null or empty are left out, so
        /// only PostAction and SessionID might appear if nothing else is set.
        /// </summary>
        public virtual byte[] GetPostData(bool separatePlatformFromId = false)
        {
            byte[] data = null;
            string content = string.Empty;
            content = AddPostDataItem(content, "M", this.PostAction);
            content = AddPostDataItem(content, "AFS", this.AirFlowSupply_ls);
            content = AddPostDataItem(content, "AFE", this.AirFlowExtract_ls);
            content = AddPostDataItem(content, "PDS", this.PressureDropSupply_Pa);
            content = AddPostDataItem(content, "PDE", this.PressureDropExtract_Pa);
            content = AddPostDataItem(content, "PDO", this.PressureDropOutdoor_Pa);
            content = AddPostDataItem(content, "PDH", this.PressureDropExhaust_Pa);
            content = AddPostDataItem(content, "SID", this.SessionID);
            if (!string.IsNullOrEmpty(this.UserID))
            {
                content = AddPostDataItem(content, "UID", this.UserID);
            }

            content = AddPostDataItem(content, "PID", this.ProjectID);
            content = AddPostDataItem(content, "AID", this.AhuID);
            if (separatePlatformFromId)
            {
                content = AddPostDataItem(content, "PLA", BelviLix.Plugins.Common.PlatformSettings.Get().Platform);
                System.Version appVersion = BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.PluginAppVersion;
                // Each part is padded to two digits and the digits are read as one number. For
                // example, version 3.12.5 gives "031205", which becomes 31205.
                long encodedVersion = long.Parse(appVersion.Major.ToString("00") +
                                                 appVersion.Minor.ToString("00") +
                                                 appVersion.Build.ToString("00"));
                content = AddPostDataItem(content, "VER", encodedVersion.ToString());
            }
            else
            {
                // The platform name is followed directly by the version text with no separator, so
                // the text is "Revit" or "MP" plus the version.
                string platform = revit ? "Revit" : "MP";
                content = AddPostDataItem(content, "CID", platform + InstallationInfo.GetInstance().GetApplicationVersion()?.ToString());
            }

            // Adds one caller-chosen pair. It is skipped when the name is empty, and also when the
            // value is empty, because AddPostDataItem drops empty values.
            if (!string.IsNullOrEmpty(this.SpecialName))
            {
                content = AddPostDataItem(content, this.SpecialName, this.SpecialValue);
            }

            data = Encoding.UTF8.GetBytes(content);
            return data;
        }

        /// <summary>
        /// Appends "command=item", with "&amp;" before it unless result is still empty. For
        /// example, "" with M=x gives "M=x"; AFS with an empty value leaves it unchanged; and SID=5
        /// then gives "M=x&amp;SID=5".
        /// </summary>
        private string AddPostDataItem(string result, string command, string item)
        {
            if (!string.IsNullOrEmpty(item))
            {
                if (result.Length > 0)
                {
                    result += "&";
                }

                result = result + command + "=" + item;
            }

            return result;
        }

        private bool RunDownload()
        {
            // RunDownloadWithTimeout always reports success, so this throws only when
            // downloadingResults is still empty after the download.
            if (!RunDownloadWithTimeout(DownloadFile, TimeSpan.FromMilliseconds(20000)) || string.IsNullOrEmpty(this.downloadingResults))
            {
                throw new Exception("Failed to start the data transmission from web application. Operation can’t be started before last step of rallalorning is finished.");
            }

            return true;
        }

        protected virtual bool CanDownload()
        {
            try
            {
                RunDownload();
                if (!string.IsNullOrEmpty(this.DownloadingResults))
                {
                    // The result depends only on whether the downloaded text contains "SFP". A
                    // failed download leaves the text empty, RunDownload throws, and the method
                    // returns false.
                    return this.DownloadingResults.Contains("SFP");
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private void DownloadFile()
        {
            // With no DownloadUri nothing is fetched. A failed request is swallowed, and
            // downloadingResults is not reset first, so any earlier result remains.
            if (!string.IsNullOrEmpty(this.DownloadUri))
            {
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        client.Encoding = System.Text.Encoding.UTF8;
                        this.downloadingResults = client.DownloadString(new Uri(this.DownloadUri));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs DownloadFile on the calling thread and returns true once it finishes.
        /// </summary>
        private bool RunDownloadWithTimeout(ThreadStart threadStart, TimeSpan timeout)
        {
            DownloadFile();
            return true;
        }
    }
}

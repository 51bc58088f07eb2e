/*
 * Opens a user guide with the shell's default viewer. The guide is either a local file under
 * CommonApplicationData\ManufacturerName\ApplicationName or a file first downloaded from a URL
 * into a temp folder. Both routes read CustomerData.CustomerSpecificData, so CreateCustomerData
 * must have run first. OpenHelp throws FileNotFoundException when the resolved path does not
 * exist.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;

namespace BelviLix.Plugins.Models
{
    public static class HelpManager
    {
        /// <summary>
        /// Open application user guide on local client.
        /// </summary>
        [Obsolete("Use and open online help files rather than local files in setup.")]
        public static void Open(string fileName)
        {
            try
            {
                //App User guide
                OpenHelp(GetHelpFile(fileName));
            }
            catch (FileNotFoundException ex)
            {
                throw new Exception("User guide could not be located.", ex);
            }
            catch (Exception ex)
            {
                // Any failure other than a missing file is wrapped, with the application name
                // added to the message.
                throw new Exception("Could not open the " + CustomerData.CustomerSpecificData.ApplicationName + " " +
                                    "user guide.", ex);
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Download and open application user guide from url.
        /// </summary>
        public static void OpenFromUrl(string url, string localFileName = "UserGuide.pdf")
        {
            OpenHelp(DownloadHelpFile(url, localFileName));
        }

        //---------------------------------------------------------------------
        private static void OpenHelp(string filePath)
        {
            if (File.Exists(filePath))
                Process.Start(new ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            else
                throw new FileNotFoundException("The file " + filePath + " doesn't exist.");
        }

        //---------------------------------------------------------------------
        private static string GetHelpFile(string helpFileName, bool allowCloseMatches = false)
        {
            var helpFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                CustomerData.CustomerSpecificData.ManufacturerName,
                CustomerData.CustomerSpecificData.ApplicationName);

            // helpFilePath has no trailing separator, so the name is appended directly and must
            // start with a backslash. "\Guide.pdf" gives ...\App\Guide.pdf, while "Guide.pdf"
            // gives ...\AppGuide.pdf.
            var userGuidePath = helpFilePath + helpFileName;
            // Open passes no second argument, so only this exact path is used there.
            if (!allowCloseMatches)
                return userGuidePath;

            if (File.Exists(userGuidePath))
                return userGuidePath;

            var helpFiles = Directory.GetFiles(helpFilePath).ToList();
            // Takes the first .pdf whose full path contains "guide" or "help", ignoring case. If
            // none is found, the exact path is kept.
            var alternateGuideFile = helpFiles.FirstOrDefault(item => item.ToLower().EndsWith(".pdf") && (item.ToLower().Contains("guide") || item.ToLower().Contains("help")));
            if (!string.IsNullOrEmpty(alternateGuideFile))
                userGuidePath = alternateGuideFile;

            return userGuidePath;
        }

        //---------------------------------------------------------------------
        private static string DownloadHelpFile(string url, string helpFileName)
        {
            var localFilePath = Path.Combine(Path.GetTempPath(), CustomerData.CustomerSpecificData.ManufacturerName,
                CustomerData.CustomerSpecificData.ApplicationName);

            if (!Directory.Exists(localFilePath))
                Directory.CreateDirectory(localFilePath);

            var localFile = Path.Combine(localFilePath, helpFileName);

            // DownloadFile overwrites an existing file of the same name. Download errors propagate
            // to the caller of OpenFromUrl.
            using (WebClient wc = new WebClient())
            {
                wc.DownloadFile(url, localFile);
                return localFile;
            }
        }
    }
}

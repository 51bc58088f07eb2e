/*
 * Backs the WPF screen that imports a Brarania hood package into BelviLix. The constructor checks
 * that BelviLix is loaded, fetches its DuctWork supply and extract systems, loads import defaults
 * from the registry, and opens a package given on the command line. A package opened from the
 * command line or the file dialog is kept in m_Package, and its product code is copied into
 * ImportInfo. The installation height is then derived from the hood's parameters plus the lowest
 * edge. Setters raise EnableAddHoodButton so the import button rechecks its rules, and
 * ImportPackage saves the settings before handing ImportInfo and the package to the importer.
 */
using System;
using System.Reflection;
using System.Windows;
using System.IO;
using System.Text;
using System.Windows.Input;
using System.Collections.Generic;

using Brarania.BusinessLayerEntities;
using Brarania.BusinessLayerLogic;
using Welvidor.GlobalEntities;
using Welvidor.PluginService;
using Microsoft.Win32;
using Brarania.Application.Model;
using Brarania.BelviLix.Importer;

namespace Brarania.Application.ViewModels
{
    // ReSharper disable once InconsistentNaming
    public class ImportViewModel : ViewmodelBase
    {

        /// <summary>
        /// Package read from the chosen file; stays null until a file is opened, and import is not
        /// enabled while it is null.
        /// </summary>
        private ProductPackage m_Package;
        private ImportInfo m_ImportInfo;

        /// <summary>
        /// Both system lists come from BelviLix at construction and are passed to ImportInfo so it
        /// can pick its defaults from them.
        /// </summary>
        private List<BelviLixSystem> m_SupplySystems;
        private List<BelviLixSystem> m_ExtractSystems;

        /// <summary>
        /// True only between the start of ImportPackage and PacketImportFinished; drives BusyIndVis
        /// and disables the import button.
        /// </summary>
        private bool IsImporting { get; set; }

        private string m_FilenamePath = string.Empty;
        private string m_ProductCode = string.Empty;
        private string m_UserCode = string.Empty;

        /// <summary>
        /// Everything below runs only when BelviLix is loaded. Otherwise ImportInfo, both system
        /// lists and both commands stay null, and the property setters that write into ImportInfo
        /// would throw.
        /// </summary>
        public ImportViewModel()
        {
            IsImporting = false;
            var magiLoaded = false;
            try
            {
                magiLoaded = MagiComCommonUtils.IsBelviLixLoaded();
                if (magiLoaded)
                {
                    //Get MagiSystems early, if fails cannot do anything
                    ExtractSystems = MagiComCommonUtils.GetBelviLixSystems("DuctWork", system => system.SystemTypeID == MagiDefines.EWA_SystemType.MAGI_ST_EXT);
                    SupplySystems = MagiComCommonUtils.GetBelviLixSystems("DuctWork", system => system.SystemTypeID == MagiDefines.EWA_SystemType.MAGI_ST_SUPP);

                    // ReSharper disable once VirtualMemberCallInContructor
                    ImportInfo = new ImportInfo();
                    // Needs both system lists already set, which is why the two GetBelviLixSystems
                    // calls run before it.
                    ImportInfo.GetDefaultsFromRegistry(m_SupplySystems, m_ExtractSystems);
                    // Copies the registry user code into the view property; the setter also writes
                    // it back to ImportInfo, so the two stay equal.
                    UserCode = ImportInfo.UserCode;
                    ImportPackageCommand = new RelayCommand(ImportPackage);
                    OpenFileCommand = new RelayCommand(OpenfileDialog, CanOpenFile);

                    //If the brarania filename is given as a parameter
                    var args = Environment.GetCommandLineArgs();
                    // args[0] is the executable path, so a package path is accepted only as the
                    // single extra argument containing "brarania".
                    if (args.Length == 2 && args[1].Contains("brarania"))
                    {
                        // The height calculation follows the load because it reads the hood from
                        // m_Package.
                        GetPackageFromFile(args[1]);
                        CalculateInstallationHeight();
                    }
                }
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Collects one block per loader exception: its message, the fusion log when the
                // failure is a FileNotFoundException that has one, then a blank line.
                var sb = new StringBuilder();
                foreach (var exSub in ex.LoaderExceptions)
                {
                    sb.AppendLine(exSub.Message);
                    if (exSub is FileNotFoundException exFileNotFound)
                    {
                        if (!string.IsNullOrEmpty(exFileNotFound.FusionLog))
                        {
                            sb.AppendLine("Fusion Log:");
                            sb.AppendLine(exFileNotFound.FusionLog);
                        }
                    }
                    sb.AppendLine();
                }
                string errorMessage = sb.ToString();
                // Loader failures are only recorded through m_ErrorHandler; unlike the general
                // catch below, the application is not shut down.
                m_ErrorHandler.AddError(new Exception(errorMessage));
            }
            catch (Exception e)
            {
                // Any other failure here is treated as BelviLix being unavailable, and the
                // application is closed.
                HandleErrors(e);
                //BelviLix not running so close the app
                System.Windows.Application.Current.Shutdown();
            }
        }

        public string Logo
        {
            get
            {
                // The path is built relative to the installation directory; WaitImage and the base
                // class's HoodImage use the same pattern.
                var imagesPath = InstallationInfo.GetInstance().GetInstallationDirectory();
                var file = imagesPath + @"\Resources\brarania_logo.png";
                return file;
            }
        }

        public string WaitImage
        {
            get
            {
                var imagesPath = InstallationInfo.GetInstance().GetInstallationDirectory();
                var file = imagesPath + @"\Resources\busynotTrans.gif";
                return file;
            }
        }

        public ImportInfo ImportInfo
        {
            get
            {
                OnPropertyChanged(nameof(EnableAddHoodButton));
                return m_ImportInfo;
            }
            set
            {
                if (value != m_ImportInfo)
                {
                    m_ImportInfo = value;
                    OnPropertyChanged(nameof(ImportInfo));
                }
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the busy image keeps its layout space while not shown.
        /// </summary>
        public Visibility BusyIndVis => IsImporting ? Visibility.Visible : Visibility.Hidden;

        public double InstallationHeight
        {
            // Falls back to 0 when BelviLix was not loaded and ImportInfo is null.
            get => m_ImportInfo?.InstallationHeight_mm ?? 0;
            set
            {
                m_ImportInfo.InstallationHeight_mm = value;
                OnPropertyChanged(nameof(InstallationHeight));
            }
        }

        public double LowestEdgeOfTheHood
        {
            get => m_ImportInfo?.LowestEdge_mm ?? 0;
            set
            {
                m_ImportInfo.LowestEdge_mm = value;
                // Recomputes the installation height from the new edge, which sets
                // InstallationHeight and raises its change notification.
                CalculateInstallationHeight();
            }
        }

        public string FileNamePath
        {
            get => m_FilenamePath;
            set
            {
                if (value != m_FilenamePath)
                {
                    m_FilenamePath = value;
                    OnPropertyChanged(nameof(FileNamePath));
                    OnPropertyChanged(nameof(FileName));
                    OnPropertyChanged(nameof(EnableAddHoodButton));
                }
            }
        }

        /// <summary>
        /// Strips folder and extension, so a path ending in hood.brarania shows as hood; an empty
        /// path gives an empty name.
        /// </summary>
        public string FileName => Path.GetFileNameWithoutExtension(m_FilenamePath);

        public string ProductCode 
        {
            get => m_ProductCode;
            set
            {
                if (value != m_ProductCode)
                {
                    m_ProductCode = value;
                    OnPropertyChanged(nameof(ProductCode));
                    OnPropertyChanged(nameof(EnableAddHoodButton));
                }
            }
        }

        public string UserCode
        {
            get => m_UserCode;
            set
            {
                if (value != m_UserCode)
                {
                    m_UserCode = value;
                    // Mirrored into ImportInfo because the import rules and the importer read the
                    // user code from there.
                    m_ImportInfo.UserCode = value;
                    OnPropertyChanged(nameof(UserCode));
                    OnPropertyChanged(nameof(EnableAddHoodButton));
                }
            }
        }

        public List<BelviLixSystem> SupplySystems
        {

            get => m_SupplySystems;
            set
            {
                if (value != m_SupplySystems)
                {
                    m_SupplySystems = value;
                    OnPropertyChanged(nameof(SupplySystems));
                    OnPropertyChanged(nameof(EnableAddHoodButton));
                }
            }
        }


        public List<BelviLixSystem> ExtractSystems
        {

            get => m_ExtractSystems;
            set
            {
                if (value != m_ExtractSystems)
                {
                    m_ExtractSystems = value;
                    OnPropertyChanged(nameof(SupplySystems));
                    OnPropertyChanged(nameof(EnableAddHoodButton));
                }
            }
        }

        private void GetPackageFromFile(string filename)
        {
            var productPackageService = new ProductPackageService(new ErrorHandler());
            // An empty name or one without "brarania" is ignored, and the current package is left
            // unchanged.
            if (filename != string.Empty && filename.Contains("brarania"))
            {
                // Replaces any previously opened package; its product code is then copied into
                // ImportInfo and the view property.
                m_Package = productPackageService.GetPackageFromFile(filename);
                if (ImportInfo != null)
                {
                    ImportInfo.ProductCode = m_Package.ProductCode;
                    ProductCode = ImportInfo.ProductCode;
                }
                // Set last; its setter also refreshes FileName and EnableAddHoodButton.
                FileNamePath = filename;
            }
        }
        #region Commands

        public void ImportPackage(object parameter)
        {
            try
            {
                // Settings are saved before the import runs, so they are stored even if the import
                // fails.
                ImportInfo.SaveToRegistry();
                var magiLoader = new BelviLixImporter();
                // Set and announced before the importer call so the busy indicator shows and the
                // button is disabled during it.
                IsImporting = true;
                OnPropertyChanged(nameof(BusyIndVis));
                OnPropertyChanged(nameof(EnableAddHoodButton));
                magiLoader.ImportPackageToBelviLix(ImportInfo, m_Package);
                // Called on both the success and the error path so the busy state is cleared
                // either way.
                PacketImportFinished();
            }
            catch (Exception e)
            {
                HandleErrors(e);
                PacketImportFinished();
            }

        }

        public ICommand ImportPackageCommand { get; internal set; }

        /// <summary>
        /// Import is allowed only with a package, both systems chosen and a user code of 1 to 10
        /// characters that does not parse as a number: 1234 and 12.5 are rejected, AB12 is
        /// accepted, and the 11-character ABCDEFGHIJK is rejected.
        /// </summary>
        private bool CanExecuteImportPackageCommand(object parameter)
        {
            if (IsImporting || m_Package == null || m_ImportInfo.supplySystem == null || m_ImportInfo.extractSystem == null ||
                string.IsNullOrEmpty(m_ImportInfo.UserCode) || Isnumeric(m_ImportInfo.UserCode) || m_ImportInfo.UserCode.Length > 10)
                return false;
            return true;
        }

        private void PacketImportFinished()
        {
            IsImporting = false;
            OnPropertyChanged(nameof(BusyIndVis));
            OnPropertyChanged(nameof(EnableAddHoodButton));
        }

        private bool Isnumeric(string str)
        {
            double retNum;
            return double.TryParse(m_ImportInfo.UserCode, out retNum);
        }

        /// <summary>
        /// Evaluates the import rules on every read; the setters raise this property so the bound
        /// button rechecks them.
        /// </summary>
        public bool EnableAddHoodButton => CanExecuteImportPackageCommand("");

        public ICommand OpenFileCommand { get; internal set; }

        private bool CanOpenFile(object param)
        {
            return true;
        }
        public void OpenfileDialog(object param)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Brarania Hoods (.brarania)|*.brarania",
                Multiselect = false
            };
            // ShowDialog returns a nullable bool, so only an explicit OK counts; cancelling leaves
            // the current package as it is.
            if (openFileDialog.ShowDialog() == true)
            {
                if (openFileDialog.FileName.Contains("brarania"))
                {
                    GetPackageFromFile(openFileDialog.FileName);
                    CalculateInstallationHeight();
                }
            }
        }

        /// <summary>
        /// Derives the installation height as the lowest edge plus the hood height stored in the
        /// first Hood product's QpdParams.
        /// </summary>
        private void CalculateInstallationHeight()
        {
            Hood hood = null;
            try
            {
                //the hood inside the package
                foreach (var product in m_Package.products)
                {
                    // Exact type match, so subclasses of Hood are not picked.
                    if (product.GetType() == typeof(Hood))
                    {
                        hood = (Hood)product;
                        break;
                    }
                }
                //Has the hood object
                var qpd = hood.QpdParams;
                //H=700;
                var rep = qpd.IndexOf("H=", StringComparison.Ordinal);
                // Skips the two characters of "H=" so the value starts right after them. For
                // QpdParams containing H=700; the substring is 700, and with a lowest edge of 1200
                // mm the installation height becomes 1900.
                rep += 2;
                var end = qpd.IndexOf(';', rep);
                var substr = qpd.Substring(rep, end - rep);
                var height = Convert.ToDouble(substr);
                InstallationHeight = m_ImportInfo.LowestEdge_mm + height;
            }
            catch (Exception)
            {
                //Never mind failure
                var err = new ErrorHandler();
                // Any failure here, such as a package with no Hood or a value that does not
                // convert to a number, is logged and the height keeps its previous value.
                err.AddError(new CustomException("Failed to read lowest edge of the hood information."));
            }
        }

        #endregion

        #region Errorhandling

        /// <summary>
        /// Logs or shows errors through a new ErrorHandler rather than the inherited
        /// m_ErrorHandler.
        /// </summary>
        private void HandleErrors(Exception e)
        {
            var err = new ErrorHandler();
            // CustomException messages go to the user as they are. Other errors are logged
            // together with a generic BelviLix-availability message.
            if (e is CustomException)
                err.ShowErrorToUser(e);
            else
            {
                err.AddError(e);
                err.AddError(new CustomException("BelviLix is not running, BelviLix project not loaded\nor BelviLix drawing not active in AutoCAD."));
            }
        }
        #endregion


        /// <summary>
        /// Left empty: this screen draws no picture, so the inherited Image property stays null.
        /// </summary>
        public override void DrawPicture(){}
    }
}

/*
 * Backs the main tab. It imports CAD objects into a ProductPackage, shows an error indicator when
 * the import holds no hoods, and saves the package to a .brarania file chosen in a save dialog.
 * IsSaveAsEnabled is computed from the package, so ImporObjectsFromCAD raises its change
 * notification by hand before and after the import.
 */
using Brarania.BusinessLayerEntities;
using Brarania.BusinessLayerLogic;
using Welvidor.GlobalEntities;
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;


namespace Brarania.Application.ViewModels
{
    /// <summary>
    /// To import objects from CAD.
    /// Main tab
    /// </summary>
    public class FileTabViewModel: ViewmodelBase
    {
        //Represent everything of an BraraNia file
        private ProductPackage m_ProductPackage;

        public FileTabViewModel()
        {
            // CanImport always returns true, so the import command is always enabled.
            GetObjectsFromCad = new RelayCommand(new Action<object>(ImporObjectsFromCAD), new Predicate<object>(CanImport));
            SaveAsCommand = new RelayCommand(new Action<object>(SaveAs));
            ErrorVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Get everything from an BraraNia file
        /// </summary>
        public ProductPackage ProductPackage
        {
            get
            { return m_ProductPackage; }
            set
            {
                // Raises no notification; ImporObjectsFromCAD raises "ProductPackage" itself after
                // changing the field.
                m_ProductPackage = value;
            }
        }
        public bool IsSaveAsEnabled
        {
            // True only when a package exists and contains at least one hood.
            get
            { return m_ProductPackage != null && m_ProductPackage.GetAllHoods().Count > 0; }
        }
        private Visibility mErrorVisibility;
        public Visibility ErrorVisibility
        {
            get
            {
                return mErrorVisibility;
            }
            set
            {
                if (value != mErrorVisibility)
                {
                    mErrorVisibility = value;
                    OnPropertyChanged("ErrorVisibility");
                }
            }
        }

        /// <summary>
        /// Get objects from CAD.
        /// Shows an error when no hood was found.
        /// </summary>
        public void ImporObjectsFromCAD(object parameter)
        {
            ProductPackageService ppServ = new ProductPackageService(new ErrorHandler());
            m_ProductPackage = null;           
            // Clearing the package and notifying first disables saving while the import runs.
            OnPropertyChanged("IsSaveAsEnabled");
            // Must run on the UI thread, because FromCurrentSynchronizationContext throws when no
            // synchronization context is current; the scheduler is handed to the service.
            TaskScheduler uiSyncContext = TaskScheduler.FromCurrentSynchronizationContext();
            m_ProductPackage = ppServ.ImportObjectsFromCAD(uiSyncContext);
            if (m_ProductPackage != null)
            {
                // A package without a product code gets a generated key.
                if (String.IsNullOrEmpty(m_ProductPackage.ProductCode))
                    m_ProductPackage.GenerateProductKey();

                // A package with zero hoods shows the error. If the import returned null,
                // ErrorVisibility keeps its previous value.
                if (m_ProductPackage.GetAllHoods().Count == 0)
                    ErrorVisibility = Visibility.Visible;
                else ErrorVisibility = Visibility.Hidden;
            }
            OnPropertyChanged("ProductPackage");
            OnPropertyChanged("IsSaveAsEnabled");
        }
        
        //Save product from CAD as brarania file
        public void SaveAs(object parameter)
        {
            ProductPackageService ppServ = new ProductPackageService(new ErrorHandler());
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.FileName = "BraraniaHood";
            dlg.DefaultExt = ".brarania";
            dlg.Filter = "Brarania Hoods (.brarania)|*.brarania";

            Nullable<bool> result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true, meaning the user
            // confirmed, triggers the save.
            if (result == true)
            {
                ppServ.SaveToFile(m_ProductPackage, dlg.FileName);
            }
        }

        public ICommand GetObjectsFromCad
        {
            get; internal set;
        }
        public ICommand SaveAsCommand
        {
            get; internal set;
        }

        private bool CanImport(object parameter)
        {
            return true;
        }
        public override void DrawPicture()
        {
            // This tab has no preview picture, so drawing does nothing.
            return;
        }
    }
}

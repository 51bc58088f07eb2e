/*
 * Lets the user choose a product type (light or distribution box), a mounting type, a product and,
 * for boxes, a sign letter and additional text. It shows a preview image of the selection and
 * exports the product into CAD through LightService or DistributionBoxService. When
 * OldDeviceHandle is set, the handle is passed to the export call and the UI switches to "Update"
 * mode. Selection setters feed each other: a type change picks the first product of that type, and
 * a mounting change pushes the mounting onto the current light. A mounting change also raises
 * "Lights", whose getter filters the list and may replace the current product. Both product lists
 * load lazily on first read, and every selection change ends in DrawPicture.
 */
using Brarania.BusinessLayerEntities;
using Brarania.BusinessLayerLogic;
using Welvidor.GlobalEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;

namespace Brarania.Application.ViewModels
{
    /// <summary>
    /// For selecting lights and place them into CAD.
    /// Tab View.
    /// </summary>
    public class ElectricProductViewModel : ViewmodelBase
    {
        /// <summary>
        /// Handle of an existing device; while it is non-empty, ButtonText reads "Update" and the
        /// cancel buttons are visible. Export and CancelUpdate both reset it to null.
        /// </summary>
        private string oldDeviceHandle = null;

        private LightService lightServ;
        private DistributionBoxService distributionBoxServ;

        //Selected light/DB type
        private eElectricProductType selectedProductType = eElectricProductType.NONE;

        //Selected light's mounting type
        private eMountType selectedMountingType = eMountType.NONE;

        public ElectricProductViewModel()
        {
            // One error handler instance is shared by both services.
            IErrorHandler handler = new ErrorHandler();
            lightServ = new LightService(handler);
            distributionBoxServ = new DistributionBoxService(handler);

            // The place command is enabled only while the current product has a QpdServerID; see
            // CanExecutePlaceElectricProductInCadCommand.
            PlaceElectricProductInCadCommand = new RelayCommand(new Action<object>(PlaceElectricProductInCad), new Predicate<object>(CanExecutePlaceElectricProductInCadCommand));
            CancelUpdateCommand = new RelayCommand(new Action<object>(CancelUpdate));

            SelectedSign = null;
        }
      
        //Selected product from combobox
        private ElectricProduct mCurrentElectricProduct;
        public ElectricProduct CurrentElectricProduct
        {
            get
            { return mCurrentElectricProduct; }
            set
            {
                if (mCurrentElectricProduct != value)
                {
                    mCurrentElectricProduct = value;
                    // A newly chosen light takes over the currently selected mounting type, so the
                    // mounting choice survives a change of product.
                    if (mCurrentElectricProduct != null) //update selected light's mounting type
                        if (mCurrentElectricProduct as Light != null)
                        {
                            (mCurrentElectricProduct as Light).MountingType = SelectedMountingType;
                            OnPropertyChanged("SelectedMountingType");
                        }

                    OnPropertyChanged("CurrentElectricProduct");
                    OnPropertyChanged("visibilityForLight");
                    OnPropertyChanged("visibilityForLightSourceSelection");

                    //for db only
                    OnPropertyChanged("SelectedSign");
                    OnPropertyChanged("visibilityForSign");

                    DrawPicture();
                }
            }
        }

        public System.Windows.Visibility CancelButtonsVisibility
        {
            get 
            {
                // Derived from OldDeviceHandle; the empty setter does nothing, and change
                // notification comes from the OldDeviceHandle setter.
                return string.IsNullOrEmpty(OldDeviceHandle) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible; 
            }
            private set
            {}
        }

        //Return the logo from a location, where it was installed
        public string Logo
        {
            // The path is built by plain string concatenation with a backslash separator onto the
            // installation directory.
            get { return InstallationInfo.GetInstance().GetInstallationDirectory() + "\\Resources\\brarania_logo.png"; }
        }

        public string StaticImage
        {
            get
            {
                return InstallationInfo.GetInstance().GetInstallationDirectory() + "\\Resources\\light.png";
            }
        }

        //Light/DB type
        public eElectricProductType SelectedProductType
        {
            get
            { return selectedProductType; }
            set
            {
                if (selectedProductType != value)
                {
                    selectedProductType = value;
                    // The product list follows the type, so it changes before a product of the type is chosen.
                    OnPropertyChanged("SelectedProductType");

                    //select automaticly the first DistributionBox from the list
                    if (selectedProductType == eElectricProductType.DISTRIBUTION_BOX && !(CurrentElectricProduct is DistributionBox))
                    {
                        // Reading DistributionBoxes loads the boxes on first use; FirstOrDefault
                        // yields null when there are none, which leaves no product selected.
                        CurrentElectricProduct = DistributionBoxes.FirstOrDefault();
                    }

                    //select automaticly the first Light from the list
                    if (selectedProductType == eElectricProductType.LIGHT && !(CurrentElectricProduct is Light))
                    {
                        // The Lights getter is already filtered by the selected mounting type, so
                        // the first light picked here matches that mounting, or is null if nothing
                        // matches.
                        CurrentElectricProduct = Lights.FirstOrDefault();
                    }
                    // Raised again after the product reassignment above, so bindings see the final
                    // state of type and product together.
                    OnPropertyChanged("SelectedProductType");
                    OnPropertyChanged("CurrentElectricProduct");
                    OnPropertyChanged("visibilityForLight");
                    OnPropertyChanged("visibilityForMounting");
                    OnPropertyChanged("visibilityForMountingTypeSelection");
                    OnPropertyChanged("visibilityForLightSourceSelection");

                    //for db only
                    OnPropertyChanged("SelectedSign");
                    OnPropertyChanged("visibilityForSign");

                    DrawPicture();
                }
            }
        }

        //Light's mounting type
        public eMountType SelectedMountingType
        {
            get
            { return selectedMountingType; }
            set
            {
                if (selectedMountingType != value)
                {
                    selectedMountingType = value;                   
                    if (mCurrentElectricProduct as Light != null)
                    {
                        Light lightProduct = mCurrentElectricProduct as Light;
                        lightProduct.MountingType = value;
                    }
                    // Raising "Lights" makes bound lists re-read the getter, which refilters by
                    // the new mounting and may switch CurrentElectricProduct to the first matching
                    // light.
                    OnPropertyChanged("Lights");
                    OnPropertyChanged("CurrentElectricProduct");
                    OnPropertyChanged("SelectedMountingType");
                    OnPropertyChanged("visibilityForMountingTypeSelection");
                    OnPropertyChanged("visibilityForLight");
                    OnPropertyChanged("visibilityForLightSourceSelection");
                    DrawPicture();
                }
            }
        }

        //For DB only - to identifie the group of specific 'CD'
        private string selectedSign;
        public string SelectedSign
        {
            get
            { return this.selectedSign; }
            set
            {
                // No equality check, so every assignment raises the change notification, even for
                // the same value.
                this.selectedSign = value;
                OnPropertyChanged("SelectedSign");
            }
        }

        //Mounting type - for Light only
        public System.Windows.Visibility visibilityForMounting
        {
            get
            {
                // Uses Hidden rather than Collapsed, so the control keeps its layout space while
                // invisible.
                return SelectedProductType == eElectricProductType.LIGHT ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
        }

        //Selected light - for Light only
        public System.Windows.Visibility visibilityForLight
        {
            get
            { return SelectedProductType == eElectricProductType.LIGHT && this.SelectedMountingType != eMountType.NONE ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden; }
        }

        //Mounting type selection - for Light only
        public System.Windows.Visibility visibilityForMountingTypeSelection
        {
            // The mounting selector shows only under LIGHT while no mounting is chosen. For
            // example, with LIGHT and NONE it is Visible; with LIGHT and C2 it is Hidden; with
            // DISTRIBUTION_BOX it is Hidden.
            get
            { return this.visibilityForMounting == System.Windows.Visibility.Hidden ? this.visibilityForMounting : this.SelectedMountingType == eMountType.NONE ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden; }
        }

        //Light's/DB's selection - for Light and DB
        public System.Windows.Visibility visibilityForLightSourceSelection
        {
            // Visible only when visibilityForLight is visible and the current product is not a
            // Light. For example, with LIGHT, C1 and no matching light (current product null), the
            // result is Visible.
            get
            { return this.visibilityForLight == System.Windows.Visibility.Hidden ? this.visibilityForLight : (CurrentElectricProduct is Light ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible); }
        }

        //additional text - for DB only
        public System.Windows.Visibility visibilityForSign
        {
            get
            { return this.SelectedProductType == eElectricProductType.DISTRIBUTION_BOX && this.IsAdditionalText ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden; }
        }

        //Lights from Database
        private List<Light> mLights;
        public List<Light> Lights
        {
            get
            {
                //Get allLights
                if(mLights == null)
                {
                    // GetAllLights assigns mLights through the Lights setter, so mLights is
                    // non-null below unless the service returned null.
                    GetAllLights();                  
                }              
                if (this.SelectedMountingType != eMountType.NONE)
                {
                    // The mounting is converted to its display string and split on spaces. A light
                    // matches only if its QpdServerID contains every resulting word. For example,
                    // a display string "X Y" keeps a light whose ID contains both "X" and "Y".
                    string convertedMounting = MountingConverter.ConvertMounting(SelectedMountingType.ToString(), false);
                    string[] splitted = convertedMounting.Split(' ');

                    //Filter lights by the selected mounting type
                    List<Light> LightsToAdd = mLights.Where(l => l.QpdServerID != null && splitted.All(l.QpdServerID.Contains)).ToList(); 
                    
                    // This getter has a side effect: if the current light is not among the
                    // matches, CurrentElectricProduct is switched to the first match (or null).
                    // That setter raises notifications and redraws the picture.
                    if(SelectedProductType == eElectricProductType.LIGHT && mCurrentElectricProduct as Light != null
                        && !LightsToAdd.Contains(CurrentElectricProduct))
                    {
                        CurrentElectricProduct = LightsToAdd.FirstOrDefault();
                    }
                    return LightsToAdd;
                }
                // With no mounting selected, the full unfiltered list is returned.
                return mLights;
            }
            set
            {               
                // Compares by reference, so assigning a new list with equal contents still
                // notifies.
                if (mLights != value)
                {
                    mLights = value;
                    OnPropertyChanged("Lights");
                }
            }
        }

        //DistributionBoxes from Database
        private List<DistributionBox> mDistributionBoxes;
        public List<DistributionBox> DistributionBoxes
        {
            get
            {
                //Get allDB
                if (mDistributionBoxes == null)
                {
                    GetAllDistributionBoxes();
                }
                return mDistributionBoxes;
            }
            set
            {
                if (mDistributionBoxes != value)
                {
                    mDistributionBoxes = value;
                    OnPropertyChanged("DistributionBoxes");

                }
            }
        }

        public string OldDeviceHandle
        {
            get
            {
                return oldDeviceHandle;
            }
            set
            {
                // No equality check; every assignment refreshes ButtonText and
                // CancelButtonsVisibility.
                oldDeviceHandle = value;
                OnPropertyChanged("ButtonText");
                OnPropertyChanged("CancelButtonsVisibility");
            }
        }

        private bool isAdditionalText;
        public bool IsAdditionalText
        {
            get
            {
                return isAdditionalText;
            }
            set
            {
                isAdditionalText = value;
                OnPropertyChanged("SelectedSign");
                OnPropertyChanged("visibilityForSign");
            }
        }

        public string ButtonText
        {
            get
            {
                if (string.IsNullOrEmpty(OldDeviceHandle))
                {
                    return "Export";
                }
                else
                {
                    return "Update";
                }
            }
            private set
            { }
        }

        /// <summary>
        /// Load all electric products from database
        /// </summary>
        public void GetAllLights()
        {
            Lights = lightServ.GetAllLights();

            // This reads back through the Lights getter. When a mounting type is already selected,
            // only the filtered lights go to GetQAttribute, and the getter's reselection of the
            // current light can run.
            Lights.ForEach((l) => lightServ.GetQAttribute(l));
        }

        /// <summary>
        /// Load all distribution boxes from database
        /// </summary>
        public void GetAllDistributionBoxes()
        {
            DistributionBoxes = distributionBoxServ.GetAllDistributionBoxes();
                        
        }

        //Types of electric products - Get all types
        public Array ProductTypes
        {
            get
            {
                // Returns the enum values themselves (boxed), excluding NONE.
                Array values = Enum.GetValues(typeof(eElectricProductType));
                List<object> objValues = new List<object>();
                foreach (object value in values)
                {
                    if ((int)value != (int)eElectricProductType.NONE)
                    {
                        objValues.Add(value);
                    }
                }

                return objValues.ToArray();
            }
        }

        //Types of mounting type - Get all types
        public Array MountingTypes
        {
            get
            {
                Array values = Enum.GetValues(typeof(eMountType));
                List<object> objValues = new List<object>();
                foreach (object value in values)
                {
                    if ((int)value != (int)eMountType.NONE)
                    {
                        // Unlike ProductTypes, this yields display strings produced by
                        // MountingConverter, not eMountType values.
                        string displayedValue = MountingConverter.ConvertMounting(value.ToString(), false);
                        objValues.Add(displayedValue);
                    }
                }
                return objValues.ToArray();
            }
        }

        //Types of signs - for DB only
        public Array Signs
        {
            get
            {
                // A fixed list of ten letters, rebuilt on every read.
                List<string> SignList = new List<string>();
                SignList.Add("A");
                SignList.Add("B");
                SignList.Add("C");
                SignList.Add("D");
                SignList.Add("E");
                SignList.Add("F");
                SignList.Add("G");
                SignList.Add("H");
                SignList.Add("I");
                SignList.Add("J");

                return SignList.ToArray();
            }
        }

        public override void DrawPicture()
        {
            if (CanDrawPicture())
            {

                BitmapImage bi = new BitmapImage();
                // The picture is requested on a deep clone rather than on CurrentElectricProduct
                // itself.
                ElectricProduct clonedElProduct = CurrentElectricProduct.DeepClone();

                if (clonedElProduct != null)
                {
                    ServiceUtils serv = new ServiceUtils();
                    // GetPicture is expected to fill the clone's Image, which is read right below.
                    serv.GetPicture(clonedElProduct, true, true);
                    bi.BeginInit();
                    // The image bytes are copied into a new MemoryStream before the clone's Image
                    // is closed, so the bitmap does not depend on the closed stream.
                    bi.StreamSource = new MemoryStream(clonedElProduct.Image.ToArray());
                    bi.EndInit();
                    clonedElProduct.Image.Close();
                    // Freezing makes the bitmap read-only, so WPF allows it to be used from
                    // threads other than the one that created it.
                    bi.Freeze();
                }
                // If the clone was null, Image receives a BitmapImage with no source set.
                Image = bi;
            }
            else
            {
                //Without image
                Image = new BitmapImage(new Uri(
                InstallationInfo.GetInstance().GetInstallationDirectory() + "\\Resources\\noImage.gif"));
            }
        }

        //For no picture
        private bool CanDrawPicture()
        {
            // Returns false when no product is selected or the mounting is NONE, and true for C1
            // to C4. Any other eMountType value throws, so a new mounting member needs a case
            // here.
            if (mCurrentElectricProduct != null)
            {
                switch (SelectedMountingType)
                {
                    case eMountType.NONE:
                        return false;
                    case eMountType.C1:
                    case eMountType.C2:
                    case eMountType.C3:
                    case eMountType.C4:
                        return true;
                    default:
                        throw new Exception("Mounting type not handled");
                }
            }
            else
            {
                return false;
            }
        }

        //handles command for placing CurrentElectricProduct in CAD
        public ICommand PlaceElectricProductInCadCommand
        {
            get; internal set;
        }

        public ICommand CancelUpdateCommand
        {
            get; internal set;
        }

        /// <summary>
        /// Place current product from BraraNia file into CAD.
        /// </summary>
        public void PlaceElectricProductInCad(object parameter)
        {
            // At most one of these casts is non-null; if neither is, nothing is exported, but the
            // handle is still cleared below.
            Light light = mCurrentElectricProduct as Light;
            DistributionBox db = mCurrentElectricProduct as DistributionBox;

            if (light != null)
            {
                light.IsAdditionalText = IsAdditionalText;
                lightServ.GetQAttribute(light);
                // OldDeviceHandle is passed to the export call, so the same call serves both the
                // Export and Update modes shown by ButtonText.
                lightServ.QpdServiceImpl.ExportQpdProductToAutocad(CurrentElectricProduct, new BraraniaSelializer<Light>(), OldDeviceHandle);
            }
            else if (db != null)
            {
                db.IsAdditionalText = IsAdditionalText;
                // SelectedSign may still be null if no sign was picked.
                db.Sign = SelectedSign;
                distributionBoxServ.GetQAttribute(db);
                distributionBoxServ.QpdServiceImpl.ExportQpdProductToAutocad(CurrentElectricProduct, new BraraniaSelializer<DistributionBox>(), OldDeviceHandle);
            }
            // Resets the view to Export mode after every placement attempt.
            OldDeviceHandle = null;
        }

        /// <summary>
        /// Cancel update.
        /// </summary>
        public void CancelUpdate(object parameter)
        {
            OldDeviceHandle = null;
        }

        //Check conditions for PlaceElectricProductInCad()
        private bool CanExecutePlaceElectricProductInCadCommand(object parameter)
        {
            if (mCurrentElectricProduct != null)
            {
                // A product without a QpdServerID cannot be placed.
                return mCurrentElectricProduct.QpdServerID !=null;
            }      
            return false;
        }
    }
}

using Brarania.BusinessLayerEntities;
using Brarania.BusinessLayerLogic;
using Welvidor.GlobalEntities;
using Welvidor.IRTParams;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Brarania.Application.ViewModels
{
    /// <summary>
    /// For designing a hood and placing it into CAD. Tab View.
    /// The sizes are in millimetres and are kept in hoodBuildInfo; the side and jacket check boxes
    /// bind straight to its covers, which is why the view asks for a new picture when one changes.
    /// When OldDeviceHandle is set, placing replaces that object in the drawing.
    /// </summary>
    public class HoodViewModel : ViewmodelBase
    {
        private readonly HoodService hoodServ;
        private List<Hood> mHoods;
        private Hood mCurrentHood;
        private HoodBuildInfo mHoodBuildInfo = new HoodBuildInfo();
        private string oldDeviceHandle = null;

        public HoodViewModel()
        {
            hoodServ = new HoodService(m_ErrorHandler);
            PlaceHoodInCadCommand = new RelayCommand(new Action<object>(PlaceHoodInCad), new Predicate<object>(CanExecutePlaceHoodInCadCommand));
            CancelUpdateCommand = new RelayCommand(new Action<object>(CancelUpdate));
        }

        //Hoods from Database, loaded on first read
        public List<Hood> Hoods
        {
            get
            {
                if (mHoods == null)
                    mHoods = hoodServ.GetAllHoods();
                return mHoods;
            }
        }

        public Hood CurrentHood
        {
            get { return mCurrentHood; }
            set
            {
                if (mCurrentHood != value)
                {
                    mCurrentHood = value;
                    OnPropertyChanged(nameof(CurrentHood));
                    OnPropertyChanged(nameof(HoodWidthExtra));
                    DrawPicture();
                }
            }
        }

        public HoodBuildInfo hoodBuildInfo
        {
            get { return mHoodBuildInfo; }
            set
            {
                mHoodBuildInfo = value;
                // Everything the view shows is read from the build info.
                OnPropertyChanged(null);
            }
        }

        public List<Material> Materials => hoodServ.GetlAllMaterials();
        public List<Material> MaterialsForSides => hoodServ.GetlAllMaterialsForSides();
        public List<Material> MaterialsForRoof => hoodServ.GetlAllMaterialsForRoof();

        public string MaterialID
        {
            get { return hoodBuildInfo.MaterialID; }
            set { hoodBuildInfo.MaterialID = value; OnPropertyChanged(nameof(MaterialID)); }
        }

        public string MaterialForSidesID
        {
            get { return hoodBuildInfo.MaterialForSidesID; }
            set { hoodBuildInfo.MaterialForSidesID = value; OnPropertyChanged(nameof(MaterialForSidesID)); }
        }

        public string MaterialForRoofID
        {
            get { return hoodBuildInfo.MaterialForRoofID; }
            set { hoodBuildInfo.MaterialForRoofID = value; OnPropertyChanged(nameof(MaterialForRoofID)); }
        }

        public decimal HoodLength
        {
            get { return hoodBuildInfo.Length.GetValue(LengthUnits.Millimeters); }
            set { SetSize(hoodBuildInfo.Length, value, nameof(HoodLength)); }
        }

        public decimal HoodWidth
        {
            get { return hoodBuildInfo.Width.GetValue(LengthUnits.Millimeters); }
            set { SetSize(hoodBuildInfo.Width, value, nameof(HoodWidth)); }
        }

        public decimal HoodHeight
        {
            get { return hoodBuildInfo.Height.GetValue(LengthUnits.Millimeters); }
            set { SetSize(hoodBuildInfo.Height, value, nameof(HoodHeight)); }
        }

        public decimal HoodLengthExtra
        {
            get { return hoodBuildInfo.LengthExtra.GetValue(LengthUnits.Millimeters); }
            set { SetSize(hoodBuildInfo.LengthExtra, value, nameof(HoodLengthExtra)); }
        }

        public decimal HoodWidthRight
        {
            get { return hoodBuildInfo.WidthRight.GetValue(LengthUnits.Millimeters); }
            set { SetSize(hoodBuildInfo.WidthRight, value, nameof(HoodWidthRight)); }
        }

        public decimal HoodWidthLeft
        {
            get { return hoodBuildInfo.WidthLeft.GetValue(LengthUnits.Millimeters); }
            set { SetSize(hoodBuildInfo.WidthLeft, value, nameof(HoodWidthLeft)); }
        }

        public decimal JacketHeight
        {
            get { return hoodBuildInfo.JacketHeight.GetValue(LengthUnits.Millimeters); }
            set { SetSize(hoodBuildInfo.JacketHeight, value, nameof(JacketHeight)); }
        }

        /// <summary>
        /// Width of the extra leg of an L or T hood, as the product key counts it: the length less
        /// the side widths of the shape (both for T, the right one for a right-handed hood, the
        /// left one for a left-handed hood).
        /// </summary>
        public decimal HoodWidthExtra
        {
            get
            {
                if (CurrentHood == null)
                    return 0;
                decimal width = HoodLength;
                if (CurrentHood.IsTShaped() || CurrentHood.IsRightHanded())
                    width -= HoodWidthRight;
                if (CurrentHood.IsTShaped() || CurrentHood.IsLeftHanded())
                    width -= HoodWidthLeft;
                return width;
            }
        }

        private void SetSize(Length size, decimal value_mm, string propertyName)
        {
            size.SetValue(value_mm, LengthUnits.Millimeters);
            OnPropertyChanged(propertyName);
            OnPropertyChanged(nameof(HoodWidthExtra));
            DrawPicture();
        }

        public string OldDeviceHandle
        {
            get { return oldDeviceHandle; }
            set
            {
                oldDeviceHandle = value;
                OnPropertyChanged(nameof(ButtonText));
                OnPropertyChanged(nameof(CancelButtonsVisibility));
            }
        }

        public string ButtonText => string.IsNullOrEmpty(OldDeviceHandle) ? "Export" : "Update";

        public Visibility CancelButtonsVisibility => string.IsNullOrEmpty(OldDeviceHandle) ? Visibility.Collapsed : Visibility.Visible;

        public string Logo
        {
            get { return InstallationInfo.GetInstance().GetInstallationDirectory() + "\\Resources\\brarania_logo.png"; }
        }

        public ICommand PlaceHoodInCadCommand { get; internal set; }

        public ICommand CancelUpdateCommand { get; internal set; }

        /// <summary>
        /// Draws the current hood with the sizes and covers of hoodBuildInfo; without a hood the
        /// no-image picture is shown.
        /// </summary>
        public override void DrawPicture()
        {
            if (CurrentHood == null)
            {
                Image = new BitmapImage(new Uri(InstallationInfo.GetInstance().GetInstallationDirectory() + "\\Resources\\noImage.gif"));
                return;
            }
            // The picture is drawn from a clone, so the hood in the list keeps its own build info.
            Hood clonedHood = Utils.DeepClone(CurrentHood);
            clonedHood.hoodBuildInfo = hoodBuildInfo;
            new ServiceUtils().GetPicture(clonedHood, true, true);
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.StreamSource = new MemoryStream(clonedHood.Image.ToArray());
            bi.EndInit();
            clonedHood.Image.Close();
            bi.Freeze();
            Image = bi;
        }

        /// <summary>
        /// Places the current hood, built as hoodBuildInfo says, into CAD, or replaces the object
        /// of OldDeviceHandle with it.
        /// </summary>
        public void PlaceHoodInCad(object parameter)
        {
            CurrentHood.hoodBuildInfo = hoodBuildInfo;
            hoodServ.QpdServiceImpl.ExportQpdProductToAutocad(CurrentHood, new BraraniaSelializer<Hood>(), OldDeviceHandle);
            OldDeviceHandle = null;
        }

        public void CancelUpdate(object parameter)
        {
            OldDeviceHandle = null;
        }

        private bool CanExecutePlaceHoodInCadCommand(object parameter)
        {
            return CurrentHood != null && CurrentHood.QpdServerID != null;
        }
    }
}

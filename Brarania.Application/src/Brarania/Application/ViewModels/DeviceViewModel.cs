using Brarania.BusinessLayerEntities;
using Brarania.BusinessLayerLogic;
using Welvidor.GlobalEntities;
using Welvidor.IRTParams;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Brarania.Application.ViewModels
{
    /// <summary>
    /// For choosing a supply or extract air device of one air side and placing it into CAD.
    /// Tab View. Airflows are in l/s. When OldDeviceHandle is set, placing replaces that object.
    /// </summary>
    public class DeviceViewModel : ViewmodelBase
    {
        private readonly eAirSide airside;
        private readonly DeviceService deviceServ;
        private List<DeviceInfo> mDeviceFamilies;
        private List<DeviceInfo> mDeviceSizes = new List<DeviceInfo>();
        private DeviceInfo mCurrentDeviceFamily;
        private DeviceInfo mCurrentDeviceSize;
        private decimal requiredAirflow;
        private decimal specificAirflow;
        private bool isLockedDp;
        private int numOfConnections = 1;
        private string oldDeviceHandle = null;

        public DeviceViewModel(eAirSide airside)
        {
            this.airside = airside;
            deviceServ = new DeviceService(m_ErrorHandler);
            PlaceDeviceInCadCommand = new RelayCommand(new Action<object>(PlaceDeviceInCad), new Predicate<object>(CanExecutePlaceDeviceInCadCommand));
            CancelUpdateCommand = new RelayCommand(new Action<object>(CancelUpdate));
        }

        //Device families of this air side from Database, loaded on first read
        public IEnumerable<DeviceInfo> DeviceFamilies
        {
            get
            {
                if (mDeviceFamilies == null)
                    mDeviceFamilies = deviceServ.GetAllDeviceFamilies(airside);
                return mDeviceFamilies;
            }
        }

        //Sizes of the current family
        public IEnumerable<DeviceInfo> DeviceSizes
        {
            get { return mDeviceSizes; }
        }

        public DeviceInfo CurrentDeviceFamily
        {
            get { return mCurrentDeviceFamily; }
            set
            {
                if (mCurrentDeviceFamily != value)
                {
                    mCurrentDeviceFamily = value;
                    // The sizes follow the family, and the first size is chosen.
                    mDeviceSizes = value == null ? new List<DeviceInfo>() : deviceServ.GetAllDeviceSizesForFamily(value);
                    OnPropertyChanged(nameof(CurrentDeviceFamily));
                    OnPropertyChanged(nameof(DeviceSizes));
                    CurrentDeviceSize = mDeviceSizes.FirstOrDefault();
                }
            }
        }

        public DeviceInfo CurrentDeviceSize
        {
            get { return mCurrentDeviceSize; }
            set
            {
                mCurrentDeviceSize = value;
                OnPropertyChanged(nameof(CurrentDeviceSize));
            }
        }

        /// <summary>
        /// The family that has a size whose product code ends the given code, as a placed device's
        /// code ends with its size's code; null when no family has one.
        /// </summary>
        public DeviceInfo FindDeviceFamily(string productCode)
        {
            return DeviceFamilies.FirstOrDefault(family => deviceServ.GetAllDeviceSizesForFamily(family).Any(size => productCode.EndsWith(size.ProductCode)));
        }

        public decimal RequiredAirflow
        {
            get { return requiredAirflow; }
            set { requiredAirflow = value; OnPropertyChanged(nameof(RequiredAirflow)); }
        }

        //Specific airflow of the hood, for extract devices; 0 leaves it unset
        public decimal SpecificAirflow
        {
            get { return specificAirflow; }
            set { specificAirflow = value; OnPropertyChanged(nameof(SpecificAirflow)); }
        }

        public bool IsLockedDp
        {
            get { return isLockedDp; }
            set { isLockedDp = value; OnPropertyChanged(nameof(IsLockedDp)); }
        }

        public int NumOfConnections
        {
            get { return numOfConnections; }
            set { numOfConnections = value; OnPropertyChanged(nameof(NumOfConnections)); }
        }

        //Numbers of connections to choose from
        public int[] Connections => new[] { 1, 2, 3, 4 };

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

        public ICommand PlaceDeviceInCadCommand { get; internal set; }

        public ICommand CancelUpdateCommand { get; internal set; }

        public override void DrawPicture()
        {
        }

        /// <summary>
        /// Places the current size with the given airflows and connections into CAD, or replaces
        /// the object of OldDeviceHandle with it. The connection size is the size's diameter D in mm.
        /// </summary>
        public void PlaceDeviceInCad(object parameter)
        {
            DeviceInfo device = CurrentDeviceSize;
            device.Airside = airside;
            device.IsLockedDp = IsLockedDp;
            device.NumberOfConnections = NumOfConnections;
            device.UserGivenReqAirFlow = new AirFlow();
            device.UserGivenReqAirFlow.SetValue(RequiredAirflow, AirFlowUnits.LitersPerSecond);
            device.SpecificAirFlow = null;
            if (SpecificAirflow > 0)
            {
                device.SpecificAirFlow = new AirFlow();
                device.SpecificAirFlow.SetValue(SpecificAirflow, AirFlowUnits.LitersPerSecond);
            }
            if (device.GenerateQpdParamsDic().TryGetValue("D", out string diameter) &&
                decimal.TryParse(diameter, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal diameter_mm))
            {
                device.ConnectionSize.SetValue(diameter_mm, LengthUnits.Millimeters);
            }
            deviceServ.QpdServiceImpl.ExportQpdProductToAutocad(device, new BraraniaSelializer<DeviceInfo>(), OldDeviceHandle);
            OldDeviceHandle = null;
        }

        public void CancelUpdate(object parameter)
        {
            OldDeviceHandle = null;
        }

        private bool CanExecutePlaceDeviceInCadCommand(object parameter)
        {
            return CurrentDeviceSize != null && CurrentDeviceSize.QpdServerID != null;
        }
    }
}

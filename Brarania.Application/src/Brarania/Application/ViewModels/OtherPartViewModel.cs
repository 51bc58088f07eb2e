/*
 * View model for placing a simple obstacle part in the CAD drawing. The obstacles are loaded once
 * from OtherPartService. The user picks a geometry and up to three integer dimensions, and the
 * place command copies those onto the loaded obstacle with the same geometry and exports it
 * through the service. OldDeviceHandle switches the view between exporting a new part and updating
 * an existing one, which drives the button caption and the cancel visibility. A successful export
 * clears the handle, so the view returns to export mode.
 */
using Brarania.BusinessLayerEntities;
using Brarania.BusinessLayerLogic;
using Welvidor.GlobalEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using Brarania.Application.Model;

namespace Brarania.Application.ViewModels
{
    public class OtherPartViewModel : ViewmodelBase
    {
        private OtherPartService serv;
        private List<Obstacle> obstacles { get; set; }
        /// <summary>
        /// Handle of a previously placed device. Null or empty puts the view in export mode;
        /// otherwise it is handed to the export call.
        /// </summary>
        private string oldDeviceHandle = null;
        private int dim1 = 0;
        private int dim2 = 0;
        private int dim3 = 0;
        private eGeometryType geometry = eGeometryType.NULL;

        public OtherPartViewModel()
        {
            IErrorHandler errHandler = new ErrorHandler();
            serv = new OtherPartService(errHandler);
            this.PlaceOtherPartInCADCommand = new RelayCommand(PlaceOtherPartInCAD, CanExecutePlaceOtherPartInCADCommand);
            this.CancelUpdateCommand = new RelayCommand(CancelUpdate);
            obstacles = serv.GetAllOtherParts();
            // The field starts at NULL, so this assignment goes through the setter and raises
            // Dim2Text and Dim3Visibility notifications for the rectangular start state.
            Geometry = eGeometryType.Rectangular;
            Dim1Text = "Height";
            Dim3Text = "Length";
        }

        /// <summary>
        /// The setter does nothing; change notifications for this property come from the
        /// OldDeviceHandle setter.
        /// </summary>
        public Visibility CancelButtonsVisibility
        {
            get
            {
                if (string.IsNullOrEmpty(OldDeviceHandle))
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
            private set
            {
            }
        }

        public string Logo
        {
            get
            {
                string exportString = InstallationInfo.GetInstance().GetInstallationDirectory() + "\\Resources\\brarania_logo.png";
                return exportString;
            }
        }

        public void CancelUpdate(object parameter)
        {
            OldDeviceHandle = null;
        }

        public ICommand PlaceOtherPartInCADCommand { get; internal set; }

        public ICommand CancelUpdateCommand { get; internal set; }

        public string OldDeviceHandle
        {
            get
            {
                return oldDeviceHandle;
            }
            // ButtonText and CancelButtonsVisibility are computed from this value, so both are
            // announced on every assignment.
            set
            {
                oldDeviceHandle = value;
                OnPropertyChanged(nameof(ButtonText));
                OnPropertyChanged(nameof(CancelButtonsVisibility));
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
            {

            }
        }

        public int Dim1
        {
            get
            {
                return dim1;
            }
            set
            {
                dim1 = value;
                OnPropertyChanged(nameof(Dim1));
            }
        }

        public int Dim2
        {
            get
            {
                return dim2;
            }
            set
            {
                dim2 = value;
                OnPropertyChanged(nameof(Dim2));
            }
        }

        public int Dim3
        {
            get
            {
                return dim3;
            }
            set
            {
                dim3 = value;
                OnPropertyChanged(nameof(Dim3));
            }
        }

        public string Dim1Text { get; private set; }
        /// <summary>
        /// Rectangular shows "Width". Every other geometry shows "Diameter", and Dim3Visibility
        /// hides the third dimension.
        /// </summary>
        public string Dim2Text
        {
            get
            {
                if (Geometry == eGeometryType.Rectangular)
                {
                    return "Width";
                }
                else
                    return "Diameter";
            }
            private set
            {
            }
        }

        public string Dim3Text { get; private set; }

        public Visibility Dim3Visibility
        {
            get
            {
                if (Geometry == eGeometryType.Rectangular)
                {
                    return Visibility.Visible;
                }
                else
                    return Visibility.Collapsed;
            }
            private set
            {

            }
        }

        public eGeometryType Geometry
        {
            get
            {
                return geometry;
            }
            set
            {
                // Notifications fire only when the value actually changes, and only for the two
                // properties derived from it.
                if (geometry != value)
                {
                    geometry = value;
                    OnPropertyChanged(nameof(Dim2Text));
                    OnPropertyChanged(nameof(Dim3Visibility));
                }
            }
        }

        /// <summary>
        /// Builds the picker items from the enum and skips any member whose integer value is -1.
        /// The values are boxed into an object array.
        /// </summary>
        public Array Geometries
        {
            get
            {
                Array arr = Enum.GetValues(typeof(eGeometryType));
                List<object> enums = new List<object> ();
                foreach (var item in arr)
                {
                    if ((int)item != -1)
                        enums.Add(item);
                }


                return enums.ToArray();
            }
        }

        public override void DrawPicture()
        {

        }

        public void PlaceOtherPartInCAD(object parameter)
        {
            // Takes the first cached obstacle with the selected geometry. If there is none,
            // nothing is exported and the handle stays set. The match is changed in place, so its
            // dimensions remain in the list until the next placement. For a non-rectangular
            // geometry Dim3 is hidden, but its last value is still copied.
            Obstacle exportObs = obstacles.Find(o => o.GeometryType == this.Geometry);
            if (exportObs != null)
            {
                exportObs.dim1 = this.Dim1;
                exportObs.dim2 = this.Dim2;
                exportObs.dim3 = this.Dim3;
                // Passes the current handle field along with the obstacle and a serializer for
                // Obstacle. Afterwards the handle is cleared through the property so the caption
                // goes back to "Export".
                this.serv.QpdServiceImpl.ExportQpdProductToAutocad(exportObs, new BraraniaSelializer<Obstacle>(), oldDeviceHandle);
                OldDeviceHandle = null;
            }
        }

        private bool CanExecutePlaceOtherPartInCADCommand(object parameter)
        {
            return true;
        }
    }
}

using System.Collections.Generic;
using BelviLix.Plugins.Application.Properties;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Services;
using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// One way of picking rooms, as the room selection combo lists it.
    /// </summary>
    public class SelectionType
    {
        public string Name { get; set; }
        public RoomSelectionType SelType { get; set; }
    }

    /// <summary>
    /// Choice of how rooms are selected (rectangle, outline, existing spaces) and the height level
    /// of the rooms drawn. The outline type is offered only when polygon rooms are allowed.
    /// </summary>
    public class RoomSelectionTypeViewModel : VMBase
    {
        private SelectionType selectedType;

        public RoomSelectionTypeViewModel(double roomHeightLevel, bool polygonAllowed)
        {
            RoomHeightLevel = roomHeightLevel;
            IsAutoCAD = PlatformSettings.Get()?.IsAutoCad ?? false;
            SelectionTypes.Add(new SelectionType { Name = Resources.RoomSelTypeRectText, SelType = RoomSelectionType.RECTANGULAR_SELECTION });
            if (polygonAllowed)
                SelectionTypes.Add(new SelectionType { Name = IsAutoCAD ? Resources.RoomSelTypeLineText : Resources.RoomSelTypeLineRevitText, SelType = RoomSelectionType.POLYGON_SELECTION });
            SelectionTypes.Add(new SelectionType { Name = Resources.RoomSelTypeSpaceText, SelType = RoomSelectionType.MEPSpaceSelection });
            selectedType = SelectionTypes[0];
        }

        public bool IsAutoCAD { get; set; }

        public double RoomHeightLevel { get; set; }

        public List<SelectionType> SelectionTypes { get; } = new List<SelectionType>();

        public SelectionType SelectedType
        {
            get => selectedType;
            set
            {
                selectedType = value;
                NotifyPropertyChanged(nameof(SelectedType));
            }
        }
    }
}

using BrivoLin.Utils;
using BrivoLin.Utils.Interfaces;
using BrivoLin.ViewModels.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace BrivoLin.ViewModels.Features
{
    /// <summary>
    /// Dialogfenster zum Filtern von Views.
    /// Es können Viewtypen angeklickt werden oder nach Name gesucht werden.
    /// </summary>
    public class FilterViewsVM : WindowVM, ILocalizationProvider
    {
        // Views
        private ListCollectionView filteredViewsLcv;
        private ListCollectionView templateViewsLcv;
        private ListCollectionView filteredViewTypes;
        private List<ViewItemVM> selectedFilteredViews;

        // Commands
        private RelayCommand okCommand;

        /// <summary>
        ///   Mögliche Auswahlmodi
        /// </summary>
        public enum ViewFilterSelectionType
        {
            automatic,
            selected
        };

        /// <summary>
        ///   Konstruktor
        /// </summary>
        /// <param name="viewTypes"></param>
        /// <param name="allViews"></param>
        /// <param name="templateViews"></param>
        /// <param name="localizationProvider"></param>
        public FilterViewsVM
            (
                List<ViewTypeItemVM> viewTypes,
                List<ViewItemVM> allViews,
                List<ViewItemVM> templateViews,
                ILocalizationProvider localizationProvider
            )
        {
            // Localization
            SetText(localizationProvider);

            // Commands
            this.okCommand
                = new RelayCommand(this.OkClicked, this.CanOkClickedExecute);

            // Data
            this.filteredViewTypes = new ListCollectionView(viewTypes);
            this.filteredViewsLcv = new ListCollectionView(allViews);
            this.filteredViewsLcv.MoveCurrentToFirst();

            // Zusätzlicher Eintrag für nichts
            ViewItemVM item = new ViewItemVM("-", -1, RevitViewType.undefined, -1);
            // The "-" entry with Id -1 stands for "no template"; the filters treat Id -1 as always
            // visible and as "show all views". Inserting it changes the caller's templateViews
            // list in place.
            templateViews.Insert(0, item);

            // The template view is built only after the placeholder is inserted, so the
            // placeholder is its first item and becomes the current item by default.
            this.templateViewsLcv = new ListCollectionView(templateViews);
            this.templateViewsLcv.MoveCurrentToFirst();
            // The handler is attached after the first MoveCurrentToFirst, so setting the initial
            // position does not refresh the filters. The second call does not raise CurrentChanged
            // either, because the position stays the same.
            this.templateViewsLcv.CurrentChanged += OnTemplateViewChanged;
            this.templateViewsLcv.MoveCurrentToFirst();

            // Default Values
            this.ViewSelectionType = (int)ViewFilterSelectionType.automatic;
            // 31 is a bit mask over ViewTypeItemVM.Id values; it is only a default and can be
            // replaced by a restored value before the window loads.
            this.LastUsedViewTypes = 31;
            // -1 matches no view id, so without a stored value no view is preselected in
            // OnWindowLoaded.
            this.SelectedViewId = -1;
            this.selectedFilteredViews = new List<ViewItemVM>();
        }

        /// <summary>
        /// Setzt die Sprachbindung.
        /// </summary>
        /// <param name="textProvider"></param>
        private void SetText(ILocalizationProvider textProvider)
        {
            // Every text is copied once when the dialog is built; later changes to the provider do
            // not reach the dialog.
            this.Header = textProvider.Header;
            this.InformationGroupBox = textProvider.InformationGroupBox;
            this.InformationText1 = textProvider.InformationText1;
            this.InformationText2 = textProvider.InformationText2;
            this.InformationText3 = textProvider.InformationText3;
            this.FilterGroupBox = textProvider.FilterGroupBox;
            this.FilterByNameText = textProvider.FilterByNameText;
            this.FilterByViewTypesText = textProvider.FilterByViewTypesText;
            this.FilterByTemplateViews = textProvider.FilterByTemplateViews;
            this.SelectionsGroupBox = textProvider.SelectionsGroupBox;
            this.AutomaticViewSelectionText = textProvider.AutomaticViewSelectionText;
            this.SelectedViewText = textProvider.SelectedViewText;
            this.FilteredViewsGroupBox = textProvider.FilteredViewsGroupBox;
            this.OkButton = textProvider.OkButton;
            this.CancelButton = textProvider.CancelButton;
        }

        /// <summary>
        ///   Gefilterte Ansichten mit Bindungsunterstützung.
        /// </summary>
        public ListCollectionView FilteredViewsLcv
        {
            get { return this.filteredViewsLcv; }
        }

        /// <summary>
        ///   View-Templates mit Bindungsunterstützung.
        /// </summary>
        public ListCollectionView TemplateViewsLcv
        {
            get { return this.templateViewsLcv; }
        }

        /// <summary>
        ///   Gefilterte Viewtypen mit Bindungsunterstützung.
        /// </summary>
        public ListCollectionView FilteredViewTypes
        {
            get { return this.filteredViewTypes; }
        }

        /// <summary>
        /// Beim Drücken des OK-Buttons ausgewählte View-Items.
        /// </summary>
        public List<ViewItemVM> SelectedFilteredViews
        {
            get { return this.selectedFilteredViews; }
        }

        /// <summary>
        ///   Befehl beim Klicken des OK-Buttons
        /// </summary>
        public RelayCommand OkButtonClickedCmd
        {
            get { return this.okCommand; }
        }

        /// <summary>
        ///   Modus der Viewauswahl.
        ///   @see ViewSelectionType
        /// </summary>
        /// <value>
        ///   Aktueller Selektionsmodus
        /// </value>
        public int ViewSelectionType
        {
            get
            {
                // Stored as int rather than the enum, so the binding can compare it with
                // (int)ViewFilterSelectionType values.
                return this.PropertyValue<int>("ViewSelectionType");
            }
            set
            {
                this.SetPropertyValue("ViewSelectionType", value);
                // Runs after the value is stored, because SelectionTypeChanged reads
                // ViewSelectionType back.
                this.SelectionTypeChanged();
            }
        }

        /// <summary>
        ///   Zuletzt aktive Viewtypes
        /// </summary>
        /// <value>
        ///   Zuletzt gesuchte Viewtypen
        /// </value>
        [RestorableProperty]
        public long LastUsedViewTypes
        {
            get
            {
                // Bit mask: a view type counts as active when all bits of its Id are set.
                // OkClicked updates it only in automatic mode.
                return this.PropertyValue<long>("LastUsedViewTypes");
            }
            set
            {
                this.SetPropertyValue("LastUsedViewTypes", value);
            }
        }

        /// <summary>
        ///   Id der zuletzt Ausgewählten View
        /// </summary>
        /// <value>
        ///   Zuletzt selektierte View
        /// </value>
        [RestorableProperty]
        public long SelectedViewId
        {
            get
            {
                return this.PropertyValue<long>("SelectedViewId");
            }
            set
            {
                // -1 means "no view chosen", matching the placeholder convention.
                this.SetPropertyValue("SelectedViewId", value);
            }
        }

        /// <summary>
        ///   Name der zuletzt ausgewählten Template-View
        /// </summary>
        /// <value>
        ///   Zuletzt selektierte Template-View
        /// </value>
        [RestorableProperty]
        public string SelectedTemplateView
        {
            get
            {
                // Stored as the template's Text1 rather than its Id, and matched by that text in
                // OnWindowLoaded.
                return this.PropertyValue<string>("SelectedTemplateView");
            }
            set
            {
                this.SetPropertyValue("SelectedTemplateView", value);
            }
        }

        /// <summary>
        ///   Gesuchter Viewname
        /// </summary>
        /// <value>
        ///   Setzt den zu suchenden Filterstring
        /// </value>
        public string FilterViewName
        {
            get
            {
                return this.PropertyValue<string>("FilterViewName");
            }
            set
            {
                this.SetPropertyValue("FilterViewName", value);
                // Every change of the search text re-filters both the view list and the template
                // list at once.
                this.RefreshFilter();
            }
        }

        public string Header
        {
            get
            {
                return this.PropertyValue<string>("Header");
            }
            set
            {
                this.SetPropertyValue("Header", value);
            }
        }

        public string InformationGroupBox
        {
            get
            {
                return this.PropertyValue<string>("InformationGroupBox");
            }
            set
            {
                this.SetPropertyValue("InformationGroupBox", value);
            }
        }

        public string InformationText1
        {
            get
            {
                return this.PropertyValue<string>("InformationText1");
            }
            set
            {
                this.SetPropertyValue("InformationText1", value);
            }
        }

        public string InformationText2
        {
            get
            {
                return this.PropertyValue<string>("InformationText2");
            }
            set
            {
                this.SetPropertyValue("InformationText2", value);
            }
        }

        public string InformationText3
        {
            get
            {
                return this.PropertyValue<string>("InformationText3");
            }
            set
            {
                this.SetPropertyValue("InformationText3", value);
            }
        }

        public string FilterGroupBox
        {
            get
            {
                return this.PropertyValue<string>("FilterGroupBox");
            }
            set
            {
                this.SetPropertyValue("FilterGroupBox", value);
            }
        }

        public string FilterByNameText
        {
            get
            {
                return this.PropertyValue<string>("FilterByNameText");
            }
            set
            {
                this.SetPropertyValue("FilterByNameText", value);
            }
        }

        public string FilterByViewTypesText
        {
            get
            {
                return this.PropertyValue<string>("FilterByViewTypesText");
            }
            set
            {
                this.SetPropertyValue("FilterByViewTypesText", value);
            }
        }

        public string FilterByTemplateViews
        {
            get
            {
                return this.PropertyValue<string>("FilterByTemplateViews");
            }
            set
            {
                this.SetPropertyValue("FilterByTemplateViews", value);
            }
        }

        public string SelectionsGroupBox
        {
            get
            {
                return this.PropertyValue<string>("SelectionsGroupBox");
            }
            set
            {
                this.SetPropertyValue("SelectionsGroupBox", value);
            }
        }

        public string AutomaticViewSelectionText
        {
            get
            {
                return this.PropertyValue<string>("AutomaticViewSelectionText");
            }
            set
            {
                this.SetPropertyValue("AutomaticViewSelectionText", value);
            }
        }

        public string SelectedViewText
        {
            get
            {
                return this.PropertyValue<string>("SelectedViewText");
            }
            set
            {
                this.SetPropertyValue("SelectedViewText", value);
            }
        }

        public string FilteredViewsGroupBox
        {
            get
            {
                return this.PropertyValue<string>("FilteredViewsGroupBox");
            }
            set
            {
                this.SetPropertyValue("FilteredViewsGroupBox", value);
            }
        }

        /// <summary>
        /// Text auf dem Ok-Button.
        /// </summary>
        public string OkButton
        {
            get
            {
                return this.PropertyValue<string>("OkButton");
            }
            set
            {
                this.SetPropertyValue("OkButton", value);
            }
        }

        /// <summary>
        /// Text auf dem Cancel-Button.
        /// </summary>
        public string CancelButton
        {
            get
            {
                return this.PropertyValue<string>("CancelButton");
            }
            set
            {
                this.SetPropertyValue("CancelButton", value);
            }
        } 

        /// <summary>
        ///   Wird aufgerufen, wenn das Fenster tatsächlich angezeigt wird.
        /// </summary>
        public override void OnWindowLoaded()
        {
            // Runs after the restorable properties have been applied, so LastUsedViewTypes and
            // SelectedViewId hold the remembered values here.
            base.OnWindowLoaded();

            foreach (ViewTypeItemVM typeItem in this.FilteredViewTypes)
            {
                // Example: with mask 31 (binary 11111), a type with Id 4 is checked and a type
                // with Id 32 is not. An Id of 0 would always count as checked.
                if ((typeItem.Id & this.LastUsedViewTypes) == typeItem.Id)
                {
                    typeItem.IsChecked = true;
                }
                else
                {
                    typeItem.IsChecked = false;
                }
                // The handler is attached after IsChecked is set, so restoring the checkboxes does
                // not trigger one refresh per type.
                typeItem.ValueChanged += OnViewTypeChanged;
            }

            // Mach jetzt natürlich den gefilterten View-Viewtypes noch
            // passend
            this.RefreshFilter();

            // Und setze den aktuellen Element auf wieder den, der vorher ausgewählt
            // war
            foreach (SimpleItemVM viewItem in this.FilteredViewsLcv)
            {
                // A remembered view that is now filtered out is not found, and the current item is
                // left unchanged.
                if (viewItem.Id == this.SelectedViewId)
                {
                    this.FilteredViewsLcv.MoveCurrentTo(viewItem);
                    break;
                }
            }

            // Setze den Template
            if (!string.IsNullOrEmpty(this.SelectedTemplateView))
            {
                foreach (SimpleItemVM templateItem in this.TemplateViewsLcv)
                {
                    // Matches by display text, so if several templates share a name, the first
                    // visible one is chosen.
                    if (templateItem.Text1 == this.SelectedTemplateView)
                    {
                        this.TemplateViewsLcv.MoveCurrentTo(templateItem);
                        break;
                    }
                }
            }
        }

        /// <summary>
        ///   Selektierungsart hat sich geändert
        /// </summary>
        private void SelectionTypeChanged()
        {
            if (this.ViewSelectionType == (int)ViewFilterSelectionType.automatic)
            {
                // In automatic mode no single view is current; CanOkClickedExecute then checks
                // only that the list is not empty.
                this.FilteredViewsLcv.MoveCurrentTo(null);
                return;
            }

            this.FilteredViewsLcv.MoveCurrentToFirst();
        }

        /// <summary>
        ///   Gibt an, ob der Ok-Button ausgeführt werden kann. Das hängt vom
        ///   aktuellen Selektionsmodus ab.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanOkClickedExecute(object obj)
        {
            // Before the window is in use, OK is always allowed.
            if (!this.InUse)
            {
                // Kann immer auf schließen klicken, obwohl dann auch ein
                // Abbruch signalisiert wird
                return true;
            }

            // Im Automatikmodus muss mindestens ein View-Typ gewählt sein
            // Im anderen Modus wird eine View benötigt
            if (this.ViewSelectionType == (int)ViewFilterSelectionType.automatic)
            {
                if (this.FilteredViewsLcv.IsEmpty)
                {
                    return false;
                }
            }
            else if (this.FilteredViewsLcv.CurrentItem == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///   Ok-Button wurde gedrückt
        /// </summary>
        /// <param name="buttonObj"></param>
        private void OkClicked(object buttonObj)
        {
            // Beim Drücken des OK-Buttons soll der Auswahlmodus in die
            // last used Liste übertragen werden
            if (this.ViewSelectionType == (int)ViewFilterSelectionType.automatic)
            {
                foreach (ViewTypeItemVM viewType in this.FilteredViewTypes)
                {
                    if (viewType.IsChecked)
                    {
                        // Only the bits of the listed types are changed; any other bits already in
                        // LastUsedViewTypes are kept.
                        this.LastUsedViewTypes |= viewType.Id;
                    }
                    else
                    {
                        this.LastUsedViewTypes &= ~viewType.Id;
                    }
                }
            }
            else if (this.FilteredViewsLcv.CurrentItem != null)
            {
                // Ansonsten übernimm die Auswahl in den letzten View
                SimpleItemVM filteredItem
                    = (SimpleItemVM)this.FilteredViewsLcv.CurrentItem;
                // Only the manual mode updates SelectedViewId; the automatic mode keeps the
                // previous value.
                this.SelectedViewId = filteredItem.Id;
            }

            // Fülle die Liste mit allen sichtbaren Ansichten.
            foreach (ViewItemVM filteredItem in this.FilteredViewsLcv)
            {
                // Items are appended without clearing the list first, so a second call of
                // OkClicked on the same instance would add every view again.
                this.selectedFilteredViews.Add(filteredItem);
            }            

            // Übernimm auch die Template View Auswahl
            if (this.TemplateViewsLcv.CurrentItem != null)
            {
                SimpleItemVM filteredItem
                    = (SimpleItemVM)this.TemplateViewsLcv.CurrentItem;
                // The placeholder's text "-" is stored too; OnWindowLoaded then matches it back to
                // the placeholder.
                this.SelectedTemplateView = filteredItem.Text1;
            }
        }

        /// <summary>
        ///   Filter muss zurückgesetzt werden
        /// </summary>
        private void RefreshFilter()
        {
            // The predicate is reassigned on every refresh.
            this.FilteredViewsLcv.Filter = new System.Predicate<object>(this.ViewItemVisibility);
            this.FilteredViewsLcv.RefreshSafe();

            // Template entries are filtered only by the checked view types, not by the name
            // filter.
            this.TemplateViewsLcv.Filter = new System.Predicate<object>(this.ViewTemplateItemVisibility);
            this.TemplateViewsLcv.RefreshSafe();
        }

        /// <summary>
        ///   Prüft, ob das Filterobjekt bei der Templateauswahl angezeigt
        ///   werden muss.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool ViewTemplateItemVisibility(object obj)
        {
            // Before the window is in use, every template is shown.
            if (!this.InUse)
            {
                return true;
            }

            ViewItemVM item = (ViewItemVM)obj;
            // The cast above throws for a non-ViewItemVM instead of returning null, so this check
            // only catches null items.
            if (item == null) { return false; }

            // Der erste Eintrag für keine View soll immer sichbar sein
            if (item.Id == -1)
            {
                return true;
            }

            // A view type that has no matching row in the type list stays visible.
            bool showItem = true;
            foreach (ViewTypeItemVM viewType in this.FilteredViewTypes)
            {
                if (viewType.ViewType == item.ViewType)
                {
                    if (viewType.IsChecked)
                    {
                        showItem = true;
                        break;
                    }
                    else
                    {
                        showItem = false;
                        break;
                    }
                }
            }

            return showItem;
        }

        /// <summary>
        ///   Prüft, ob das Filterobjekt angezeigt werden muss.
        ///   @see FilterViewName, Viewtypen
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool ViewItemVisibility(object obj)
        {
            // Ermittle den letzte angegebenen Filterstring                       
            string filterName = this.FilterViewName;
            ViewItemVM item = (ViewItemVM)obj;
            if (item == null) { return false; }

            bool showItem = true;
            if (!string.IsNullOrEmpty(filterName))
            {
                // The name search ignores case and matches any substring. A null Text1 would throw
                // here.
                showItem = item.Text1.ToLower().Contains(filterName.ToLower());
            }

            // Der Filername triff zu, prüfe jetzt, ob der Viewtyp von
            // item auch zutrifft. Durchsuche jede Viewtypenzeile ...
            if (showItem)
            {
                foreach (ViewTypeItemVM viewType in this.FilteredViewTypes)
                {
                    if (viewType.ViewType == item.ViewType)
                    {
                        if (viewType.IsChecked)
                        {
                            showItem = true;
                            break;
                        }
                        else
                        {
                            showItem = false;
                            break;
                        }
                    }
                }
            }

            // Prüfe, ob die Templates auch den Filter erfüllen
            if (showItem && (this.TemplateViewsLcv.CurrentItem != null))
            {
                ViewItemVM templateItem
                    = (ViewItemVM)this.TemplateViewsLcv.CurrentItem;

                // Wenn tatsächlich was anderes als der Startwert ausgewählt wurde, sollen auch nur die in
                // Frage kommen ...
                if (templateItem.Id != -1)
                {
                    // When a real template is chosen, views without a template (Id -1) are hidden.
                    if ((item.ViewTemplateId != -1) && (item.ViewTemplateId == templateItem.Id))
                    {
                        showItem = true;
                    }
                    else
                    {
                        showItem = false;
                    }
                }
                else
                {
                    // Start-Item, zeige alles
                    showItem = true;
                }
            }

            return showItem;
        }

        /// <summary>
        ///   Es wurde der Viewtype angeklickt.
        ///   Muss den Filter updaten!
        /// </summary>
        /// <param name="item"></param>
        /// <param name="e"></param>
        private void OnViewTypeChanged(object item, System.EventArgs e)
        {
            // Guards against ValueChanged events raised while the window is not in use.
            if (!this.InUse)
            {
                // Das Event kommt bzw. darf nur kommen, wenn das
                // Fenster aktiv ist
                return;
            }

            this.RefreshFilter();
        }

        /// <summary>
        /// Es wurde ein anderer View-Template ausgewählt.
        /// Filter muss aktualisiert werden.
        /// </summary>
        private void OnTemplateViewChanged(object sender, System.EventArgs e)
        {
            this.RefreshFilter();
        }
    }
}

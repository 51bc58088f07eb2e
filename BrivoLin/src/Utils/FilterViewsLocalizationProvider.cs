/*
 * Carries the fifteen display strings of the view-filter dialog as plain settable properties
 * behind ILocalizationProvider. FilterViewsVM copies every one of them into its own bindable
 * properties once, in its constructor, so a caller fills this object before building that view
 * model. No value is checked; null or empty strings pass straight through to the dialog.
 */
using BrivoLin.Utils.Interfaces;

namespace BrivoLin.Utils
{
    /// <summary>
    /// Bietet eine allgemeine Lokalisierungsunterstützung für die Filterviewsklasse.
    /// </summary>
    public class FilterViewsLocalizationProvider
        : ILocalizationProvider
    {
        /// <summary>
        /// Konstruktor. Alle Werte dürfen null sein.
        /// </summary>
        public FilterViewsLocalizationProvider
            (
                string header,
                string infoGr,
                string infoStr1, 
                string infoStr2, 
                string infoStr3,
                string filterGr,
                string filterByName,
                string filterByViewType,
                string filterByTemplateView,
                string selectionGr,
                string automaticViewSelection,
                string selectedViewText,
                string filteredViewsGr,
                string okayButton,
                string cancelButton
            )
        {
            // Each argument lands in the property at the same position. Because all fifteen are
            // strings, swapping two arguments still compiles but puts text in the wrong place. A
            // few names differ, e.g. okayButton feeds OkButton and filterByViewType feeds
            // FilterByViewTypesText.
            Header = header;
            InformationGroupBox = infoGr;
            InformationText1 = infoStr1;
            InformationText2 = infoStr2;
            InformationText3 = infoStr3;
            FilterGroupBox = filterGr;
            FilterByNameText = filterByName;
            FilterByViewTypesText = filterByViewType;
            FilterByTemplateViews = filterByTemplateView;
            SelectionsGroupBox = selectionGr;
            AutomaticViewSelectionText = automaticViewSelection;
            SelectedViewText = selectedViewText;
            FilteredViewsGroupBox = filteredViewsGr;
            OkButton = okayButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The setters are public, yet changing a value after a FilterViewsVM was built has no
        /// effect on that dialog, since it read the text only once.
        /// </summary>
        public string Header
        {
            get;
            set;
        }

        public string InformationGroupBox
        {
            get;
            set;
        }

        public string InformationText1
        {
            get;
            set;
        }

        public string InformationText2
        {
            get;
            set;
        }

        public string InformationText3
        {
            get;
            set;
        }

        public string FilterGroupBox
        {
            get;
            set;
        }

        public string FilterByNameText
        {
            get;
            set;
        }

        public string FilterByViewTypesText
        {
            get;
            set;
        }

        public string FilterByTemplateViews
        {
            get;
            set;
        }

        public string SelectionsGroupBox
        {
            get;
            set;
        }

        public string AutomaticViewSelectionText
        {
            get;
            set;
        }

        public string SelectedViewText
        {
            get;
            set;
        }

        public string FilteredViewsGroupBox
        {
            get;
            set;
        }

        public string OkButton
        {
            get;
            set;
        }

        /// <summary>
        /// Text for the cancel button; like OkButton, it is read by property name through
        /// ILocalizationProvider.
        /// </summary>
        public string CancelButton
        {
            get;
            set;
        }
    }
}

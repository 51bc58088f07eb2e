/*
 * Read-only strings for the view filter dialog: its header, group box titles, information texts,
 * filter and selection labels, and OK and Cancel captions.
 */
namespace BrivoLin.Utils.Interfaces
{
    /// <summary>
    /// Texte des Dialogs zum Filtern von Views.
    /// </summary>
    public interface ILocalizationProvider
    {
        /// <summary>
        /// There are no setters, so changing a text means changing the implementing class.
        /// </summary>
        string Header { get; }
        string InformationGroupBox { get; }
        string InformationText1 { get; }
        string InformationText2 { get; }
        string InformationText3 { get; }
        string FilterGroupBox { get; }
        string FilterByNameText { get; }
        string FilterByViewTypesText { get; }
        string FilterByTemplateViews { get; }
        string SelectionsGroupBox { get; }
        string AutomaticViewSelectionText { get; }
        string SelectedViewText { get; }
        string FilteredViewsGroupBox { get; }
        string OkButton { get; }
        string CancelButton { get; }
    }
}

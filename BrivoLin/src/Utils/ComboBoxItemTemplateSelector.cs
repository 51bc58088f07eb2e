using System.Windows;
using System.Windows.Controls;

namespace BrivoLin.Utils
{
  /// <summary>
  /// Über diese Klasse werden die beiden zugewiesenen Templates für
  /// eine Combobox ausgewählt: Das selektierte Element (SelectedTemplate) und 
  /// das Auswahltemplate (DropDownTemplate)
  /// </summary>
  public class ComboBoxItemTemplateSelector : DataTemplateSelector
  {
    /// <summary>
    /// Liefert oder setzt den Wert, der für ein selektiertes Element angezeigt
    /// wird.
    /// </summary>
    public DataTemplate SelectedTemplate { get; set; }

    /// <summary>
    /// Liefert oder setzt den Wert, der bei einem geöffneten ComboBox angezeigt
    /// wird.
    /// </summary>
    /// <value>
    /// Template für DropDown-Elemente.
    /// </value>
    public DataTemplate DropDownTemplate { get; set; }

    /// <summary>
    /// Wählt das passende Template aus.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="container"></param>
    /// <returns></returns>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      // Inside the drop-down each item sits in a ComboBoxItem. The box showing the selected item
      // has no such parent, so no parent means SelectedTemplate.
      ComboBoxItem cboxItem
        = StaticDialogUtils.FindVisualParent<ComboBoxItem>(container);
      if (cboxItem == null)
      {
        return this.SelectedTemplate;
      }

      return DropDownTemplate;
    }
  } // ComboBoxItemTemplateSelector
}

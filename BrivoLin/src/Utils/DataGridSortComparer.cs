using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace BrivoLin.Utils
{
  /// <summary>
  /// Vergleicht zwei Objekte anhand des Wertes einer Eigenschaft.
  /// </summary>
  public class DataGridSortComparer : IComparer
  {
    // the default comparer
    IComparer comparer;

    // ascending or decending sorting?
    ListSortDirection sortDirection;

    // property on which the data is sorted
    string propertyName;

    // reflection info retrieved for property
    PropertyInfo property;

    public DataGridSortComparer( IComparer comparer, ListSortDirection sortDirection, string propertyName )
    {
      this.comparer = comparer;
      this.sortDirection = sortDirection;
      this.propertyName = propertyName;
    }

    public int Compare(object x, object y)
    {
      // Lazy evalutation: 
      // retrieve property info on first compare. This is okay as the DataGrid
      // will never switch data types.
      var propInfo = property ?? (property = x.GetType().GetProperty(propertyName));

      object xProp = propInfo.GetValue(x);
      object yProp = propInfo.GetValue(y);
      // A null comparer throws here; the constructor does not check it.
      int result = comparer.Compare(xProp, yProp);

      if (sortDirection == ListSortDirection.Descending)
      {
        // Negating int.MinValue overflows back to itself, so a comparer that returns it would keep
        // its order in descending sorts.
        result = -result;
      }

      return result;
    } // Compare
  }
}

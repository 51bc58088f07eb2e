using System.Windows;
using System.Windows.Media;

namespace BrivoLin.Utils
{
    /// <summary>
    /// Hilfsfunktionen zum Durchsuchen des visuellen Baums.
    /// </summary>
    public static class StaticDialogUtils
    {
        /// <summary>
        /// Liefert den nächsten Vorfahren vom Typ T oder null.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = (child != null) ? VisualTreeHelper.GetParent(child) : null;
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }

        /// <summary>
        /// Liefert das erste Kind vom Typ T (Tiefensuche) oder null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = (child as T) ?? FindVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}

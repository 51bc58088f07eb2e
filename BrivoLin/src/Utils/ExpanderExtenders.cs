using System.Windows;
using System.Windows.Controls;

namespace BrivoLin.Utils
{
    /// <summary>
    ///   Stellt einige hilfreiche Extender-Funktionen zur Verfügung, z.B.
    ///   um den Expanderheader in der Breite zu strecken.
    /// </summary>
    public class ExpanderExtenders
    {
        public static readonly DependencyProperty StretchHeaderProperty
             = DependencyProperty.RegisterAttached
             (
               "StretchHeader",
               typeof(bool),
               typeof(ExpanderExtenders),
               new PropertyMetadata(false, new PropertyChangedCallback(OnStretchHeaderChanged))
             );

        /// <summary>
        ///   Erstellt das Property
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetStretchHeader
           (DependencyObject element, bool value)
        {
            element.SetValue(StretchHeaderProperty, value);
        }

        /// <summary>
        /// Liefert den aktuellen Wert des Stretch-Header-Wertes.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool GetStretchHeader
            (DependencyObject element)
        {
            return (bool)element.GetValue(StretchHeaderProperty);
        }

        private static void OnStretchHeaderChanged
            (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as Expander;
            if (element == null)
            {
                return;
            }

            // Only true adds a handler. Switching back to false does not remove it, and every true
            // adds another Loaded handler.
            if ((bool)e.NewValue)
            {
                // Beim Laden des Expanders wird der Header gestreckt
                element.Loaded += delegate(object sender, RoutedEventArgs args)
                {
                    Expander expander = sender as Expander;
                    ContentPresenter content
                        = StaticDialogUtils.FindVisualChild<ContentPresenter>(expander);
                    if (content != null)
                    {
                        content.HorizontalAlignment = HorizontalAlignment.Stretch;
                    }
                };

            } // if
        } // OnStretchHeaderChanged
    }
}

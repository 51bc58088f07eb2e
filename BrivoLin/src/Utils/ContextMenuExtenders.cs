using System.Windows;
using System.Windows.Controls;

namespace BrivoLin.Utils
{
    /// <summary>
    ///   Unterdrückt das Anzeigen von Kontextmenüs
    /// </summary>
    public static class ContextMenuExtenders
    {
        public static readonly DependencyProperty SuppressContextMenuProperty
             = DependencyProperty.RegisterAttached
             (
               "SuppressContextMenu",
               typeof(bool),
               typeof(ContextMenuExtenders),
               new PropertyMetadata(false, new PropertyChangedCallback(ContextMenuExtenders.OnSuppressChanged))
             );

        /// <summary>
        ///   Erstellt das Property
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetSuppressContextMenu
           (DependencyObject element, bool value)
        {
            element.SetValue(SuppressContextMenuProperty, value);
        }

        /// <summary>
        /// Liefert den aktuellen Wert des Context-Menu-Unterdrückers.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool GetSuppressContextMenu
            (DependencyObject element)
        {
            return (bool)element.GetValue(SuppressContextMenuProperty);
        }

        /// <summary>
        /// Hängt den Handler zum Unterdrücken des Kontextmenüs ein bzw. aus.
        /// </summary>
        private static void OnSuppressChanged
            (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // Wenn TRUE angegeben wurde, wird das Öffnen des Kontextmenüs
            // unterdrückt.
            if ((bool)e.NewValue)
            {
                // Setting true twice subscribes the handler twice. Setting false removes only one
                // of those subscriptions.
                element.ContextMenuOpening += OnContextMenuOpening;
            }
            else
            {
                element.ContextMenuOpening -= OnContextMenuOpening;
            }
        }

        /// <summary>
        /// Unterdrückt das Öffnen des Kontextmenüs.
        /// </summary>
        private static void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled keeps the menu from opening, while the ContextMenu stays
            // assigned.
            e.Handled = true;
        }
    }
}

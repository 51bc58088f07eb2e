using System;
using System.Windows;
using System.Windows.Controls;

namespace BrivoLin.Utils
{
    /// <summary>
    /// Dynamisches Template basierend auf Business-Objekttypen.
    /// </summary>
    public class CommonTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// In dieser Funktion soll das Template geliefert werden.
        /// </summary>
        private Func<object, DependencyObject, DataTemplate> templateSelectionFunc;

        /// <summary>
        /// Erzeugt ein neues Objekt mit einer Funktionreferenz
        /// </summary>
        public CommonTemplateSelector
            (Func<object, DependencyObject, DataTemplate> templateSelFunc)
        {
            // The check at construction means SelectTemplate never calls a null delegate.
            if (templateSelFunc == null)
            {
                throw new ArgumentNullException("templateSelFunc");
            }

            this.templateSelectionFunc = templateSelFunc;
        }

        /// <summary>
        /// Wählt das Template über die übergebene Funktion aus.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null return from the delegate leaves WPF's default template selection in effect.
            return this.templateSelectionFunc(item, container);
        }
    } // CommonTemplateSelector
}

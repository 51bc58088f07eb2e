using BrivoLin.ViewModels.Interfaces;
using BrivoLin.Views.Interfaces;
using System;
using System.Windows;

namespace BrivoLin.Utils
{
    /// <summary>
    /// Helper zur Verbindung zwischen angegebenen IFilterControl und dem DataContext
    /// des Elements.
    /// </summary>
    public class ContentFilterHelper
    {
        public static readonly DependencyProperty StringFilterControlProperty
            = DependencyProperty.RegisterAttached
            (
                "StringFilterControl",
                typeof(IFilterControl<string>),
                typeof(ContentFilterHelper),
                new PropertyMetadata(null, new PropertyChangedCallback(ContentFilterHelper.OnStringFilterSet))
            );

        /// <summary>
        ///   propdoc
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetStringFilterControl
            (DependencyObject obj, IFilterControl<string> value)
        {
            obj.SetValue(StringFilterControlProperty, value);
        }

        /// <summary>
        ///   propdoc
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static IFilterControl<string> GetStringFilterControl
            (DependencyObject obj)
        {
            return (IFilterControl<string>)obj.GetValue(StringFilterControlProperty);
        }

        // Connection with the filter source
        private IFilterControl<string> source;

        // Connection with the items source
        private FrameworkElement target;

        /// <summary>
        /// Erzeugt neuen ContentFilterHelper
        /// </summary>
        /// <param name="filterSource">Steuerelement mit Filterkopplung</param>
        /// <param name="filterTarget">Elementfilter beziehen</param>
        /// <returns>Neue ContentFilterHelper-Instanz</returns>
        private static ContentFilterHelper Create(IFilterControl<string> filterSource, FrameworkElement filterTarget)
        {
            ContentFilterHelper helper = new ContentFilterHelper();

            helper.target = filterTarget;
            helper.source = filterSource;

            // Listen to the filter text changes
            filterSource.FilterConditionChanged += helper.OnFilterConditionChanged;
            // A DataContext set after the filter text already exists still receives the current
            // condition.
            helper.target.DataContextChanged += helper.TargetDataContextChanged;
            return helper;
        }

        /// <summary>
        /// attach-Set-Funktion. Dient zur rudimentären Validierung.
        /// </summary>
        private static void OnStringFilterSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement elem = d as FrameworkElement;

            if (elem == null)
            {
                throw new InvalidOperationException("StringFilterControl attached property must be used with FrameworkElement.");
            }

            IFilterControl<string> filter = e.NewValue as IFilterControl<string>;

            if (filter == null)
            {
                // Clearing the property (null) also throws here, so it cannot be unset.
                throw new InvalidOperationException("Given filter control doesn't implement IFilterControl<string>.");
            }

            Create(filter, elem);
        }

        /// <summary>
        ///   Constructor
        /// </summary>
        public ContentFilterHelper() { }
        #region Aktionen

        /// <summary>
        /// Wird aufgerufen, wenn target.DataContext geändert wird. Kann passieren,
        /// wenn die Platzhalter-DataContexts eingeschoben werden.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TargetDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.target.DataContext != null)
            {
                // Abfrage der Filterbedingungen abholen
                this.HandleConditionChanged(this.source);
            }
        }

        /// <summary>
        /// Wird von FilterControl.FilterText aufgerufen.
        /// Abfrage nur aufrufen, wenn DataContext befüllt ist!
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        private void OnFilterConditionChanged(object s, EventArgs e)
        {
            // Abfrage der Filterbedingungen aktualisieren
            this.HandleConditionChanged(s);
        }

        /// <summary>
        ///   Filterbedingung ist geändert
        /// </summary>
        /// <param name="sender"></param>
        private void HandleConditionChanged(object sender)
        {
            // Elements whose DataContext is not an IFilterableVM<string> are skipped without
            // error.
            IFilterableVM<string> model = this.target.DataContext as IFilterableVM<string>;
            IFilterControl<string> ctrl = sender as IFilterControl<string>;

            if ((model == null) || (ctrl == null))
            {
                return;
            }

            // Update criteria
            model.FilterCondition = ctrl.FilterCondition;
        }
        #endregion

    } // ContentFilterHelper
}

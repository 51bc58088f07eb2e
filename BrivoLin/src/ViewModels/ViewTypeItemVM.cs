using System;

namespace BrivoLin.ViewModels
{
    /// <summary>
    /// Ein ankreuzbarer View-Typ. Id ist das Bit des Typs in der Maske der zuletzt
    /// verwendeten Typen.
    /// </summary>
    public class ViewTypeItemVM : SimpleItemVM
    {
        private bool isChecked;

        public ViewTypeItemVM(string text1, long id, RevitViewType viewType)
            : base(text1, id)
        {
            ViewType = viewType;
        }

        /// <summary>
        /// Wird ausgelöst, wenn IsChecked sich ändert.
        /// </summary>
        public event EventHandler ValueChanged;

        public RevitViewType ViewType { get; private set; }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }

                isChecked = value;
                NotifyPropertyChanged("IsChecked");
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

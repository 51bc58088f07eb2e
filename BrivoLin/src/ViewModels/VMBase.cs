using System.ComponentModel;

namespace BrivoLin.ViewModels
{
    /// <summary>
    /// Basisklasse der ViewModels: meldet geänderte Eigenschaften an die Bindungen.
    /// </summary>
    public class VMBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

using BrivoLin.ViewModels.Utils;
using System.Collections.Generic;
using System.Reflection;

namespace BrivoLin.ViewModels
{
    /// <summary>
    /// Basisklasse für das ViewModel eines Fensters. Die Eigenschaftswerte liegen in einer
    /// Tabelle; Eigenschaften mit [RestorableProperty] behalten ihren zuletzt im Fenster
    /// gesetzten Wert für das nächste Öffnen (solange das Programm läuft).
    /// </summary>
    public class WindowVM : VMBase
    {
        // Last values of restorable properties, keyed by "view-model type.property"
        private static readonly Dictionary<string, object> restorableValues = new Dictionary<string, object>();

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// true, sobald das Fenster geladen ist.
        /// </summary>
        public bool InUse { get; private set; }

        /// <summary>
        /// Wird aufgerufen, wenn das Fenster angezeigt wird: stellt die gemerkten Werte
        /// wieder her, danach ist das ViewModel in Benutzung.
        /// </summary>
        public virtual void OnWindowLoaded()
        {
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                object value;
                if (property.IsDefined(typeof(RestorablePropertyAttribute), true)
                    && restorableValues.TryGetValue(Key(property.Name), out value))
                {
                    SetPropertyValue(property.Name, value);
                }
            }

            InUse = true;
        }

        protected T PropertyValue<T>(string name)
        {
            object value;
            return values.TryGetValue(name, out value) ? (T)value : default(T);
        }

        protected void SetPropertyValue<T>(string name, T value)
        {
            values[name] = value;

            // Only values set while the window is in use are remembered, not the defaults.
            PropertyInfo property = GetType().GetProperty(name);
            if (InUse && property != null && property.IsDefined(typeof(RestorablePropertyAttribute), true))
            {
                restorableValues[Key(name)] = value;
            }

            NotifyPropertyChanged(name);
        }

        private string Key(string name)
        {
            return GetType().FullName + "." + name;
        }
    }
}

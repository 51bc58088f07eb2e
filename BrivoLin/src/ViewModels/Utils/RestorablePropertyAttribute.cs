using System;

namespace BrivoLin.ViewModels.Utils
{
    /// <summary>
    /// Kennzeichnet eine Eigenschaft eines WindowVM, deren Wert beim nächsten Öffnen
    /// des Fensters wiederhergestellt wird.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RestorablePropertyAttribute : Attribute
    {
    }
}

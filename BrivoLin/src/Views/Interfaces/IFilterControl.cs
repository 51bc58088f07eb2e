using System;

namespace BrivoLin.Views.Interfaces
{
    /// <summary>
    /// Steuerelement, das eine Filterbedingung liefert und deren Änderung meldet.
    /// </summary>
    public interface IFilterControl<T>
    {
        T FilterCondition { get; }

        event EventHandler FilterConditionChanged;
    }
}

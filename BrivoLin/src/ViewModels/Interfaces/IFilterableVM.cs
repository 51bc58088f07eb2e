namespace BrivoLin.ViewModels.Interfaces
{
    /// <summary>
    /// ViewModel, dessen Inhalt nach einer Bedingung gefiltert wird.
    /// </summary>
    public interface IFilterableVM<T>
    {
        T FilterCondition { set; }
    }
}

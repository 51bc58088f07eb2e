namespace BrivoLin.SimpleServices
{
    /// <summary>
    /// Ein Service, der unter einem Bezeichner bei einem ServiceProvider registriert wird.
    /// </summary>
    public interface IService
    {
        bool CanExecute(object context);

        object Execute(object context);
    }
}

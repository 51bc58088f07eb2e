namespace BrivoLin.Utils.Interfaces
{
    /// <summary>
    /// Prüft einen Wert und liefert bei einem Fehler die Meldung.
    /// </summary>
    public interface IValidationRule<T>
    {
        bool Validate(T val, out string error);
    }
}

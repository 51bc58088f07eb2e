using System;

namespace BrivoLin.SimpleServices
{
    /// <summary>
    /// Diese Klasse kapselt Header- und Handlerinformationen zu
    /// einem bestimmten Service zur Verwendung bei einem ServiceProvider.
    /// </summary>
    /// <typeparam name="TInput">Eingabetyp für Service</typeparam>
    /// <typeparam name="TOutput">Ausgabetyp der Funktion</typeparam>
    /// <typeparam name="TCondInput">Eingabetyp des Condpfn</typeparam>
    public class RelayService<TInput, TOutput, TCondInput>
        : IService
    {
        private readonly Func<TInput, TOutput> execute;
        private readonly Predicate<TCondInput> canExecute;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="execute">Kapselt den Service; darf nicht null sein</param>
        /// <param name="canExecute">Fragt, ob Execute ausgeführt werden kann.</param>
        public RelayService(Func<TInput, TOutput> execute, Predicate<TCondInput> canExecute = null)
        {
            if (execute == null)
            {
                // The check rejects null at construction, so Execute never has to deal with a
                // missing delegate.
                throw new ArgumentException("execute is null");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Prüft, ob der Service ausgeführt werden kann. Falls keine Condpfn
        /// angegeben wird, wird immer true zurückgeliefert.
        /// </summary>
        /// <param name="context">Wird in die entsprechende Pfn umgecastet</param>
        /// <returns>false wenn der Service nicht aufgerufen werden kann</returns>
        public bool CanExecute(object context)
        {
            if (canExecute == null)
            {
                return true;
            }

            // Casting the context throws InvalidCastException when the type does not match; a null
            // context passes only for reference or nullable types.
            return canExecute((TCondInput)context);
        }

        /// <summary>
        /// Führt den registrierte Service aus. Es wird ein
        /// entsprechender Cast auf den Parametertyp durchgeführt.
        /// </summary>
        /// <param name="context">Wird in die entsprechende Pfn umgecastet</param>
        /// <returns>Ergebnis der Funktion</returns>
        public object Execute(object context)
        {
            // The result is boxed to object; callers must cast it back to TOutput.
            return execute((TInput)context);
        }
    }
}

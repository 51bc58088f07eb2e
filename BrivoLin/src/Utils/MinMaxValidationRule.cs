using BrivoLin.Utils.Interfaces;
using System;

namespace BrivoLin.Utils
{
    /// <summary>
    /// Sehr einfache Validierungs- klasse bzw. im Grunde nur eine Bereichsprüfung
    /// für einfache Numerik.
    /// </summary>
    public class MinMaxValidationRule : IValidationRule<double>
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="min">Minimalwert für Validierung</param>
        /// <param name="max">Maximalwert für die Validierung</param>
        public MinMaxValidationRule(double min, double max = double.MaxValue)
        {
            // Equal bounds are allowed and turn the rule into an exact-value check (MinMaxEquals).
            if (min > max)
            {
                throw new ArgumentException("Min value must be smaller or equal than max");
            }

            Min = min;
            Max = max;
        }         

        /// <summary>
        /// Untergrenze
        /// </summary>
        public double Min { get; private set; }

        /// <summary>
        /// Obergrenze
        /// </summary>
        public double Max { get; private set; }

        /// <summary>
        /// true, falls eine Obergrenze definiert wurde
        /// </summary>
        public bool MaxDefined
        {
            get
            {
                // Verwende eine Fehlertoleranz von 0.00001
                return Math.Abs(double.MaxValue - Max) > 0.00001;
            }
        }

        /// <summary>
        /// true, falls Min bzw. Max den gleichen Wert haben
        /// </summary>
        public bool MinMaxEquals
        {
            get
            {
                // Verwende eine Fehlertoleranz von 0.00001
                return Math.Abs(Max - Min) < 0.00001;
            }
        }

        /// <summary>
        /// Validierung für den double-Wert.
        /// </summary>
        /// <param name="val">Zu validierender Wert</param>
        /// <returns>true falls der Wert sich innerhalb der Bereichsgrenzen befindet</returns>
        public virtual bool Validate(double val, out string error)
        {
            error = string.Empty;

            if (!this.CheckValue(val))
            {
                error = this.ErrorMessage();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Generiert die Fehlermeldung zur Fehlerverwendung.
        /// </summary>
        /// <returns></returns>
        protected virtual string ErrorMessage()
        {
            if (MinMaxEquals)
            {
                // Exact-value case: the message shows only the single allowed value.
                return string.Format("{0}", Min);
            }

            if (MaxDefined)
            {
                return string.Format("{0} ... {1}", Min, Max);
            }

            return string.Format("{0} ...", Min);
        }

        /// <summary>
        /// Sehr einfache Validierung.
        /// </summary>
        private bool CheckValue(double val)
        {
            // Verwende eine Fehlertoleranz von 0.00001
            if (Min - val > 0.00001)
            {
                return false;
            }

            if (MaxDefined && (val - Max > 0.00001))
            {
                return false;
            }

            if (MinMaxEquals && (Math.Abs(val - Min) > 0.00001))
            {
                return false;
            }

            return true;
        }
    }
}

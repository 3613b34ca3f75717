/*
 * Holds the latest input, output and operator signal levels of one abonent, and raises Event when
 * a new reading differs from the stored one.
 */
using System;

namespace NorraTo.Domain.Models
{
    public class Signal
    {
        public Abonent Abonent { get; private set; }
        /// <summary>
        /// Уровень входящего сигнала
        /// </summary>
        public double? In { get; private set; }
        /// <summary>
        /// Уровень выходящего сигнала
        /// </summary>
        public double? Out { get; private set; }
        /// <summary>
        /// These flags are set independently of whether In and Out are null; nothing here ties them
        /// together.
        /// </summary>
        public bool HasIn { get; private set; }
        public bool HasOut { get; private set; }
        /// <summary>
        /// Исходящий из плагина оператора уровень сигнала
        /// </summary>
        public double? OperatorIn { get; private set; }

        public EventHandlerWithAccumulation<Signal, EventArgs> Event { get; private set; }

        /// <summary>
        /// Throws on a null abonent. The signal stays bound to that abonent, since only the
        /// constructor sets it.
        /// </summary>
        public Signal(Abonent abonent)
        {
            Event = new EventHandlerWithAccumulation<Signal, EventArgs>(this);
            Abonent = abonent ?? throw new ArgumentNullException(nameof(abonent));
        }

        public void SetSignalLevels(double? inLevel, double? outLevel, bool hasIn, bool hasOut, double? inOperatorLevel)
        {
            // All five values are stored together, and one Event is raised if any of them differs.
            // Lifted nullable comparison treats null as different from 0, so going from no reading
            // to 0.0 raises Event.
            if (inLevel != In || outLevel != Out || hasIn != HasIn || hasOut != HasOut || inOperatorLevel != OperatorIn)
            {
                In = inLevel;
                Out = outLevel;
                HasIn = hasIn;
                HasOut = hasOut;
                OperatorIn = inOperatorLevel;
                Event?.Raise(EventArgs.Empty);
            }
        }
    }
}

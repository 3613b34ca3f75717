using System;
using NorraTo.Wpf.ViewModels;

namespace NorraTo.Infrastructure.Executes.Monitorings.Queries.GetMonitoringList
{
    /// <summary>
    /// Модель представления полосы уровня сигнала (MonitoringProgressBar хранит её в Tag).
    /// </summary>
    public class ViewModel : ViewModelBase
    {
        private string _signalType;
        /// <summary>
        /// Подпись полосы.
        /// </summary>
        public string SignalType
        {
            get => _signalType;
            set => SetProperty(ref _signalType, value);
        }

        private double? _value;
        /// <summary>
        /// Уровень сигнала.
        /// </summary>
        public double? Value
        {
            get => _value;
            set
            {
                // A null level empties the bar. A non-null level does not update Percent;
                // ReCalculate has to be called for that.
                SetProperty(ref _value, value);
                if (!value.HasValue)
                {
                    Percent = 0;
                }
            }
        }

        private double _percent;
        /// <summary>
        /// Заполнение полосы, 0..100.
        /// </summary>
        public double Percent
        {
            get => _percent;
            set => SetProperty(ref _percent, value);
        }

        /// <summary>
        /// Пересчитывает заполнение полосы по уровню в диапазоне min..max.
        /// </summary>
        public void ReCalculate(double min, double max, double value)
        {
            // Clamped to 0..100; a range with max <= min gives 0. Example: min -40, max 12, value
            // -14 gives 26*100/52 = 50.
            Percent = max > min ? Math.Max(0, Math.Min(100, (value - min) * 100 / (max - min))) : 0;
        }
    }
}

using System;

namespace NorraTo.Application.Services.AbonentSignalMonitoring
{
	public class SignalLevelHelper
	{
		private const double MIN_SIGNAL_LEVEL = -100.0;

		/// <summary>
		/// Расчитывает новое значение сигнала
		/// </summary>
		/// <param name="current">Текущее значение сигнала null - нет сигнала</param>
		/// <param name="received">Полученное значение сигнала null - нет сигнала</param>
		/// <param name="fade">Коэффициент затухания сигнала</param>
		/// <returns>Новое значение сигнала null - нет сигнала</returns>
		public static double? GetNewSignalValue( double? current, double? received, double fade )
		{
			double value;
			//Если сейчас нет сигнала
			if ( current == null )
			{
				//и сигнала нет даже в полученном
				if ( received == null )
				{
					//Его нет и нового
					return null;
				}

				//Бал сигнал - берем его значение как значение без затухания
				value = received.Value;
			}
			else
			{
				//Если сигнал был
				//Рассчитываем его уменьшение на коэффициент затухания
				value = Math.Max( received ?? MIN_SIGNAL_LEVEL, current.Value - fade );
			}

			//Результирующее значение для вывода
			return value <= MIN_SIGNAL_LEVEL ? (double?)null : value;
		}
	}
}

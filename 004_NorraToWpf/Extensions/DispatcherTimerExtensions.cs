/*
 * Stops and starts a DispatcherTimer so that its full interval is counted again.
 */
using System.Windows.Threading;

namespace NorraTo.Wpf.Extensions
{
    public static class DispatcherTimerExtensions
    {
        /// <summary>
        /// Перезапускает отсчёт интервала таймера.
        /// </summary>
        public static void Restart(this DispatcherTimer timer)
        {
            timer.Stop();
            timer.Start();
        }
    }
}

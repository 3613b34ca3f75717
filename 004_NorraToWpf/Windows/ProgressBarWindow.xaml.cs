/*
 * Runs ExecuteAction on a thread-pool task when the window loads, then closes the window when the
 * task ends and shows an error box if the task faulted. While open, it dims the main window
 * through ShowBlackout, which Window_Closing undoes. ProgressTitle and ExecuteAction must be set
 * before the window loads.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace NorraTo.Wpf.Windows
{
    /// <summary>
    /// Логика взаимодействия для ProgressBarWindow.xaml
    /// </summary>
    public partial class ProgressBarWindow : Window
    {
        object _syncObject = new object();
        private double _progressValue;

        public string ProgressTitle { get; set; }

        /// <summary>
        /// Writes straight to the progress bar control, so set it on the UI thread.
        /// </summary>
        public double ProgressMin
        {
            get { return Progress.Minimum; }
            set { Progress.Minimum = value; }
        }

        public double ProgressMax
        {
            get { return Progress.Maximum; }
            set { Progress.Maximum = value; }
        }

        public double ProgressValue
        {
            get
            {
                lock (_syncObject)
                    return _progressValue;
            }

            set
            {
                lock (_syncObject)
                {
                    _progressValue = value;
                    // The queued delegate reads the field when it runs on the UI thread, so rapid
                    // updates from the worker show the latest value rather than each one.
                    Progress.Dispatcher.BeginInvoke(new Action(() => Progress.Value = _progressValue));
                }
            }
        }

        public Action ExecuteAction { get; set; }

        public ProgressBarWindow()
        {
            InitializeComponent();
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            if (Owner is MainWindow mainWindow)
                mainWindow.ShowBlackout();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = $" {SystemSettings.AppName} - {ProgressTitle}";

            Task.Run(() =>
                    {
                        if (ExecuteAction != null)
                            ExecuteAction();
                    })
                .ContinueWith(x =>
                {
                    Close();
                    if (x.IsFaulted)
                        MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Owner is MainWindow mainWindow)
                mainWindow.HideBlackout();
        }
    }
}

/*
 * Shows a short on-screen notice when a monitored item's input or output gain changes, and shrinks
 * its progress-bar block when the scroll viewport gets tight. Both gain properties bind two-way by
 * default and share one change callback. That callback routes each change to ShowPopup together
 * with the property's name. ShowPopup writes the message, makes the border visible and restarts a
 * two-second DispatcherTimer that hides it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NorraTo.Wpf.ViewModels;
using NorraTo.Wpf.Converters;
using System.Globalization;

namespace NorraTo.Wpf.Controls.MonitoringControl
{
    /// <summary>
    /// Логика взаимодействия для MonitoringExtendedItemControl.xaml
    /// </summary>
    public partial class MonitoringExtendedItemControl : UserControl
    {
        public static readonly DependencyProperty InGainValueProperty =
            DependencyProperty.Register("InGainValue", typeof(double?), typeof(MonitoringExtendedItemControl),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(DataContextChangeCallback))
                {
                    BindsTwoWayByDefault = true
                });

        public static readonly DependencyProperty OutGainValueProperty =
            DependencyProperty.Register("OutGainValue", typeof(double?), typeof(MonitoringExtendedItemControl),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(DataContextChangeCallback))
                {
                    BindsTwoWayByDefault = true
                });

        public double? InGainValue
        {
            get { return (double?)GetValue(InGainValueProperty); }
            set { SetValue(InGainValueProperty, value); }
        }

        public double? OutGainValue
        {
            get { return (double?)GetValue(OutGainValueProperty); }
            set { SetValue(OutGainValueProperty, value); }
        }

        private static void DataContextChangeCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // A change from null or to null shows nothing, so the first value a binding delivers
            // and a cleared value stay silent. A non-null boxed double? unboxes directly to
            // double.
            if (e.OldValue == null || e.NewValue == null)
                return;
            (obj as MonitoringExtendedItemControl).ShowPopup(e.Property.Name, (double)e.NewValue);
        }

        private DispatcherTimer _timer = null;

        /// <summary>
        /// These limits are only compared against the value to extend the message text. Values
        /// outside them are not clamped here.
        /// </summary>
        private double _minValue = -40;
        private double _maxValue = 12;

        public MonitoringExtendedItemControl()
        {
            InitializeComponent();
        }

        private void ShowPopup(string name, double value)
        {
            string valueName;
            switch (name)
            {
                case "InGainValue":
                    valueName = "Уровень входного сигнала установлен";
                    break;
                case "OutGainValue":
                    valueName = "Уровень выходного сигнала установлен";
                    break;
                default:
                    return;
            }
            // The comparison is exact: -40 appends the minimum note, while -39.9 gets only the
            // base text.
            if (value == _minValue)
                valueName += $" в минимальное значение ({_minValue})";
            if (value == _maxValue)
                valueName += $" в максимальное значение ({_maxValue})";

            // Stopping the previous timer keeps its pending tick from hiding the new message
            // before the new message's own two seconds pass.
            _timer?.Stop();
            MessageText.Text = valueName;
            MessageBorder.Visibility = Visibility.Visible;
            _timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(2) };
            _timer.Tick += (o, e) =>
            {
                _timer.Stop();
                MessageBorder.Visibility = Visibility.Hidden;
            };
            _timer.Start();
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scroller = sender as ScrollViewer;
            if (scroller != null)
            {
                HeightRecalculateConverter heightRecalculateConverter = (HeightRecalculateConverter)this.TryFindResource("HeightRecalculateConverter");
                // Acts only when the converter resource exists, the block is taller than the
                // minimum, and the viewport height minus this control's height is below that
                // minimum. In that case the scrollbar is hidden, and the grid and bars shrink by
                // HeightConnectedGroup.
                if (heightRecalculateConverter != null && progressBarsBlock.ActualHeight > Dimensions.MinHeightProgressBarBlock &&
                    scroller.ViewportHeight - this.ActualHeight < Dimensions.MinHeightProgressBarBlock)
                {
                    scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    double fullHeight = progressBarsBlock.ActualHeight - Dimensions.HeightConnectedGroup;

                    mainExtendedItemGrid.Height -= Dimensions.HeightConnectedGroup;
                    // The converter receives the reduced height, parameter 8 and the invariant
                    // culture. Its result sets the RX and TX bars, while the numbers bar takes the
                    // reduced height unchanged.
                    var height = heightRecalculateConverter.Convert(fullHeight, typeof(double), 8, CultureInfo.InvariantCulture);
                    progressBarBlockRX.Height = (double)height;
                    progressBarBlockNumbersBar.Height = fullHeight;
                    progressBarBlockTX.Height = (double)height;
                }
            }
        }
    }
}

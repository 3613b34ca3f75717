/*
 * Displays a monitored value as a progress bar by forwarding the control's bound properties to a
 * view model kept in its Tag. The constructor creates that view model and stores it in Tag, where
 * the static property callbacks look for it. Changes to Value, MinValue or MaxValue all run one
 * shared callback. That callback copies Value to the view model and asks it to recalculate only
 * once all three are set. Changes to StringTypeValue copy the text to the view model's SignalType.
 */
using NorraTo.Infrastructure.Executes.Monitorings.Queries.GetMonitoringList;
using System.Windows;
using System.Windows.Controls;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// MonitoringProgressBar.xaml の相互作用ロジック
    /// </summary>
    public partial class MonitoringProgressBar : UserControl
    {
        /// <summary>
        /// Value binds two-way by default, so a binding with no explicit Mode writes changes back
        /// through it; its change callback is shared with MinValue and MaxValue.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                nameof(Value),
                typeof(double?),
                typeof(MonitoringProgressBar),
                new FrameworkPropertyMetadata(DataContextChangeCallback) { BindsTwoWayByDefault = true }
                );
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register(
                nameof(MinValue),
                typeof(double?),
                typeof(MonitoringProgressBar),
                new PropertyMetadata(DataContextChangeCallback)
                );
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register(
                nameof(MaxValue),
                typeof(double?),
                typeof(MonitoringProgressBar),
                new PropertyMetadata(DataContextChangeCallback)
                );
        public static readonly DependencyProperty StringTypeValueProperty =
            DependencyProperty.Register(
                nameof(StringTypeValue),
                typeof(string),
                typeof(MonitoringProgressBar),
                new PropertyMetadata((d, e) =>
                {
                    // The cast relies on the constructor having put a ViewModel in Tag; the string
                    // is passed through unchanged, including null.
                    var control = d as MonitoringProgressBar;
                    (control.Tag as ViewModel).SignalType = control.StringTypeValue;
                })
                );

        /// <summary>
        /// 値
        /// </summary>
        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        /// <summary>
        /// 最小値
        /// </summary>
        public double? MinValue
        {
            get => (double?)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }
        /// <summary>
        /// 最大値
        /// </summary>
        public double? MaxValue
        {
            get => (double?)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }
        /// <summary>
        /// 表示用文字列表現
        /// </summary>
        public string StringTypeValue
        {
            get => (string)GetValue(StringTypeValueProperty);
            set => SetValue(StringTypeValueProperty, value);
        }

        /// <summary>
        /// バインド値変更に伴う各プロパティの再計算
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void DataContextChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MonitoringProgressBar control = d as MonitoringProgressBar;
            var vm = control.Tag as ViewModel;
            // Value is copied before any check on every change, so the view model also receives a
            // null Value even when recalculation is skipped.
            vm.Value = control.Value;
            // Recalculation needs all three numbers: with MinValue 0, MaxValue 100 and Value 25 it
            // calls ReCalculate(0, 100, 25), but if any of them is null, only the copy above
            // happens.
            if (control.Value.HasValue)
            {
                if (control.MinValue.HasValue)
                {
                    if (control.MaxValue.HasValue)
                        vm.ReCalculate(control.MinValue.Value, control.MaxValue.Value, control.Value.Value);
                }
            }
        }
        /// <summary>
        /// View Model
        /// </summary>
        protected ViewModel ViewModel { set; get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MonitoringProgressBar()
        {
            InitializeComponent();

            ViewModel = new ViewModel();
            // Tag is the only place the static callbacks can reach this instance's view model, so
            // it must keep holding this object.
            Tag = ViewModel;
        }
    }
}

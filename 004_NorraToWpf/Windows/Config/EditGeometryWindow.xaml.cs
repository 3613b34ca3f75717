/*
 * Drives a geometry dialog for column, row and item counts, with the given GeometryBaseVM as its
 * DataContext. The constructor subscribes to the view model's per-field error events and
 * OnFinished. It also subscribes to the recreate events of the ConfigMatrixControl found in the
 * owner window, then darkens the owner. Error handlers turn the matching hint and textbox red, and
 * the SelectionChanged handlers restore them. While the matrix is being recreated the dialog is
 * hidden, and it reappears afterward. Window_Closing removes every subscription, runs
 * CancelCommand and clears the owner's blackout.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NorraTo.Wpf.Controls;
using NorraTo.Wpf.ViewModels;
using NorraTo.Wpf.ViewModels.ConfigMatrix;

namespace NorraTo.Wpf
{
    public partial class EditGeometryWindow : Window
    {
        public GeometryBaseVM GeometryVM;
        /// <summary>
        /// Gray hint brush, set at start and restored when a field's error state is cleared, so the
        /// initial and reset colors always match.
        /// </summary>
        private Brush _colorInfoMessage;
        private ConfigMatrixControl configMatrix;

        public EditGeometryWindow(GeometryBaseVM geometryVM)
        {
            InitializeComponent();

            _colorInfoMessage = Brushes.Gray;

            InfoAboutColCount.Foreground = _colorInfoMessage;
            InfoAboutItemCount.Foreground = _colorInfoMessage;
            InfoAboutRowCount.Foreground = _colorInfoMessage;

            GeometryVM = geometryVM;

            var app = System.Windows.Application.Current;
            // The owner is the single active window: SingleOrDefault gives null when none is
            // active and throws when more than one is. The constructor later casts this owner to
            // OperatorWindow, so the active window must be one.
            this.Owner = app.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);

            //если это не GeometryMonitoringVM, скрываем поля мониторинга
            if (!(geometryVM is GeometryMonitoringVM))
            {
                // Only a GeometryMonitoringVM shows the monitoring mode and alias rows; without
                // them the window is 50 units shorter (300 instead of 350).
                MonitoringModeLabel.Visibility = Visibility.Collapsed;
                MonitoringModeButtons.Visibility = Visibility.Collapsed;
                MonitoringAliasLabel.Visibility = Visibility.Collapsed;
                MonitoringAliasTextbox.Visibility = Visibility.Collapsed;
                this.Height = 300;
            }
            else
            {
                this.Height = 350;
            }

            // When no ConfigMatrixControl named "ConfigMatrix" is found, configMatrix stays null
            // and the dialog is not hidden during matrix recreation.
            configMatrix = ControlFinder.FindVisualChild<ConfigMatrixControl>(this.Owner, "ConfigMatrix");
            if (configMatrix != null)
            {
                configMatrix.OnMatrixRecreateStarted += applyStarted;
                configMatrix.OnMatrixRecreateFinished += applyFinished;
            }

            // Each error event colors its own field only; OnFinished closes the dialog, which goes
            // through Window_Closing.
            GeometryVM.OnRowsError += ShowRowsErrorMessage;
            GeometryVM.OnColumnsError += ShowColumnsErrorMessage;
            GeometryVM.OnItemCountError += ShowItemsErrorMessage;
            GeometryVM.OnFinished += finished;
            this.DataContext = GeometryVM;

            if (geometryVM is GeometryMatrixVM)
                Title = " " + SystemSettings.AppName + " - Параметры коммутационного поля";
            else
                Title = " " + SystemSettings.AppName + " - Параметры контрольного поля";

            ((OperatorWindow)this.Owner).ShowBlackout();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ColCountText.Focus();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removes the handlers added in the constructor so later view model events no longer
            // reach this closed window.
            GeometryVM.OnRowsError -= ShowRowsErrorMessage;
            GeometryVM.OnColumnsError -= ShowColumnsErrorMessage;
            GeometryVM.OnItemCountError -= ShowItemsErrorMessage;
            GeometryVM.OnFinished -= finished;

            if (configMatrix != null)
            {
                configMatrix.OnMatrixRecreateStarted -= applyStarted;
                configMatrix.OnMatrixRecreateFinished -= applyFinished;
            }

            // Runs on every close, including the close raised by OnFinished.
            GeometryVM.CancelCommand.Execute(null);

            ((OperatorWindow)this.Owner).HideBlackout();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Focus moves to the button before the command runs, so a binding that updates on
                // lost focus pushes the typed value first.
                case Key.Return:
                    SaveBtn.Focus();
                    GeometryVM.SaveCommand.Execute(null);
                    break;

                case Key.Escape:
                    CancelBtn.Focus();
                    GeometryVM.CancelCommand.Execute(null);
                    break;
            }
        }

        /// <summary>
        /// The message text is ignored; only the hint and border turn red.
        /// </summary>
        private void ShowRowsErrorMessage(string errorMessage)
        {
            InfoAboutRowCount.Foreground = Brushes.Red;
            RowCountText.BorderBrush = Brushes.Red;
        }

        private void ShowColumnsErrorMessage(string errorMessage)
        {
            InfoAboutColCount.Foreground = Brushes.Red;
            ColCountText.BorderBrush = Brushes.Red;
        }

        private void ShowItemsErrorMessage(string errorMessage)
        {
            InfoAboutItemCount.Foreground = Brushes.Red;
            ItemCountText.BorderBrush = Brushes.Red;
        }

        private void ShowCommonErrorMessage(string errorMessage)
        {
            MessageBox.Show(
                errorMessage,
                NorraTo.Wpf.SystemSettings.AppName,
                MessageBoxButton.OK,
                MessageBoxImage.Error
            );
        }

        /// <summary>
        /// Any caret or selection change in the field counts as editing and restores the gray hint
        /// and default border.
        /// </summary>
        private void RowCount_SelectionChanged(object sender, RoutedEventArgs e)
        {
            InfoAboutRowCount.Foreground = _colorInfoMessage;
            RowCountText.ClearValue(TextBox.BorderBrushProperty);
        }

        private void ColCount_SelectionChanged(object sender, RoutedEventArgs e)
        {
            InfoAboutColCount.Foreground = _colorInfoMessage;
            ColCountText.ClearValue(TextBox.BorderBrushProperty);
        }

        private void ItemCount_SelectionChanged(object sender, RoutedEventArgs e)
        {
            InfoAboutItemCount.Foreground = _colorInfoMessage;
            ItemCountText.ClearValue(TextBox.BorderBrushProperty);
        }

        /// <summary>
        /// Selecting all text on focus lets a new number replace the old one.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb;
            if ((tb = sender as TextBox) != null)
                tb.SelectAll();
        }

        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Hidden, not closed, so the subscriptions stay in place and applyFinished can show the
        /// same instance again.
        /// </summary>
        private void applyStarted()
        {
            this.Hide();
        }

        private void applyFinished()
        {
            this.Show();
        }

        private void finished()
        {
            this.Close();
        }
    }
}

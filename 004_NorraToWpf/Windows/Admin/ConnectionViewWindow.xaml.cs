/*
 * A dialog listing active connections in a grid whose abonent columns are built at run time.
 * CheckCustomColumns finds, among the visible connections, the largest name dictionary and the
 * largest id dictionary, and uses their keys as column headers. It runs once in the constructor
 * and again whenever the view model raises CheckColums. The owner blackout works the same way as
 * in the other admin dialogs.
 */
using NorraTo.Infrastructure;
using NorraTo.Wpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NorraTo.Wpf
{
    public partial class ConnectionViewWindow: Window
    {
        private ConnectionsVM _vm;

        public ConnectionViewWindow(ConnectionsVM vm)
        {
            InitializeComponent();

            _vm = vm;

            this.Title = " " + SystemSettings.AppName + " - Активные соединения";
            this.DataContext = _vm;
            this.Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            if (Owner is MainWindow)
                ((MainWindow) Owner).ShowBlackout();

            // Rebuilding on every CheckColums event keeps the columns in step with the connections
            // the view model exposes.
            _vm.CheckColums += () => CheckCustomColumns();
            CheckCustomColumns();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Owner is MainWindow)
                ((MainWindow) Owner).HideBlackout();
        }

        /// <summary>
        /// The button must already have a ContextMenu. The menu is enabled and opened directly
        /// below the button.
        /// </summary>
        private void ShowContextMenu(Button button)
        {
            button.ContextMenu.IsEnabled = true;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            ShowContextMenu(sender as Button);
        }

        private void CheckCustomColumns()
        {
            // Earlier custom columns are recognised only by a header containing "Абонент", and
            // each header must be a string for this cast. Dictionary keys that lack that word
            // would produce columns that are never removed on a later rebuild.
            var old_custom_columns = ActiveConnectionItems.Columns.Where(x => ((string) x.Header).Contains("Абонент")).ToList();
            var old_custom_columns_count = old_custom_columns.Count();

            var headers_abonent_names = new Dictionary<string, string>();
            var headers_abonent_ids = new Dictionary<string, string>();

            // On equal sizes the earlier connection's dictionary is kept.
            foreach (var connection in _vm.VisibleActiveConnections)
            {
                if (connection.AbonenNameColumns.Count > headers_abonent_names.Count)
                    headers_abonent_names = connection.AbonenNameColumns;

                if (connection.AbonenIdColumns.Count > headers_abonent_ids.Count)
                    headers_abonent_ids = connection.AbonenIdColumns;
            }

            // The rebuild is skipped when only the total count matches. For example, 3 existing
            // columns against 2 names plus 1 id changes nothing, even if the keys differ.
            if (old_custom_columns_count == headers_abonent_names.Count + headers_abonent_ids.Count)
                return;

            foreach (var column in old_custom_columns)
                ActiveConnectionItems.Columns.Remove(column);

            // Name columns are inserted from index 1, after the first column, in dictionary order.
            // Id columns are appended at the end, each bound through an indexer path on its key.
            int i = 1;
            foreach (var header in headers_abonent_names)
                ActiveConnectionItems.Columns.Insert(i++, new DataGridTextColumn() { Binding = new System.Windows.Data.Binding(string.Format("AbonenNameColumns[{0}]", header.Key)), Header = header.Key });

            foreach (var header in headers_abonent_ids)
                ActiveConnectionItems.Columns.Add(new DataGridTextColumn() { Binding = new System.Windows.Data.Binding(string.Format("AbonenIdColumns[{0}]", header.Key)), Header = header.Key });
        }
    }
}

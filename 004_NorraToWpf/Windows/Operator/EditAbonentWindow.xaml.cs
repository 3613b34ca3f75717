/*
 * Edit dialog for a matrix item's alias. The text box starts with the given value, Enter passes
 * its text to the item's save command, Escape runs the cancel command, and the item's
 * OnEditFinished event closes the window. Handlers attached in the constructor are detached in
 * Window_Closed, so the item no longer references the closed window.
 */
using NorraTo.Wpf.ViewModels.Operator;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorraTo.Wpf.Windows.Operator
{
    /// <summary>
    /// Логика взаимодействия для EditAbonentWindow.xaml
    /// </summary>
    public partial class EditAbonentWindow : Window
    {
        public MatrixItemVM ItemVM { get; set; }

        public EditAbonentWindow(string title, string value, MatrixItemVM item)
        {
            InitializeComponent();
            Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            Title = $" {SystemSettings.AppName} - Редактирование {item.Name}";
            if (!string.IsNullOrEmpty(item.GroupName))
                Title += $" ({item.GroupName})";

            ItemVM = item;
            DataContext = item;
            ItemVM.OnEditFinished += Close;
            AliasTextBox.Text = value;
            // The focus handler is attached before the box is focused, so the initial focus also
            // selects the whole text, ready to be typed over.
            AliasTextBox.GotFocus += OnFocus;
            AliasTextBox.Focus();
            TitleLabel.Content = title;
        }

        private void OnFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
                textBox.SelectAll();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch(e.Key)
            {
                case Key.Return:
                    ItemVM.SaveCommand.Execute(AliasTextBox.Text);
                    break;

                case Key.Escape:
                    ItemVM.CancelCommand.Execute(null);
                    break;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ItemVM.OnEditFinished -= Close;
            AliasTextBox.GotFocus -= OnFocus;
        }
    }
}

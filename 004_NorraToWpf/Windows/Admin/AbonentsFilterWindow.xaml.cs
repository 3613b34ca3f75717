/*
 * A modal dialog where the user picks abonents from the view model's AbonentItems list. The
 * constructor sets the title and data binding, and makes the currently active window the owner. If
 * that owner is a MainWindow it is dimmed, and Window_Closing undims it. Callers may first preset
 * SelectedAbonents, remove entries with HideAbonents, enable master choice and set CheckOnClose.
 * After the dialog closes with OK they read SelectedAbonents and MainAbonent.
 */
using NorraTo.Wpf.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NorraTo.Domain.Models;
using System.Collections.Generic;

namespace NorraTo.Wpf
{
    public partial class AbonentsFilterWindow: Window
    {
        private readonly AbonentsFilterVM _vm;

        public AbonentsFilterWindow(AbonentsFilterVM vm)
        {
            InitializeComponent();

            _vm = vm;

            this.Title = " " + SystemSettings.AppName + " - Aбоненты";
            this.DataContext = _vm;
            // If no window is active, Owner is null and no blackout is shown.
            this.Owner = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            if (Owner is MainWindow)
                ((MainWindow) Owner).ShowBlackout();

            // The master column starts hidden and only SelectMasterAbonent makes it visible.
            MasterAbonentColumn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Called with this window when OK is pressed. Returning false keeps the dialog open, and a
        /// null value means no check is made.
        /// </summary>
        public Predicate<object> CheckOnClose;

        public List<Abonent> SelectedAbonents
        {
            get
            {
                return _vm.AbonentItems.Where(x => x.Selected).Select(y => y.Abonent).ToList();
            }
            set
            {
                var abonents = value;

                // A null or empty list leaves the current selection untouched instead of clearing
                // it.
                if (abonents == null || abonents.Count == 0)
                    return;

                foreach (var item in _vm.AbonentItems)
                    item.Selected = abonents.Exists(x => x.Id == item.Abonent.Id);
            }
        }

        /// <summary>
        /// The first item flagged as master, or null when none is.
        /// </summary>
        public Abonent MainAbonent => _vm.AbonentItems.Where(x => x.MasterSelected).Select(y => y.Abonent).FirstOrDefault();

        public void HideAbonents(IEnumerable<Abonent> abonents)
        {
            foreach (var abonent in abonents)
            {
                var visible = _vm.AbonentItems.FirstOrDefault(x => x.Abonent.Id == abonent.Id);
                if (visible != null)
                    _vm.AbonentItems.Remove(visible);
            }

            // Order numbers are renumbered from 1 after removals. For example, removing the second
            // of three items leaves numbers 1 and 2.
            for (var i = 0; i < _vm.AbonentItems.Count; i++)
                _vm.AbonentItems[i].OrderNumber = i + 1;

            // Every passed abonent goes into HiddenAbonents with order number 0, even one that was
            // not found among the visible items. The sequence is enumerated a second time here.
            _vm.HiddenAbonents.AddRange(abonents.Select(x => new AbonentView(x, 0)));
        }

        public void SelectMasterAbonent(bool select_master_abonent)
        {
            MasterAbonentColumn.Visibility = select_master_abonent ? Visibility.Visible : Visibility.Hidden;
            _vm.CanSelectMasterAbonent = select_master_abonent;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Owner is MainWindow)
                ((MainWindow) Owner).HideBlackout();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (CheckOnClose != null && !CheckOnClose(this))
                return;

            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// When one item is checked as master, the flag is cleared on any other item that still
        /// holds it. That item is then replaced at its index by a new AbonentView built from it.
        /// </summary>
        private void OnMasterChecked(object sender, RoutedEventArgs e)
        {
            var radio = sender as CheckBox;
            if (radio == null)
                return;

            var abonentView = radio.DataContext as AbonentView;
            if (abonentView == null)
                return;

            var oldMasterAbonent = _vm.AbonentItems.FirstOrDefault(x => x.Abonent.Id != abonentView.Abonent.Id && x.MasterSelected);
            // If there is no other master, there is nothing to clear.
            if (oldMasterAbonent == null)
                return;

            oldMasterAbonent.MasterSelected = false;

            var i = _vm.AbonentItems.IndexOf(oldMasterAbonent);
            _vm.AbonentItems[i] = new AbonentView(oldMasterAbonent);
        }
    }
}

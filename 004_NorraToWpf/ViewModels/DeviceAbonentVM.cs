/*
 * Holds an editable copy of one abonent's fields for the device properties window. The constructor
 * subscribes to the abonent's Changed event and copies the current values. Later store updates
 * therefore replace the copy, including any edits not yet saved. Close must be called to
 * unsubscribe, otherwise the abonent keeps referencing this object.
 */
using System;
using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Абонент устройства в окне свойств устройства: изменяемые поля UpdateAbonentCommand.
    /// </summary>
    public class DeviceAbonentVM : ViewModelBase
    {
        public Abonent Abonent { get; private set; }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _alias;
        public string Alias
        {
            get => _alias;
            set => SetProperty(ref _alias, value);
        }

        private string _comment;
        public string Comment
        {
            get => _comment;
            set => SetProperty(ref _comment, value);
        }

        private Group _group;
        public Group Group
        {
            get => _group;
            set => SetProperty(ref _group, value);
        }

        private bool _showGroup;
        public bool ShowGroup
        {
            get => _showGroup;
            set => SetProperty(ref _showGroup, value);
        }

        private bool _showAlias;
        public bool ShowAlias
        {
            get => _showAlias;
            set => SetProperty(ref _showAlias, value);
        }

        private bool _isLoggingEnabled;
        public bool IsLoggingEnabled
        {
            get => _isLoggingEnabled;
            set => SetProperty(ref _isLoggingEnabled, value);
        }

        public DeviceAbonentVM(Abonent abonent)
        {
            Abonent = abonent;
            Abonent.Changed.Event += UpdateAbonentData;
            // The initial fill reuses the change handler, so first values and later updates are
            // copied by the same code.
            UpdateAbonentData(abonent, EventArgs.Empty);
        }

        /// <summary>
        /// Every field is overwritten on each Changed event, whatever changed, so an unsaved edit
        /// here is lost when the abonent changes in the store.
        /// </summary>
        private void UpdateAbonentData(Abonent sender, EventArgs args)
        {
            Title = sender.Title;
            Alias = sender.Alias;
            Comment = sender.Comment;
            Group = sender.Group;
            ShowGroup = sender.ShowGroup;
            ShowAlias = sender.ShowAlias;
            IsLoggingEnabled = sender.IsLoggingEnabled;
        }

        public void Close()
        {
            Abonent.Changed.Event -= UpdateAbonentData;
        }
    }
}

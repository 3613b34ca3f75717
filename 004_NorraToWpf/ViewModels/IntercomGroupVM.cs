/*
 * Drives a form for creating or editing an intercom group, with a left list of devices offering
 * abonents not in the group and a right list of abonents chosen for it. Check boxes on either side
 * enable the two move commands. Each move changes the right collection and rebuilds the affected
 * device view on the left. Saving goes through the mediator: a create command when no group was
 * passed in, an update command otherwise, and success or cancel raises OnFinished. An existing
 * group's Changed event reloads the whole form, and Close must be called to drop that
 * subscription.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.SynIntercom.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MediatR;
using System.Collections.ObjectModel;

namespace NorraTo.Wpf.ViewModels
{
    public class IntercomGroupVM : ViewModelBase
    {
        private readonly DomainStore _store;
        private readonly ILogger<IntercomGroupVM> _logger;
        private readonly IMediator _mediatr;

        public delegate void OnFinishedDelegate();
        /// <summary>
        /// Raised after a successful save and on cancel, never after a failed save.
        /// </summary>
        public event OnFinishedDelegate OnFinished;

        public delegate void OnNameErrorDelegate(string errorMessage);
        /// <summary>
        /// Receives only the first validation message reported for the Name property during a save.
        /// </summary>
        public event OnNameErrorDelegate OnNameError;

        /// <summary>
        /// Null when creating a new group. Whether it is set decides between create and update in
        /// SaveChanges and whether Close unsubscribes.
        /// </summary>
        public Domain.Models.SynIntercomGroup IntercomGroup { get; private set; }

        public string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string _description;
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        /// <summary>
        /// Recomputed on every read from SelectedAbonents, so code that changes that collection
        /// must raise a change for Partners itself, as the move methods and the SelectedAbonents
        /// setter do.
        /// </summary>
        public string Partners
        {
            get
            {
                return String.Join(";", SelectedAbonents.Select(x => x.Title));
            }
        }

        public bool NameIsEmpty => String.IsNullOrEmpty(Name);

        public IAsyncCommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand MoveAbonentsToSelectedGroupCommand { get; set; }
        public ICommand MoveAbonentsToUnSelectedGroupCommand { get; set; }

        private IntercomItemView _selectedLeftAbonentViewItem;
        public IntercomItemView SelectedLeftAbonentViewItem
        {
            get { return _selectedLeftAbonentViewItem; }
            set
            {
                if (_selectedLeftAbonentViewItem == value) return;
                _selectedLeftAbonentViewItem = value;
            }
        }

        private IntercomAbonentView _selectedRightAbonentViewItem;
        public IntercomAbonentView SelectedRightAbonentViewItem
        {
            get { return _selectedRightAbonentViewItem; }
            set
            {
                if (_selectedRightAbonentViewItem == value) return;
                // Only the unselect command is re-queried here, and its CanExecute actually reads
                // the checked flags, not this selection.
                _selectedRightAbonentViewItem = value;
                ((DelegateCommand)MoveAbonentsToUnSelectedGroupCommand)?.RaiseCanExecuteChanged();
            }
        }

        public bool ContainSelectedLeftAbonents => SelectedLeftAbonents.Count > 0;
        /// <summary>
        /// Built as a fresh list on each read by scanning every device's abonents for checked ones.
        /// Because it is a copy, MoveAbonentsToSelectedGroup can loop over it while device views in
        /// UnselectedAbonents are replaced.
        /// </summary>
        private List<IntercomAbonentView> SelectedLeftAbonents
        {
            get
            {
                return UnselectedAbonents
                    .SelectMany(x => x.Abonents)
                    .Where(av => av.IsChecked).ToList();
            }
        }

        public bool ContainSelectedRightsAbonents => SelectedRightAbonents.Count > 0;
        private List<IntercomAbonentView> SelectedRightAbonents
        {
            // Also a copy, so MoveAbonentsToUnSelectedGroup can remove items from SelectedAbonents
            // while looping over it.
            get { return SelectedAbonents.Where(x => x.IsChecked).ToList(); }
        }

        public ObservableCollection<IntercomDeviceView> UnselectedAbonents { get; set; }
        public ObservableCollection<IntercomAbonentView> _selectedAbonents = new ObservableCollection<IntercomAbonentView>();
        public ObservableCollection<IntercomAbonentView> SelectedAbonents
        {
            get
            {
                return _selectedAbonents;
            }
            set
            {
                _selectedAbonents = value;
                OnPropertyChanged(nameof(SelectedAbonents));
                OnPropertyChanged(nameof(Partners));
            }
        }

        public IntercomGroupVM(IMediator mediatr, DomainStore store, ILogger<IntercomGroupVM> logger, Domain.Models.SynIntercomGroup group)
        {
            _mediatr = mediatr;
            _store = store;
            _logger = logger;

            if (group != null)
            {
                Name = group.Name;
                Description = group.Description;
                IntercomGroup = group;
                IntercomGroup.Changed.Event += Refresh;
            }

            // CanExecute is false while IsSaving is set, which blocks a second save while the
            // first is awaited. The IsSaving setter raises CanExecuteChanged so the command
            // re-enables afterwards.
            SaveCommand = new AsyncCommand(async () =>
            {
                if (await SaveChanges())
                {
                    OnFinished?.Invoke();
                }
            }, () => !IsSaving);

            CancelCommand = new DelegateCommand(_ => OnFinished?.Invoke(), _ => !IsSaving);

            MoveAbonentsToSelectedGroupCommand = new DelegateCommand(
                MoveAbonentsToSelectedGroup,
                _ => ContainSelectedLeftAbonents
            );

            MoveAbonentsToUnSelectedGroupCommand = new DelegateCommand(
                MoveAbonentsToUnSelectedGroup,
                _ => ContainSelectedRightsAbonents
            );

            // A new group starts from an empty abonent list, so the filter passed to each device
            // view returns true for every abonent and the right list starts empty.
            UpdateAbonents(IntercomGroup?.Abonents ?? new List<SynIntercomGroupAbonent>());
        }

        private bool _isSaving;
        public bool IsSaving
        {
            get
            {
                return _isSaving;
            }
            set
            {
                _isSaving = value;
                // The wait cursor is set and cleared together with the flag, and Cancel and Save
                // re-query CanExecute on every change.
                if (_isSaving)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                else
                {
                    Mouse.OverrideCursor = null;
                }
                ((DelegateCommand)CancelCommand)?.RaiseCanExecuteChanged();
                ((AsyncCommand)SaveCommand)?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Runs when the group changes elsewhere and overwrites Name, Description and both lists,
        /// discarding edits not yet saved in this form.
        /// </summary>
        private void Refresh(SynIntercomGroup sender, EventArgs args)
        {
            Name = sender.Name;
            Description = sender.Description;
            UpdateAbonents(sender.Abonents);

        }

        void UpdateAbonents(List<SynIntercomGroupAbonent> abonents)
        {

            // Builds one device view per store device. The filter returns false for abonents
            // already in the group, and a null list lets every abonent through.
            UnselectedAbonents = new ObservableCollection<IntercomDeviceView>(_store.Devices.Select(x => new IntercomDeviceView(x, (Abonent abonent) =>
            {
                if ((abonents != null) && (abonents.Exists(a => a.AbonentId == abonent.Id))) return false;
                return true;
            })));

            // Freshly built views need their checked-change handlers, or the move commands would
            // not react to their check boxes.
            foreach (var item in UnselectedAbonents) ReSubscribeToAbonentCheckedChangeEvent(item);
            OnPropertyChanged(nameof(UnselectedAbonents));

            // The right list keeps store order and holds only abonents whose id appears in the
            // group's list. Its items are subscribed one by one on the next line, since assigning
            // the collection does not subscribe them.
            SelectedAbonents = new ObservableCollection<IntercomAbonentView>(_store.Abonents.Select(a => new IntercomAbonentView(a, true)).Where(x => abonents.Exists(y => y.AbonentId == x.Id)));
            foreach (var item in SelectedAbonents) item.OnIntercomAbonentCheckedChange += OnIntercomAbonentCheckedChange;
        }

        private void ReSubscribeToAbonentCheckedChangeEvent(IntercomDeviceView device_view)
        {
            foreach (var item in device_view.Abonents)
            {
                // Removing the handler before adding it keeps repeated calls for the same item
                // from attaching it twice.
                item.OnIntercomAbonentCheckedChange -= OnIntercomAbonentCheckedChange;
                item.OnIntercomAbonentCheckedChange += OnIntercomAbonentCheckedChange;
            }
        }

        /// <summary>
        /// Checked flags feed the CanExecute of both move commands, so any check box change on
        /// either side re-queries both.
        /// </summary>
        private void OnIntercomAbonentCheckedChange(IntercomAbonentView view)
        {
            ((DelegateCommand)MoveAbonentsToSelectedGroupCommand)?.RaiseCanExecuteChanged();
            ((DelegateCommand)MoveAbonentsToUnSelectedGroupCommand)?.RaiseCanExecuteChanged();
        }

        private void MoveAbonentsToSelectedGroup(object obj)
        {
            if (!ContainSelectedLeftAbonents) return;
            // Each moved abonent triggers a rebuild of its device view. CanExecute is re-queried
            // afterwards because the checked abonents may have left the left list.
            foreach (var selected_abonent in SelectedLeftAbonents) MoveAbonentToRight(selected_abonent);
            ((DelegateCommand)MoveAbonentsToSelectedGroupCommand)?.RaiseCanExecuteChanged();
        }

        private void MoveAbonentsToUnSelectedGroup(object obj)
        {
            if (!ContainSelectedRightsAbonents) return;
            foreach (var selected_abonent in SelectedRightAbonents) MoveAbonentToLeft(selected_abonent);
            ((DelegateCommand)MoveAbonentsToUnSelectedGroupCommand)?.RaiseCanExecuteChanged();
        }

        private void UpdateIntercomDeviceView(Abonent abonent)
        {
            // The abonent's device must be in UnselectedAbonents, since the index found is used
            // directly. Replacing the item by index rebuilds that device's view with a filter
            // based on the current right list: moving abonent 5 right excludes it from its device,
            // and moving it back includes it again.
            var device_view = UnselectedAbonents.FirstOrDefault(x => x.Id == abonent.Device.Id);
            int index = UnselectedAbonents.IndexOf(device_view);

            UnselectedAbonents[index] = new IntercomDeviceView(device_view.Device, (tmp_abonent) =>
            {
                if (SelectedAbonents.Any(x => x.Id == tmp_abonent.Id)) return false;
                return true;
            });

            ReSubscribeToAbonentCheckedChangeEvent(UnselectedAbonents[index]);
        }

        private void MoveAbonentToRight(IntercomAbonentView abonent_view)
        {
            // Add does not notify Partners, so that change is raised by hand before the device
            // view on the left is rebuilt.
            SelectedAbonents.Add(abonent_view);
            OnPropertyChanged(nameof(Partners));

            UpdateIntercomDeviceView(abonent_view.Abonent);
        }

        private void MoveAbonentToLeft(IntercomAbonentView abonent_view)
        {
            // Remove matches this same view instance, and the rebuilt device view's filter then
            // stops excluding the abonent.
            SelectedAbonents.Remove(abonent_view);
            OnPropertyChanged(nameof(Partners));

            UpdateIntercomDeviceView(abonent_view.Abonent);
        }

        public async Task<bool> SaveChanges()
        {
            try
            {

                // Exactly one abonent is refused before IsSaving is set, though the finally block
                // still resets it. Zero, or two and more, go on to the command: a count of 1 shows
                // the warning and returns false.
                if (SelectedAbonents.Count == 1)
                {
                    MessageBox.Show("Создавать группу из одного абонента запрещено", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                IsSaving = true;

                if (!String.IsNullOrEmpty(Name))
                {
                    // The name is trimmed through the property, so the name that is sent and the
                    // form's value match.
                    Name = Name.Trim();
                }

                if (IntercomGroup == null)
                {
                    // Each abonent is sent with its id and its device's abonent type.
                    await _mediatr.Send(new CreateIntercomGroupCommand
                    {
                        Name = Name,
                        Description = Description,
                        Abonents = SelectedAbonents.Select(x => new SynIntercomGroupAbonent(x.Id, x.Abonent.Device.AbonentType)).ToList()
                    });
                }
                else
                {
                    // The update carries the existing group's id and sends the full current right
                    // list, not only the changes.
                    await _mediatr.Send(new UpdateIntercomGroupCommand
                    {
                        Id = IntercomGroup.Id,
                        Name = Name,
                        Description = Description,
                        Abonents = SelectedAbonents.Select(x => new SynIntercomGroupAbonent(x.Id, x.Abonent.Device.AbonentType)).ToList()
                    });
                }

                return true;
            }
            catch (ValidationException validation_exception)
            {
                // Only the first Name error reaches OnNameError and only the first other error is
                // shown: two Name errors and three others give one event and one message box.
                var errors = validation_exception.Errors.Select(e => new { Name = e.PropertyName, Message = e.ErrorMessage }).ToList();

                bool is_name_error = false;
                bool is_message_shown = false;

                foreach (var item in errors)
                {
                    switch (item.Name)
                    {
                        case "Name":
                            if(!is_name_error)
                            {
                                OnNameError?.Invoke(item.Message);
                                is_name_error = true;
                            }
                            break;
                        default:
                            if (!is_message_shown)
                            {
                                MessageBox.Show(item.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                                is_message_shown = true;
                            }
                        break;
                    }
                }

                return false;
            }
            catch (BusinessLogicException exception)
            {
                MessageBox.Show(exception.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            catch (Exception ex)
            {
                // Unexpected failures are logged with the exception, and the user sees only a
                // generic message.
                _logger.LogError(ex, "Error at SaveIntercomGroupChanges command");
                MessageBox.Show($"Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            finally
            {
                // Runs on every path, including the single-abonent early return, restoring the
                // cursor and re-enabling Save and Cancel.
                IsSaving = false;
            }
        }

        public void Close()
        {
            // Without this, the group's Changed event keeps a reference to this view model and
            // keeps refreshing it after the form is gone.
            if (IntercomGroup != null)
            {
                IntercomGroup.Changed.Event -= Refresh;
            }
        }
    }
}
